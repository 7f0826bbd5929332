/*
 * Immutable positional record reporting a conciliation run's outcome as line counts and a message.
 */
namespace ZenvaRa.Tesoreria.Shared.DTOs;

public record ResultadoConciliacionDto(
    bool Exitoso,
    int TotalLineas,
    int LineasConciliadasAutomaticamente,
    int LineasPendientes,
    string Mensaje);
