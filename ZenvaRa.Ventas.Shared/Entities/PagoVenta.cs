/*
 * Data class for one payment on a Venta: the amount in its currency, exchange rate and base
 * amount, plus cash received and change.
 */
using System;

namespace ZenvaRa.Ventas.Shared.Entities;

public class PagoVenta
{
    public long IdPagoVenta { get; set; }
    public long IdVenta { get; set; }
    public Venta Venta { get; set; } = null!;
    
    public long IdMovimientoFinanzasRef { get; set; }

    public long IdCuentaFinanciera { get; set; }

    public string FormaPago { get; set; } = "EFECTIVO";
    public decimal Monto { get; set; }
    public string Moneda { get; set; } = "USD";
    /// <summary>
    /// The rate defaults to 1.0m, which pairs with the USD default currency.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1.0m;
    public decimal MontoBase { get; set; }

    public decimal MontoRecibido { get; set; }
    public decimal MontoVuelto { get; set; }
    /// <summary>
    /// Change currency and rate are nullable and stay null unless set.
    /// </summary>
    public string? MonedaVuelto { get; set; }
    public decimal? TasaVuelto { get; set; }

    public string? NumeroOperacion { get; set; }
    public DateTime FechaPago { get; set; } = DateTime.UtcNow;
}
