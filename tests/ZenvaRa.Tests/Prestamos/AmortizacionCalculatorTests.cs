/*
 * Checks the amortization calculator on a loan of 1000 at 12% a year, paid monthly in three
 * installments.
 */
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Prestamos.Shared.Enums;
using ZenvaRa.Prestamos.Shared.Services;

namespace ZenvaRa.Tests.Prestamos;

public class AmortizacionCalculatorTests
{
    [Fact]
    public void CalcularTabla_cuadra_capital_e_interes_al_centavo_en_la_ultima_cuota()
    {
        var tabla = new AmortizacionCalculator().CalcularTabla(
            new SimularAmortizacionRequest(1000m, 12m, PeriodicidadCuota.Mensual, 3, new DateTime(2026, 1, 31)));

        // 1000 / 3 rounds to 333.33, and the last installment takes the leftover cent (1000 −
        // 666.66 = 333.34), so capital sums exactly and the balance ends at 0.
        Assert.Equal(new[] { 333.33m, 333.33m, 333.34m }, tabla.Cuotas.Select(c => c.MontoCapital));
        Assert.Equal(1000m, tabla.Cuotas.Sum(c => c.MontoCapital));
        // 30 = 1000 × 0.01 × 3, so interest is charged on the full principal in every period.
        Assert.Equal(30m, tabla.TotalIntereses);
        Assert.Equal(1030m, tabla.TotalAPagar);
        Assert.Equal(0m, tabla.Cuotas[^1].SaldoInsolutoRestante);
        // The first due date falls on a 31st, and the next one is clamped to the 28th.
        Assert.Equal(new DateTime(2026, 2, 28), tabla.Cuotas[1].FechaVencimiento);
    }

    [Fact]
    public void CalcularTasaPeriodica_divide_la_tasa_anual_entre_las_cuotas_del_ano()
    {
        var calc = new AmortizacionCalculator();
        Assert.Equal(0.01m, calc.CalcularTasaPeriodica(12m, PeriodicidadCuota.Mensual));
        // Quincenal has 24 periods a year, so 12% / 24 = 0.5%.
        Assert.Equal(0.005m, calc.CalcularTasaPeriodica(12m, PeriodicidadCuota.Quincenal));
    }
}
