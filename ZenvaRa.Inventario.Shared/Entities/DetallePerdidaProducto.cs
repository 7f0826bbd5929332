/*
 * Holds one line of a loss record, with a product, an optional presentation, the counted pieces
 * and their cost, linked back to its header through IdPerdida and Perdida.
 */
namespace ZenvaRa.Inventario.Shared.Entities;

/// <summary>
/// Línea de productos descontados en una pérdida.
/// </summary>
public class DetallePerdidaProducto
{
    public int IdDetallePerdida { get; set; }
    public int IdPerdida { get; set; }
    public int IdProducto { get; set; }

    public int? IdPresentacion { get; set; }
    public string DescripcionPresentacion { get; set; } = string.Empty;
    public int CantidadPresentacion { get; set; } = 1;

    public int Cantidad { get; set; }
    public decimal CostoUnitario { get; set; }
    /// <summary>
    /// InventarioService sets this to Cantidad times CostoUnitario, rounded to two decimals.
    /// </summary>
    public decimal SubtotalCosto { get; set; }
    public string? Observacion { get; set; }
    public bool Estado { get; set; } = true;

    public PerdidaProducto? Perdida { get; set; }
}
