/*
 * A sale header: an optional customer (IdCliente is nullable), the seller user, document type and
 * receipt number, dates, money totals, payment and sale status text, and its lines in Detalles.
 */
using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.StoreLogic.Entities.Comercial;

public class Venta
{
    public int IdVenta { get; set; }
    public int? IdCliente { get; set; }
    public int IdUsuario { get; set; }
    /// <summary>
    /// Plain text, not a reference to the TipoDocumento entity.
    /// </summary>
    public string TipoDocumento { get; set; } = string.Empty;
    public string NumeroComprobante { get; set; } = string.Empty;
    public DateTime FechaVenta { get; set; } = DateTime.Now;
    public DateTime? FechaVencimiento { get; set; }
    /// <summary>
    /// Subtotal, discount, tax, final, paid and pending amounts are stored as callers set them;
    /// this class derives none of them.
    /// </summary>
    public decimal Subtotal { get; set; }
    public decimal TotalDescuento { get; set; }
    public decimal ImpuestoTotal { get; set; }
    public decimal TotalFinal { get; set; }
    public decimal MontoPagado { get; set; }
    public decimal MontoPendiente { get; set; }
    /// <summary>PAGADO, PARCIAL o PENDIENTE.</summary>
    public string EstadoPago { get; set; } = "PENDIENTE";
    /// <summary>COMPLETADA o ANULADA.</summary>
    public string Estado { get; set; } = "COMPLETADA";
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public Cliente? Cliente { get; set; }
    public Usuario Usuario { get; set; } = null!;
    public ICollection<DetalleVenta> Detalles { get; set; } = new List<DetalleVenta>();
}
