/*
 * Renders a line chart as a Blazor component, either inside a card with an optional header (icon,
 * title, granularity chip, and a subtitle or custom header content) or as a bare chart.
 * OnParametersSet copies display parameters into one shared LineChartOptions instance.
 * BuildRenderTree lays out the card, and RenderChartContent decides between the MudChart and an
 * empty-state message. Both the options step and the rendering step read their series through
 * GetEffectiveMudSeries, so MudSeries and Series resolve the same way in each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using ZenvaRa.UI.Shared.Models.Charts;

namespace ZenvaRa.UI.Shared.Components.Charts;

public class AppHistoricalChart : ComponentBase
{
    /// <summary>
    /// SVG markup passed to MudIcon as the icon for the empty state.
    /// </summary>
    private const string EmptyIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M23,8c0,1.1-0.9,2-2,2c-0.18,0-0.35-0.02-0.51-0.07l-3.56,3.55C16.98,13.64,17,13.82,17,14c0,1.1-0.9,2-2,2s-2-0.9-2-2 c0-0.18,0.02-0.36,0.07-0.52l-2.55-2.55C10.36,10.98,10.18,11,10,11s-0.36-0.02-0.52-0.07l-4.55,4.56C4.98,15.65,5,15.82,5,16 c0,1.1-0.9,2-2,2s-2-0.9-2-2s0.9-2,2-2c0.18,0,0.35,0.02,0.51,0.07l4.56-4.55C8.02,9.36,8,9.18,8,9c0-1.1,0.9-2,2-2s2,0.9,2,2 c0,0.18-0.02,0.36-0.07,0.52l2.55,2.55C14.64,12.02,14.82,12,15,12s0.36,0.02,0.52,0.07l3.55-3.56C19.02,8.35,19,8.18,19,8 c0-1.1,0.9-2,2-2S23,6.9,23,8z\"/></g></g></g>";

    /// <summary>
    /// Used only when CustomPalette is null.
    /// </summary>
    private static readonly string[] DefaultPalette = { "#ef4444", "#0d9488", "#6366f1", "#f59e0b" };

    /// <summary>
    /// A single instance is kept for the component's lifetime and overwritten on every parameter
    /// update, so each MudChart render receives the same object.
    /// </summary>
    private readonly LineChartOptions _chartOptions = new LineChartOptions();

    // ----------------------------------------------------------------
    // Parámetros
    // ----------------------------------------------------------------
    [Parameter] public List<AppChartSeries> Series { get; set; } = new List<AppChartSeries>();
    [Parameter] public List<ChartSeries<double>>? MudSeries { get; set; }
    [Parameter] public string[] XAxisLabels { get; set; } = Array.Empty<string>();
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public string? GranularityLabel { get; set; }
    [Parameter] public string Icon { get; set; } = Icons.Material.Filled.ShowChart;
    [Parameter] public Color IconColor { get; set; } = Color.Primary;
    [Parameter] public string Width { get; set; } = "100%";
    [Parameter] public string Height { get; set; } = "200px";
    [Parameter] public string[]? CustomPalette { get; set; }
    [Parameter] public bool SmoothLines { get; set; } = true;
    [Parameter] public int LineStrokeWidth { get; set; } = 3;
    [Parameter] public bool ShowArea { get; set; }
    [Parameter] public bool? ShowLegend { get; set; }
    [Parameter] public bool ShowCard { get; set; } = true;
    [Parameter] public bool ShowDataMarkers { get; set; } = true;
    [Parameter] public string EmptyText { get; set; } = "Sin datos históricos disponibles en este período";
    [Parameter] public string Class { get; set; } = string.Empty;
    [Parameter] public string Style { get; set; } = string.Empty;
    [Parameter] public bool MatchBoundsToSize { get; set; } = true;
    [Parameter] public RenderFragment? HeaderContent { get; set; }

    // ----------------------------------------------------------------
    // Inicialización
    // ----------------------------------------------------------------
    protected override void OnParametersSet()
    {
        // An empty CustomPalette array is not null, so it replaces the defaults as-is.
        _chartOptions.ChartPalette = CustomPalette ?? DefaultPalette;
        // Only series holding at least one finite value count: null data, or data made only of NaN
        // or infinities, is excluded.
        int realSeriesCount = GetEffectiveMudSeries()
            .Count(s => s.Data != null && s.Data.Any(d => double.IsFinite(d)));
        // An explicit ShowLegend wins. Otherwise, with two series having finite points and one
        // all-NaN series, the count is 2 and the legend shows. A single such series hides it.
        _chartOptions.ShowLegend = ShowLegend ?? realSeriesCount > 1;
        _chartOptions.ShowDataMarkers = ShowDataMarkers;
        _chartOptions.InterpolationOption = SmoothLines ? InterpolationOption.NaturalSpline : InterpolationOption.Straight;
        _chartOptions.LineStrokeWidth = LineStrokeWidth;
    }

    /// <summary>
    /// MudSeries takes priority when it has entries. Otherwise Series is converted into a new list
    /// on every call, and this method runs several times per render cycle.
    /// </summary>
    private List<ChartSeries<double>> GetEffectiveMudSeries()
    {
        if (MudSeries is { Count: > 0 })
            return MudSeries;
        return Series.Select(s => s.ToMudSeries()).ToList();
    }


    /// <summary>
    /// This check is looser than the legend count. A series whose data is all NaN still passes, as
    /// long as labels exist and some series has a non-empty list.
    /// </summary>
    private bool HasValidData
    {
        get
        {
            var mudSeries = GetEffectiveMudSeries();
            return mudSeries.Count > 0 && XAxisLabels is { Length: > 0 } &&
                   mudSeries.Any(x => x.Data is { Count: > 0 });
        }
    }

    // ----------------------------------------------------------------
    // Renderizado
    // ----------------------------------------------------------------
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without the card, no header is produced at all, so Title, Icon, GranularityLabel,
        // Subtitle and HeaderContent are ignored. Sequence numbers are fixed per call site so the
        // diff can match frames between renders.
        if (!ShowCard)
        {
            builder.AddContent(32, RenderChartContent());
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-chart-card " + Class);
        builder.AddAttribute(2, "style", Style);

        bool hasTitle = !string.IsNullOrWhiteSpace(Title);
        // The icon and granularity chip live inside the header. A card with only GranularityLabel
        // set therefore shows no header.
        if (hasTitle || HeaderContent != null)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "app-chart-header");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex align-center gap-2");
            if (!string.IsNullOrWhiteSpace(Icon))
            {
                builder.OpenComponent<MudIcon>(7);
                builder.AddComponentParameter(8, nameof(MudIcon.Icon), Icon);
                builder.AddComponentParameter(9, nameof(MudIcon.Size), Size.Small);
                builder.AddComponentParameter(10, nameof(MudIcon.Color), IconColor);
                builder.CloseComponent();
            }
            if (hasTitle)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "app-chart-title");
                builder.AddContent(13, Title);
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(GranularityLabel))
            {
                builder.OpenComponent<MudChip<string>>(14);
                builder.AddComponentParameter(15, "Size", (Size?)Size.Small);
                builder.AddComponentParameter(16, "Variant", (Variant?)Variant.Text);
                builder.AddComponentParameter(17, "Color", (Color?)Color.Info);
                builder.AddComponentParameter(18, "Class", "ma-0");
                // ChildContent is supplied as a RenderFragment whose inner builder has its own
                // sequence numbering.
                builder.AddAttribute(19, "ChildContent",
                    (RenderFragment)(chip => chip.AddContent(20, GranularityLabel)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(22, "div");
            // HeaderContent takes precedence. When it is present, Subtitle is not rendered even if
            // set.
            if (HeaderContent != null)
            {
                builder.AddContent(23, HeaderContent);
            }
            else if (!string.IsNullOrWhiteSpace(Subtitle))
            {
                builder.OpenComponent<MudText>(24);
                builder.AddComponentParameter(25, nameof(MudText.Typo), Typo.button);
                builder.AddComponentParameter(26, "Class", "u-text-muted");
                builder.AddAttribute(27, "ChildContent",
                    (RenderFragment)(text => text.AddContent(28, Subtitle)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // The body wrapper is always emitted in card mode, whether the chart or the empty state
        // ends up inside it.
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "app-chart-body app-chart-body-wide");
        builder.AddContent(31, RenderChartContent());
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// A delegate is returned, so HasValidData and the series are evaluated when the fragment
    /// renders, not when this method is called.
    /// </summary>
    private RenderFragment RenderChartContent() => builder =>
    {
        if (HasValidData)
        {
            builder.OpenElement(33, "div");
            // The wrapper class is empty when ShowArea is false, leaving the div with no styling
            // hook.
            builder.AddAttribute(34, "class", ShowArea ? "app-chart-area-wrap" : "");
            builder.OpenComponent<MudChart<double>>(35);
            builder.AddComponentParameter(36, "ChartType", ChartType.Line);
            // GetEffectiveMudSeries is called again here, so with Series input MudChart gets a
            // freshly converted list on each render.
            builder.AddComponentParameter(37, "ChartSeries", GetEffectiveMudSeries());
            builder.AddComponentParameter(38, "ChartLabels", XAxisLabels);
            builder.AddComponentParameter(39, "Width", Width);
            builder.AddComponentParameter(40, "Height", Height);
            builder.AddComponentParameter(41, "MatchBoundsToSize", MatchBoundsToSize);
            // The shared options object is passed typed as the chart options interface.
            builder.AddComponentParameter(42, "ChartOptions", (MudBlazor.Charts.IChartOptions)_chartOptions);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "app-chart-empty");
            // The empty state takes the chart's Height, so the card keeps its size whether or not
            // data is present.
            builder.AddAttribute(45, "style", $"height: {Height};");
            builder.OpenComponent<MudIcon>(46);
            builder.AddComponentParameter(47, nameof(MudIcon.Icon), EmptyIcon);
            builder.AddComponentParameter(48, nameof(MudIcon.Size), Size.Medium);
            builder.AddComponentParameter(49, "Class", "u-text-muted mb-1");
            builder.CloseComponent();
            // The sequence numbers here continue the fixed per-call-site scheme, so each render of
            // the empty state diffs against the same frames.
            builder.OpenComponent<MudText>(51);
            builder.AddComponentParameter(52, nameof(MudText.Typo), Typo.button);
            builder.AddComponentParameter(53, "Class", "u-text-muted text-center");
            builder.AddAttribute(54, "ChildContent",
                (RenderFragment)(text => text.AddContent(55, EmptyText)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    };
}
