/*
 * Enum of five movement kinds numbered 0 to 4; Ingreso is the default value.
 */
namespace ZenvaRa.Tesoreria.Shared.Enums;

public enum TipoMovimientoTesoreria
{
    Ingreso,
    Egreso,
    TransferenciaInterna,
    ComisionBancaria,
    Ajuste
}
