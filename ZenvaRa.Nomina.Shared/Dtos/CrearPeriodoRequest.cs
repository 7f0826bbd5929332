/*
 * Carries the code, date range and pay frequency for creating a payroll period.
 */
using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Dtos;

public record CrearPeriodoRequest(
    string         CodigoPeriodo,
    DateTime       FechaDesde,
    DateTime       FechaHasta,
    FrecuenciaPago Frecuencia
);
