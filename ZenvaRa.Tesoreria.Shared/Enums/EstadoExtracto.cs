/*
 * Enum with implicit values 0 to 2, so an unset field reads as Pendiente.
 */
namespace ZenvaRa.Tesoreria.Shared.Enums;

public enum EstadoExtracto
{
    Pendiente,
    ConciliadoParcial,
    ConciliadoTotal
}
