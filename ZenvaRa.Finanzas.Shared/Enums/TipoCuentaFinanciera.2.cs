/*
 * Every member has an explicit number, so the stored values do not depend on the order of the
 * members. Neutral is set apart at 99.
 */
namespace ZenvaRa.Finanzas.Shared.Enums;

public enum TipoCuentaFinanciera
{
    Caja                = 1,
    Banco               = 2,
    ActivoFijo          = 3,
    Inventario          = 4,
    CuentasPorCobrar    = 5,
    CuentasPorPagar     = 6,
    ImpuestosPorPagar   = 7,
    Ingresos            = 8,
    Gastos              = 9,
    Patrimonio          = 10,
    Costos              = 11,
    Neutral             = 99 
}
