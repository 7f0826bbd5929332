/*
 * The cash-flow direction of a movement. Only some of the builder presets set it.
 */
namespace ZenvaRa.Finanzas.Shared.Enums;

public enum TipoMovimientoFinanciero
{
    INGRESO,
    EGRESO,
    NEUTRAL
}
