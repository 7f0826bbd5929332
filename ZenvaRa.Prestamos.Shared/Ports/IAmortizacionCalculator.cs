/*
 * Port for amortization math that builds a simulated schedule and converts an annual percentage
 * rate into a per-period rate.
 */
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Prestamos.Shared.Enums;

namespace ZenvaRa.Prestamos.Shared.Ports;

public interface IAmortizacionCalculator
{
    TablaAmortizacionSimuladaDto CalcularTabla(SimularAmortizacionRequest request);
    decimal CalcularTasaPeriodica(decimal tasaAnualPorcentual, PeriodicidadCuota periodicidad);
}
