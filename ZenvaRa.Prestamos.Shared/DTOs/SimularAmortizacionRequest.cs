/*
 * Input for an amortization simulation: principal, percentage rate, installment periodicity,
 * installment count and first due date.
 */
using System;
using ZenvaRa.Prestamos.Shared.Enums;

namespace ZenvaRa.Prestamos.Shared.DTOs;

public record SimularAmortizacionRequest(
    decimal MontoPrincipal,
    decimal TasaInteresPorcentual,
    PeriodicidadCuota Periodicidad,
    int CantidadCuotasTotal,
    DateTime FechaPrimerVencimiento
);
