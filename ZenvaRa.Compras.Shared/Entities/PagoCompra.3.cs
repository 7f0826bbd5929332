namespace ZenvaRa.Compras.Shared.Entities;

/// <summary>
/// Cuota de pago, abono o liquidación del pasivo a proveedor.
/// </summary>
public class PagoCompra
{
    /// <summary>Identificador único.</summary>
    public long IdPago { get; set; }

    /// <summary>ID de compra a la que se liquida.</summary>
    public long IdCompra { get; set; }

    /// <summary>ID del hecho contable en Finanzas Core.</summary>
    public long? IdMovimientoFinanzasRef { get; set; }

    /// <summary>Cuenta bancaria o caja de Tesorería desde donde se realiza el pago.</summary>
    public int IdCuentaFinanciera { get; set; }

    /// <summary>Forma de pago (Transferencia, Pago Móvil, Débito, Efectivo USD).</summary>
    public string FormaPago { get; set; } = null!;

    /// <summary>Monto en divisa de la operación.</summary>
    public decimal Monto { get; set; }

    /// <summary>Divisa de la operación.</summary>
    public string Moneda { get; set; } = "USD";

    /// <summary>Tasa de cambio del día del pago.</summary>
    public decimal TasaCambio { get; set; }

    /// <summary>Monto reportado a contabilidad convertido a USD.</summary>
    public decimal? MontoUsd { get; set; }

    /// <summary>Monto reportado a contabilidad convertido a Bs.</summary>
    public decimal? MontoBs { get; set; }

    /// <summary>Monto base equivalente.</summary>
    public decimal MontoBase { get; set; }

    /// <summary>Número de referencia de operación bancaria.</summary>
    public string? ReferenciaOperacion { get; set; }

    /// <summary>Fecha del pago efectivo.</summary>
    public DateTime FechaPago { get; set; }

    /// <summary>Porción de retención del IVA o ISLR descontada del pago.</summary>
    public decimal MontoRetencionFiscal { get; set; }
}
