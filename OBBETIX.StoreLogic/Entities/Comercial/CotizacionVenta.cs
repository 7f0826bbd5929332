/*
 * Header of a held sale or sales quote, with totals, a status defaulting to PENDIENTE, an optional
 * client, an optional IdVentaReferencia and its detail lines.
 */
using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.StoreLogic.Entities.Comercial;

/// <summary>Venta en espera o cotización.</summary>
public class CotizacionVenta
{
    public int IdCotizacion { get; set; }
    /// <summary>
    /// Nullable, so a quote can have no client, and the context treats the link as an optional
    /// relationship.
    /// </summary>
    public int? IdCliente { get; set; }
    public int IdUsuario { get; set; }
    public string NumeroComprobante { get; set; } = string.Empty;
    public string TipoDocumento { get; set; } = string.Empty;
    public DateTime FechaCotizacion { get; set; } = DateTime.Now;
    public decimal Subtotal { get; set; }
    public decimal TotalDescuento { get; set; }
    public decimal ImpuestoTotal { get; set; }
    public decimal TotalFinal { get; set; }
    public string? Observaciones { get; set; }
    /// <summary>PENDIENTE, COMPLETADO o ANULADO.</summary>
    public string Estado { get; set; } = "PENDIENTE";
    /// <summary>
    /// The context maps no relationship for this field, so it is a plain nullable number.
    /// </summary>
    public int? IdVentaReferencia { get; set; }
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public Cliente? Cliente { get; set; }
    public Usuario Usuario { get; set; } = null!;
    public ICollection<DetalleCotizacionVenta> Detalles { get; set; } = new List<DetalleCotizacionVenta>();
}
