namespace ZenvaRa.Inventario.Shared.Entities;

/// <summary>
/// Cabecera de un registro contable de productos perdidos / destruidos.
/// </summary>
public class PerdidaProducto
{
    public int IdPerdida { get; set; }
    public int IdUsuario { get; set; }
    /// <summary>
    /// Set when the object is created, in UTC; listings sort on this value.
    /// </summary>
    public DateTime FechaRegistro { get; set; } = DateTime.UtcNow;
    public string Motivo { get; set; } = string.Empty;

    /// <summary>Total de piezas físicas descontadas.</summary>
    public int TotalArticulosPerdidos { get; set; }

    /// <summary>Valor monetario total de los productos perdidos.</summary>
    public decimal CostoTotalEstimado { get; set; }

    /// <summary>
    /// False once the loss has been voided; the record itself is kept.
    /// </summary>
    public bool Estado { get; set; } = true;

    public List<DetallePerdidaProducto> Detalles { get; set; } = new();
}
