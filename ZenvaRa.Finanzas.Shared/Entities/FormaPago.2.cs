namespace ZenvaRa.Finanzas.Shared.Entities;

/// <summary>
/// Forma de pago usada en detalles de asiento.
/// </summary>
public class FormaPago
{
    public int IdFormaPago { get; set; }
    public string Nombre { get; set; } = string.Empty;

    /// <summary>
    /// Si cobrarse con este método exige captura de referencia externa (número de
    /// operación).
    /// </summary>
    public bool RequiereReferencia { get; set; }

    /// <summary>
    /// Orden de presentación en el selector.
    /// </summary>
    public int Orden { get; set; }

    /// <summary>
    /// Long, unlike the other ids, so it does not fit in an int field.
    /// </summary>
    public long? IdCuentaBancaria { get; set; }

    /// <summary>
    /// Nullable: a payment method need not map to a ledger account.
    /// </summary>
    public int? IdCuentaFinanciera { get; set; }

    public bool Estado { get; set; } = true;
}
