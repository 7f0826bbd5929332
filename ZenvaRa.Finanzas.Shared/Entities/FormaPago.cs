namespace ZenvaRa.Finanzas.Shared.Entities;

/// <summary>
/// Catálogo editable de formas de pago. Reemplaza el antiguo enum rígido
/// <c>FormaPagoMonetaria</c> (Efectivo/Pago móvil/Zelle): ahora cualquier forma nueva
/// (Transferencia USD, Cripto, Banco Nacional, etc.) se da de alta en este catálogo sin modificar código.
/// </summary>
public class FormaPago
{
    public int IdFormaPago { get; set; }
    /// <summary>
    /// MovimientoFinancieroData.EsPagoEfectivo decides whether a cash session is required by
    /// looking for "Efectivo" or "Cash" in this name, so renaming an entry can switch that
    /// requirement on or off.
    /// </summary>
    public string Nombre { get; set; } = string.Empty;

    /// <summary>True si la forma de pago exige un número de referencia/operación.</summary>
    public bool RequiereReferencia { get; set; }
    public int Orden { get; set; }
    /// <summary>Cuenta bancaria de la Tesorería asociada por defecto a esta forma de pago. Nullable.</summary>
    public long? IdCuentaBancaria { get; set; }

    /// <summary>
    /// Enlace directo con las cuentas contables del Plan Maestro (regla de diseño del refactor del
    /// catálogo de formas de pago, autorizada por el Director): permite resolver en O(1)/JOIN, sin
    /// heurísticas por nombre, a cuál <see cref="CuentaFinanciera"/> del activo se le impacta el saldo
    /// cuando un movimiento cobra con esta forma de pago (y, combinada con <see cref="CuentaFinanciera.AfectaCuadreDeCaja"/>,
    /// decide si recalcula el SaldoMaximoTeorico y aparece en el cuadre de caja).
    /// </summary>
    public int? IdCuentaFinanciera { get; set; }
    public bool Estado { get; set; } = true;
}
