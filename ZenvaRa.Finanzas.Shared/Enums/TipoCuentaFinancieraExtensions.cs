namespace ZenvaRa.Finanzas.Shared.Enums;

/// <summary>
/// GrupoDe is the single source of the group names. Costos falls under GASTO just like Gastos, and
/// any type without an arm becomes NEUTRAL, including values added to the enum later. NEUTRAL is
/// also the default GrupoContable of MovimientoFinanciero.
/// </summary>
public static class TipoCuentaFinancieraExtensions
{
    /// <summary>
    /// Deriva el 'Grupo_Contable' (exigencia explícita del PDF de la definición del plan maestro de
    /// cuentas) a partir de la naturaleza fija de cada tipo. Centraliza la regla en un único lugar
    /// en lugar de repartir un switch disperso por el código de los cálculos y reportería.
    /// </summary>
    public static string GrupoDe(this TipoCuentaFinanciera tipo) => tipo switch
    {
        TipoCuentaFinanciera.Caja => "ACTIVO",
        TipoCuentaFinanciera.Banco => "ACTIVO",
        TipoCuentaFinanciera.ActivoFijo => "ACTIVO",
        TipoCuentaFinanciera.Inventario => "ACTIVO",
        TipoCuentaFinanciera.CuentasPorCobrar => "ACTIVO",
        TipoCuentaFinanciera.CuentasPorPagar => "PASIVO",
        TipoCuentaFinanciera.ImpuestosPorPagar => "PASIVO",
        TipoCuentaFinanciera.Patrimonio => "PATRIMONIO",
        TipoCuentaFinanciera.Ingresos => "INGRESO",
        TipoCuentaFinanciera.Gastos => "GASTO",
        TipoCuentaFinanciera.Costos => "GASTO",
        _ => "NEUTRAL"
    };

    /// <summary>
    /// Solo las cuentas de tipo <see cref="TipoCuentaFinanciera.Caja"/> (efectivo físico) deben recalcular
    /// el SaldoMaximoTeorico y aparecer en el cuadre de caja. Banco, tarjetas y demás formas
    /// electrónicas se contabilizan normalmente pero nunca engordan el "deber dinero" de la caja.
    /// </summary>
    public static bool AfectaCuadreDeCaja(this TipoCuentaFinanciera tipo) => tipo == TipoCuentaFinanciera.Caja;
}
