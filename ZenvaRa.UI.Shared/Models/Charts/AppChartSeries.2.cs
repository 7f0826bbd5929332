using MudBlazor;

namespace ZenvaRa.UI.Shared.Models.Charts;

/// <summary>
/// Serie de datos propiedad de ZenvaRa, desacoplada de la implementación visual de MudBlazor.
/// </summary>
public class AppChartSeries
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array so Data is not null after the parameterless constructor.
    /// </summary>
    public double[] Data { get; set; } = Array.Empty<double>();

    /// <summary>
    /// Constructor predeterminado para inicializadores de objeto.
    /// </summary>
    public AppChartSeries() { }

    /// <summary>
    /// Constructor rápido para instanciación en línea.
    /// </summary>
    public AppChartSeries(string name, double[] data)
    {
        Name = name;
        // The array is stored as passed in, without copying, so later changes made by the caller
        // show up in the series.
        Data = data;
    }

    /// <summary>
    /// Convierte explícitamente la serie de ZenvaRa a una serie de MudBlazor.
    /// </summary>
    public ChartSeries<double> ToMudSeries()
    {
        // The Data array is shared with the MudBlazor series, not duplicated.
        return new ChartSeries<double>
        {
            Name = Name,
            Data = Data
        };
    }

    /// <summary>
    /// Conversión implícita a MudBlazor.ChartSeries&lt;double&gt; para uso transparente en componentes MudBlazor.
    /// </summary>
    public static implicit operator ChartSeries<double>(AppChartSeries series)
    {
        // Throws NullReferenceException when series is null.
        return series.ToMudSeries();
    }
}
