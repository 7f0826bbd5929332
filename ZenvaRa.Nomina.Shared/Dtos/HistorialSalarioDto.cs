/*
 * Immutable record for one salary history entry, keeping both the previous and the new base salary
 * alongside the effective date and reason.
 */
using JetBrains.Annotations;

namespace ZenvaRa.Nomina.Shared.Dtos;

[UsedImplicitly]
public record HistorialSalarioDto(
    long IdHistorial,
    long IdEmpleado,
    DateTime FechaVigencia,
    decimal SalarioBaseAnterior,
    decimal SalarioBaseNuevo,
    string MotivoAjuste,
    long IdUsuarioRegistro);
