/*
 * One simulated amortization installment: due date, capital and interest split, total and
 * remaining balance.
 */
using System;

namespace ZenvaRa.Prestamos.Shared.DTOs;

public record CuotaAmortizacionSimuladaDto(
    int NumeroCuota,
    DateTime FechaVencimiento,
    decimal MontoCapital,
    decimal MontoInteres,
    decimal CuotaTotal,
    decimal SaldoInsolutoRestante
);
