/*
 * Renders a pie or donut chart with a legend built by the component itself rather than the chart's
 * own. The Data and Labels parameters are paired up by index and filtered in GetValidData. Both
 * the chart series and the legend items are built from that filtered result, so slices and legend
 * rows stay matched by index. OnParametersSet applies the palette and turns off the chart's
 * built-in legend whenever parameters change.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MudBlazor.Charts;
using System.Numerics;

namespace ZenvaRa.UI.Shared.Components.Charts;

public partial class AppPieChart : ComponentBase
{
    [Parameter] public double[] Data { get; set; } = Array.Empty<double>();
    [Parameter] public string[] Labels { get; set; } = Array.Empty<string>();
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public string? BadgeText { get; set; }
    [Parameter] public Color BadgeColor { get; set; } = Color.Default;
    [Parameter] public string? Icon { get; set; } = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 2v20c-5.07-.5-9-4.79-9-10s3.93-9.5 9-10zm2.03 0v8.99H22c-.47-4.74-4.24-8.52-8.97-8.99zm0 11.01V22c4.74-.47 8.5-4.25 8.97-8.99h-8.97z\"/>";
    [Parameter] public Color IconColor { get; set; } = Color.Primary;
    [Parameter] public bool IsDonut { get; set; } = true;
    [Parameter] public string[]? CustomPalette { get; set; }
    [Parameter] public string Width { get; set; } = "100%";
    [Parameter] public string Height { get; set; } = "200px";
    [Parameter] public bool ShowLegend { get; set; } = true;
    [Parameter] public bool ShowLegendValues { get; set; } = true;
    [Parameter] public bool ShowLegendPercentage { get; set; } = true;
    [Parameter] public bool ShowCard { get; set; } = true;
    [Parameter] public string EmptyText { get; set; } = "Sin datos para distribuir en este período";
    [Parameter] public string Class { get; set; } = string.Empty;
    [Parameter] public string Style { get; set; } = string.Empty;
    [Parameter] public RenderFragment? HeaderContent { get; set; }

    private readonly ChartOptions _chartOptions = new();
    private string[] _xAxisLabels = Array.Empty<string>();

    private static readonly string[] DefaultPalette = new[]
    {
        "#0d9488", "#6366f1", "#f59e0b", "#ef4444", "#8b5cf6", "#06b6d4", "#10b981", "#64748b"
    };

    protected override void OnParametersSet()
    {
        // GetLegendItems falls back to the same palette array, so each legend row gets its color
        // from the same palette as the chart.
        _chartOptions.ChartPalette = CustomPalette ?? DefaultPalette;
        _chartOptions.ShowLegend = false; // We render our own legend
    }

    private (double[] data, string[] labels) GetValidData()
    {
        var data = Data;
        var labels = Labels;
        if (data == null || labels == null) return (Array.Empty<double>(), Array.Empty<string>());
        
        // Entries beyond the shorter array are ignored. For example, three values and two labels
        // give at most two slices.
        var minLength = Math.Min(data.Length, labels.Length);
        var validData = new List<double>(minLength);
        var validLabels = new List<string>(minLength);

        for (int i = 0; i < minLength; i++)
        {
            // Donut charts don't handle zeros/negatives well visually
            if (double.IsFinite(data[i]) && data[i] > 0)
            {
                validData.Add(data[i]);
                // A null label is kept as an empty string, so its value is not lost.
                validLabels.Add(labels[i] ?? string.Empty);
            }
        }
        return (validData.ToArray(), validLabels.ToArray());
    }

    private List<ChartSeries<double>> GetPieChartSeries()
    {
        var (data, labels) = GetValidData();
        // This call also updates _xAxisLabels, so that field only reflects the current data after
        // this method has run.
        _xAxisLabels = labels;

        // No series is returned when nothing is left after filtering.
        if (data.Length == 0)
        {
            return new List<ChartSeries<double>>();
        }

        return
        [
            new ChartSeries<double>
            {
                Name = Title ?? "Distribución",
                Data = data
            }
        ];
    }

    private List<LegendItem> GetLegendItems()
    {
        var (data, labels) = GetValidData();

        if (data.Length == 0) return new List<LegendItem>();
        
        var colors = CustomPalette ?? DefaultPalette;
        // Percentages are fractions, not multiplied by 100. For example, values {30, 10} give a
        // total of 40 and fractions 0.75 and 0.25.
        var total = data.Sum();

        var items = new List<LegendItem>(data.Length);
        for (int i = 0; i < data.Length; i++)
        {
            items.Add(new LegendItem(
                labels[i],
                data[i],
                colors[i % colors.Length],
                total > 0 ? data[i] / total : 0
            ));
        }
        return items;
    }

    private record LegendItem(string Label, double Value, string Color, double Percentage);
}
