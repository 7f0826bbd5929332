/*
 * Immutable positional record that requests a new base salary for one employee, effective from
 * FechaVigencia, with a reason and the registering user.
 */
using JetBrains.Annotations;

namespace ZenvaRa.Nomina.Shared.Dtos;

[UsedImplicitly]
public record AjustarSalarioRequest(
    long IdEmpleado,
    decimal SalarioBaseNuevo,
    DateTime FechaVigencia,
    string MotivoAjuste,
    long IdUsuarioRegistro);
