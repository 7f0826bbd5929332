/*
 * Holds one line of a financial movement: the payment method, account, currency and amount, tied
 * through IdMovimiento and IdFormaPago to its parent movement and payment method.
 */
namespace OBBETIX.StoreLogic.Entities.Finanzas;

public class DetalleMovimiento
{
    public int IdDetalleMovimiento { get; set; }
    public int IdMovimiento { get; set; }
    public int IdFormaPago { get; set; }
    public int IdCuentaFinanciera { get; set; }
    public string? TipoLinea { get; set; }
    public string Moneda { get; set; } = string.Empty;
    public decimal Monto { get; set; }
    /// <summary>
    /// Starts at 1, so a line whose rate is never set keeps a one-to-one exchange rate.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1;
    public decimal MontoBase { get; set; }
    public string? NumeroOperacion { get; set; }
    public bool Estado { get; set; } = true;

    public MovimientoFinanciero? Movimiento { get; set; }
    public FormaPago? FormaPago { get; set; }
}
