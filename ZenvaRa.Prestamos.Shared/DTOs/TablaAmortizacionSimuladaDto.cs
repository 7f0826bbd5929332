/*
 * Simulation result: principal, interest and payment totals, the periodic rate, and the read-only
 * list of simulated installments.
 */
using System.Collections.Generic;

namespace ZenvaRa.Prestamos.Shared.DTOs;

public record TablaAmortizacionSimuladaDto(
    decimal MontoPrincipal,
    decimal TotalIntereses,
    decimal TotalAPagar,
    decimal TasaPeriodica,
    IReadOnlyList<CuotaAmortizacionSimuladaDto> Cuotas
);
