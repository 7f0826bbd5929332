/*
 * Record for a stored payroll entry as read back, with its type, hours or days, computed amount,
 * approval state and UTC registration time.
 */
using JetBrains.Annotations;
using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// IdPeriodo is nullable, so an entry can exist before it is tied to a period.
/// </summary>
[UsedImplicitly]
public record NovedadNominaDto(
    long IdNovedad,
    long IdEmpleado,
    string NombreEmpleado,
    long? IdPeriodo,
    TipoNovedadNomina TipoNovedad,
    decimal HorasODias,
    decimal MontoCalculado,
    string Observaciones,
    bool Aprobado,
    DateTime FechaRegistroUtc);
