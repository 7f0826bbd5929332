/*
 * One line of a product loss: a product, an optional presentation, a quantity in base units and a
 * per-unit cost. SubtotalCosto is stored, not computed here.
 */
namespace OBBETIX.StoreLogic.Entities.Inventario;

public class DetallePerdidaProducto
{
    public int IdDetallePerdida { get; set; }
    public int IdPerdida { get; set; }
    public int IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string DescripcionPresentacion { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to 1. DescripcionPresentacion here is non-nullable, unlike in the sale line types.
    /// </summary>
    public int CantidadPresentacion { get; set; } = 1;
    /// <summary>Cantidad en unidades base.</summary>
    public int Cantidad { get; set; }
    public decimal CostoUnitario { get; set; }
    public decimal SubtotalCosto { get; set; }
    public string? Observacion { get; set; }

    public PerdidaProducto Perdida { get; set; } = null!;
    public Producto Producto { get; set; } = null!;
    public PresentacionProducto? Presentacion { get; set; }
}
