/*
 * Input record for registering a payroll entry; it lacks the id, employee name, approval flag and
 * timestamp that NovedadNominaDto adds.
 */
using JetBrains.Annotations;
using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Dtos;

[UsedImplicitly]
public record RegistrarNovedadRequest(
    long IdEmpleado,
    long? IdPeriodo,
    TipoNovedadNomina TipoNovedad,
    decimal HorasODias,
    decimal MontoCalculado,
    string Observaciones);
