namespace OBBETIX.StoreLogic.Entities.Finanzas;

/// <summary>
/// Forma de pago del modelo legacy de caja; la tabla FormasPago es de ZenvaRa.Finanzas.
/// </summary>
public class FormaPago
{
    public int IdFormaPago { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public bool RequiereReferencia { get; set; }
    public int Orden { get; set; }
    public long? IdCuentaBancaria { get; set; }
    public int? IdCuentaFinanciera { get; set; }
    public bool Estado { get; set; } = true;
}
