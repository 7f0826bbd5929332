/*
 * One ledger line of an entry, linked to its header, payment method and chart-of-accounts account.
 */
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.Entities;

public class DetalleMovimiento
{
    public int IdDetalleMovimiento { get; set; }
    public int IdMovimiento { get; set; }
    public int IdFormaPago { get; set; }

    /// <summary>FK al Plan Maestro de Cuentas.</summary>
    public int IdCuentaFinanciera { get; set; }
    public TipoLineaContable TipoLinea { get; set; }
    public string Moneda { get; set; } = string.Empty;
    public decimal Monto { get; set; }
    public decimal TasaCambio { get; set; }
    /// <summary>
    /// Stored rather than computed like MovimientoPagoItem.MontoBase, so it is not recalculated
    /// when Monto or TasaCambio change.
    /// </summary>
    public decimal MontoBase { get; set; }
    public string? NumeroOperacion { get; set; }
    public bool Estado { get; set; } = true;

    /// <summary>
    /// null! only hides nullable warnings; these stay null unless loaded.
    /// </summary>
    public MovimientoFinanciero Movimiento { get; set; } = null!;
    public FormaPago FormaPago { get; set; } = null!;
    public CuentaFinanciera CuentaFinanciera { get; set; } = null!;
}
