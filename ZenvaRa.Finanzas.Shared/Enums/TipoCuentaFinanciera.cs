namespace ZenvaRa.Finanzas.Shared.Enums;

/// <summary>
/// Naturaleza contable de una cuenta del plan de cuentas.
/// </summary>
public enum TipoCuentaFinanciera
{
    Caja = 1,
    Banco = 2,
    CuentasPorPagar = 3,
    Ingresos = 4,
    Costos = 5,
    Gastos = 6,
    Inventario = 7,
    CuentasPorCobrar = 8,
    Patrimonio = 9,
    ActivoFijo = 10,
    ImpuestosPorPagar = 11,
    IngresosNeutrales = 12,
    /// <summary>
    /// Values are explicit, so reordering members does not change stored numbers.
    /// </summary>
    GatoNeutral = 13,
}
