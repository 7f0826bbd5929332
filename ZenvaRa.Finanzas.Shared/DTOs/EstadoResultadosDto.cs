/*
 * Period income statement totals with optional per-account detail.
 */
namespace ZenvaRa.Finanzas.Shared.DTOs;

/// <summary>
/// Estado de resultados del período.
/// </summary>
public record EstadoResultadosDto(
    decimal Ingresos,
    decimal Gastos,
    decimal UtilidadNeta,
    List<SaldoCuentaDto>? DetalleIngresos = null,
    List<SaldoCuentaDto>? DetalleGastos = null)
{
    /// <summary>
    /// E.g. 200 over 800 gives 25.00; income at or below zero yields 0.
    /// </summary>
    public decimal MargenNetoPorcentaje
        => Ingresos > 0 ? Math.Round((UtilidadNeta / Ingresos) * 100, 2) : 0;
}
