/*
 * Stores one payment toward a purchase, tied to a finance movement and account; Monto is in
 * Moneda, while MontoBase is the figure Compra sums for its paid total.
 */
namespace ZenvaRa.Compras.Shared.Entities;

public class PagoCompra
{
    public long IdPagoCompra { get; set; }
    public long IdCompra { get; set; }
    public Compra Compra { get; set; } = null!;

    public long IdMovimientoFinanzasRef { get; set; }
    public long IdCuentaFinanciera { get; set; }
    public string FormaPago { get; set; } = "TRANSFERENCIA";
    public string Moneda { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    public decimal Monto { get; set; }
    public decimal MontoBase { get; set; }

    public string? ReferenciaOperacion { get; set; }
    /// <summary>
    /// Defaults to the UTC creation time.
    /// </summary>
    public DateTime FechaPago { get; set; } = DateTime.UtcNow;
    public long? IdComprobanteRetencionRef { get; set; }
    public decimal MontoRetencionFiscal { get; set; }
}
