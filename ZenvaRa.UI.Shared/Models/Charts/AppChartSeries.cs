using System;
using MudBlazor;

namespace ZenvaRa.UI.Shared.Models.Charts;

/// <summary>
/// Este modelo DTO recibe los valores de la API y desacopla la dependencia base de MudBlazor de los componentes visuales.
/// </summary>
public class AppChartSeries
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The empty default gives ToMudSeries an array even when the parameterless constructor is
    /// used.
    /// </summary>
    public double[] Data { get; set; } = Array.Empty<double>();

    public AppChartSeries() { }

    public AppChartSeries(string name, double[] data)
    {
        Name = name;
        Data = data;
    }

    /// <summary>
    /// Convierte internamente en el tipo ChartSeries nativo de MudBlazor de forma oculta.
    /// </summary>
    public ChartSeries<double> ToMudSeries() => new()
    {
        Name = Name,
        Data = (MudBlazor.ChartData<double>)Data
    };

    /// <summary>
    /// Each conversion calls ToMudSeries, so a new ChartSeries is built every time.
    /// </summary>
    public static implicit operator ChartSeries<double>(AppChartSeries series) => series.ToMudSeries();
}
