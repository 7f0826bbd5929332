/*
 * Builds a flat-interest loan schedule: total interest is principal times periodic rate times
 * installment count, and both principal and interest are split evenly across installments. The
 * last installment absorbs rounding remainders so the totals match to the cent.
 * CalcularTasaPeriodica turns the annual percentage into a per-installment rate, and AvanzarFecha
 * steps each due date. Each call works only on its own request, with no shared state.
 */
using System;
using System.Collections.Generic;
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Prestamos.Shared.Enums;
using ZenvaRa.Prestamos.Shared.Ports;

namespace ZenvaRa.Prestamos.Shared.Services;

public class AmortizacionCalculator : IAmortizacionCalculator
{
    public decimal CalcularTasaPeriodica(decimal tasaAnualPorcentual, PeriodicidadCuota periodicidad)
    {
        // The integer value of the periodicity enum is treated as installments per year, with 12
        // used when that value is zero or negative.
        var cuotasPorAno = (int)periodicidad;
        if (cuotasPorAno <= 0) cuotasPorAno = 12;
        
        // Example: 24% annual with 12 installments per year gives 0.24 / 12 = 0.02.
        return (tasaAnualPorcentual / 100m) / cuotasPorAno;
    }

    public TablaAmortizacionSimuladaDto CalcularTabla(SimularAmortizacionRequest request)
    {
        if (request.MontoPrincipal <= 0)
            throw new ArgumentException("El monto principal debe ser mayor a cero.", nameof(request.MontoPrincipal));
        
        if (request.CantidadCuotasTotal <= 0)
            throw new ArgumentException("La cantidad de cuotas debe ser mayor a cero.", nameof(request.CantidadCuotasTotal));

        var n = request.CantidadCuotasTotal;
        
        // Calcular interés total fijo sobre la base del capital (interés plano repartido linealmente)
        // InteresTotal = Capital * TasaPeriodica * n
        var interesTotal = Math.Round(request.MontoPrincipal * CalcularTasaPeriodica(request.TasaInteresPorcentual, request.Periodicidad) * n, 2, MidpointRounding.AwayFromZero);

        // For the same example, capital is 1000 / 3 = 333.33 and interest is 60 / 3 = 20.00 per
        // installment.
        var amortizacionCapitalBase = Math.Round(request.MontoPrincipal / n, 2, MidpointRounding.AwayFromZero);
        var interesPorCuotaBase = Math.Round(interesTotal / n, 2, MidpointRounding.AwayFromZero);

        var cronograma = new List<CuotaAmortizacionSimuladaDto>();
        decimal capitalRestanteVivo = request.MontoPrincipal;
        decimal sumaCapitalPactado = 0;
        decimal sumaInteresPactado = 0;
        var fechaActual = request.FechaPrimerVencimiento;

        for (int i = 1; i <= n; i++)
        {
            decimal capitalCuota;
            decimal interesCuota;

            // For the same example, the last installment takes 1000 - 666.66 = 333.34 of capital
            // and 60 - 40 = 20.00 of interest.
            if (i == n)
            {
                // Ajustar último registro con diferencia de redondeo para cuadrar centavo a centavo
                capitalCuota = request.MontoPrincipal - sumaCapitalPactado;
                interesCuota = interesTotal - sumaInteresPactado;
                capitalRestanteVivo = 0m;
            }
            else
            {
                capitalCuota = amortizacionCapitalBase;
                interesCuota = interesPorCuotaBase;
                sumaCapitalPactado += capitalCuota;
                sumaInteresPactado += interesCuota;
                // Math.Max keeps the outstanding balance from going below zero.
                capitalRestanteVivo = Math.Max(0, capitalRestanteVivo - capitalCuota);
            }

            var cuotaTotal = capitalCuota + interesCuota;

            cronograma.Add(new CuotaAmortizacionSimuladaDto(
                NumeroCuota: i,
                FechaVencimiento: fechaActual,
                MontoCapital: capitalCuota,
                MontoInteres: interesCuota,
                CuotaTotal: cuotaTotal,
                SaldoInsolutoRestante: capitalRestanteVivo
            ));

            // The date advances after the installment is recorded, so the first installment keeps
            // FechaPrimerVencimiento. Monthly steps chain from the previous date, so a 31st that
            // AddMonths clamps to the 28th stays on the 28th afterwards.
            fechaActual = AvanzarFecha(fechaActual, request.Periodicidad);
        }

        decimal totalInteresesTabla = 0;
        decimal totalCapitalPactado = 0;
        foreach (var item in cronograma)
        {
            totalInteresesTabla += item.MontoInteres;
            // This sums CuotaTotal, so the "capital" total is actually capital plus interest,
            // which is what TotalAPagar reports.
            totalCapitalPactado += item.CuotaTotal;
        }

        var tasaPeriodica = request.TasaInteresPorcentual / 100m;

        return new TablaAmortizacionSimuladaDto(
            MontoPrincipal: request.MontoPrincipal,
            TotalIntereses: totalInteresesTabla,
            TotalAPagar: totalCapitalPactado,
            TasaPeriodica: tasaPeriodica,
            Cuotas: cronograma
        );
    }

    private static DateTime AvanzarFecha(DateTime fechaActual, PeriodicidadCuota periodicidad)
    {
        // Any periodicity not listed falls back to one month, and Quincenal advances by a fixed 15
        // days.
        return periodicidad switch
        {
            PeriodicidadCuota.Mensual => fechaActual.AddMonths(1),
            PeriodicidadCuota.Quincenal => fechaActual.AddDays(15),
            PeriodicidadCuota.Semanal => fechaActual.AddDays(7),
            PeriodicidadCuota.Anual => fechaActual.AddYears(1),
            _ => fechaActual.AddMonths(1)
        };
    }
}
