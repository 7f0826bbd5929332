using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.Entities;

/// <summary>
/// Línea de detalle de un asiento contable (monto en una cuenta financiera).
/// </summary>
public class DetalleMovimiento
{
    public int IdDetalleMovimiento { get; set; }

    public int IdMovimiento { get; set; }
    public int IdFormaPago { get; set; }
    public int IdCuentaFinanciera { get; set; }

    public TipoLineaContable TipoLinea { get; set; }

    /// <summary>
    /// Amount in the line's own Moneda; MontoBase holds the converted figure.
    /// </summary>
    public decimal Monto { get; set; }

    /// <summary>
    /// Moneda nativa de la línea.
    /// </summary>
    public string Moneda { get; set; } = string.Empty;

    /// <summary>
    /// Tasa de cambio aplicada a esta línea.
    /// </summary>
    public decimal TasaCambio { get; set; }

    /// <summary>
    /// Monto expresado en moneda base.
    /// </summary>
    public decimal MontoBase { get; set; }

    /// <summary>
    /// Número de operación de la línea.
    /// </summary>
    public string? NumeroOperacion { get; set; }

    public bool Estado { get; set; } = true;

    /// <summary>
    /// Navigation properties may be null when not loaded; the Id fields are the reliable keys.
    /// </summary>
    public MovimientoFinanciero? Movimiento { get; set; }
    public FormaPago? FormaPago { get; set; }
    public CuentaFinanciera? CuentaFinanciera { get; set; }
}
