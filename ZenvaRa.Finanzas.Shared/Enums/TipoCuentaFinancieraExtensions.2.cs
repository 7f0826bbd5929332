namespace ZenvaRa.Finanzas.Shared.Enums;

/// <summary>
/// Proyecciones de TipoCuentaFinanciera sobre el grupo contable y el cuadre de caja.
/// </summary>
public static class TipoCuentaFinancieraExtensions
{
    /// <summary>
    /// Any member not listed, including IngresosNeutrales, GatoNeutral and undefined casts, falls
    /// into NEUTRAL; a new enum member lands there until added.
    /// </summary>
    public static string GrupoDe(this TipoCuentaFinanciera tipo) => tipo switch
    {
        TipoCuentaFinanciera.Caja
            or TipoCuentaFinanciera.Banco
            or TipoCuentaFinanciera.ActivoFijo
            or TipoCuentaFinanciera.Inventario
            or TipoCuentaFinanciera.CuentasPorCobrar => "ACTIVO",
        TipoCuentaFinanciera.CuentasPorPagar
            or TipoCuentaFinanciera.ImpuestosPorPagar => "PASIVO",
        TipoCuentaFinanciera.Patrimonio => "PATRIMONIO",
        TipoCuentaFinanciera.Ingresos => "INGRESO",
        TipoCuentaFinanciera.Gastos
            or TipoCuentaFinanciera.Costos => "GASTO",
        _ => "NEUTRAL",
    };

    /// <summary>
    /// Solo las cuentas de tipo Caja cuentan para el cuadre de caja.
    /// </summary>
    public static bool AfectaCuadreDeCaja(this TipoCuentaFinanciera tipo)
        => tipo == TipoCuentaFinanciera.Caja;
}
