/*
 * Immutable record for one employee, carrying the base salary, a construction-worker flag, the
 * linked user's name and whether the employee is active.
 */
using JetBrains.Annotations;

namespace ZenvaRa.Nomina.Shared.Dtos;

[UsedImplicitly]
public record EmpleadoDto(
    long IdEmpleado,
    long IdUsuario,
    string CodigoEmpleado,
    DateTime FechaIngreso,
    decimal SalarioBase,
    bool EsEmpleadoConstruccion,
    string UsuarioNombre,
    bool Activo);
