/*
 * Renders a bar chart that compares several data series across shared x-axis labels, either inside
 * a card with an optional header or as the bare chart. Callers supply series either directly as
 * MudBlazor series or as app-level series, which are converted on each render. OnParametersSet
 * copies the palette into one shared ChartOptions instance, and BuildRenderTree then renders the
 * header and embeds the fragment from RenderChartContent. That fragment chooses between a MudChart
 * and an empty-state box by checking HasValidData, so the chart appears only when it has series,
 * labels and at least one non-empty data list.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MudBlazor.Charts;
using ZenvaRa.UI.Shared.Models.Charts;

namespace ZenvaRa.UI.Shared.Components.Charts;

public class AppComparativeBarsChart : ComponentBase
{
    /// <summary>
    /// One options instance lives for the component's lifetime; OnParametersSet rewrites its
    /// palette and every render passes this same object to MudChart.
    /// </summary>
    private readonly ChartOptions _chartOptions = new();

    /// <summary>
    /// Four colours used whenever CustomPalette is null.
    /// </summary>
    private static readonly string[] DefaultPalette =
    [
        "#0d9488", "#ef4444", "#6366f1", "#f59e0b"
    ];

    /// <summary>
    /// SVG markup for the empty-state icon; it is a fixed constant, so changing the Icon parameter
    /// alters only the header icon, never the empty state.
    /// </summary>
    private const string EmptyStateIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"11\" width=\"4\" x=\"4\" y=\"9\"/><rect height=\"7\" width=\"4\" x=\"16\" y=\"13\"/><rect height=\"16\" width=\"4\" x=\"10\" y=\"4\"/></g></g>";

    /// <summary>
    /// With ShowCard false, only the chart content is emitted, so Title, Icon, Subtitle,
    /// HeaderContent, Class and Style are all ignored. The integer sequence numbers are constants
    /// tied to each call site so Blazor's diffing can pair frames across renders, which means they
    /// must never be computed or reused.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (this.ShowCard) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "app-chart-card " + this.Class);
            __builder.AddAttribute(2, "style", this.Style);

            // The header is built only when there is a title or header content; because the icon
            // and the stacked chip live inside it, neither appears when both are absent.
            if (!string.IsNullOrWhiteSpace(this.Title) || this.HeaderContent != null)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "app-chart-header");

                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "d-flex align-center gap-2");

                if (!string.IsNullOrWhiteSpace(this.Icon))
                {
                    __builder.OpenComponent<global::MudBlazor.MudIcon>(7);
                    __builder.AddComponentParameter(8, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(this.Icon));
                    __builder.AddComponentParameter(9, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(global::MudBlazor.Size.Small));
                    __builder.AddComponentParameter(10, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(this.IconColor));
                    __builder.CloseComponent();
                }

                if (!string.IsNullOrWhiteSpace(this.Title))
                {
                    __builder.OpenElement(11, "span");
                    __builder.AddAttribute(12, "class", "app-chart-title");
                    __builder.AddContent(13, this.Title);
                    __builder.CloseElement();
                }

                // The chip shows the fixed label "Apilado" only when Stacked is true, the same
                // flag that selects the stacked chart type.
                if (this.Stacked)
                {
                    __builder.OpenComponent<global::MudBlazor.MudChip<string>>(14);
                    __builder.AddComponentParameter(15, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::MudBlazor.Size>>(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::MudBlazor.Size>>(new global::System.Nullable<global::MudBlazor.Size>(global::MudBlazor.Size.Small))));
                    __builder.AddComponentParameter(16, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::MudBlazor.Variant>>(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::MudBlazor.Variant>>(new global::System.Nullable<global::MudBlazor.Variant>(global::MudBlazor.Variant.Text))));
                    __builder.AddComponentParameter(17, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::MudBlazor.Color>>(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::MudBlazor.Color>>(new global::System.Nullable<global::MudBlazor.Color>(global::MudBlazor.Color.Default))));
                    __builder.AddComponentParameter(18, "Class", "ma-0");
                    __builder.AddAttribute(19, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                        __builder2.AddMarkupContent(20, "\r\n                            Apilado\r\n                        ");
                    }
                    ));
                    __builder.CloseComponent();
                }

                __builder.CloseElement(); // flex container

                __builder.AddMarkupContent(21, "\r\n                ");

                // The right-hand div is emitted even when it is empty; HeaderContent takes
                // precedence, and Subtitle is shown only when HeaderContent is null.
                __builder.OpenElement(22, "div");
                if (this.HeaderContent != null)
                {
                    __builder.AddContent(23, this.HeaderContent);
                }
                else if (!string.IsNullOrWhiteSpace(this.Subtitle))
                {
                    __builder.OpenComponent<global::MudBlazor.MudText>(24);
                    __builder.AddComponentParameter(25, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
                    __builder.AddComponentParameter(26, "Class", "u-text-muted");
                    __builder.AddAttribute(27, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                        __builder2.AddContent(28, this.Subtitle);
                    }
                    ));
                    __builder.CloseComponent();
                }
                __builder.CloseElement(); // header right side

                __builder.CloseElement(); // header
            }

            // The extra wide body class here separates this chart's layout from cards that use
            // only app-chart-body.
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "app-chart-body app-chart-body-wide");
            __builder.AddContent(31, this.RenderChartContent());
            __builder.CloseElement();

            __builder.CloseElement(); // card
        } else {
            __builder.AddContent(32, this.RenderChartContent());
        }
    }

    /// <summary>
    /// Takes precedence over Series only when non-null and non-empty; an empty list falls back to
    /// Series.
    /// </summary>
    [Parameter]
    public List<ChartSeries<double>>? MudSeries { get; set; }

    /// <summary>
    /// Fallback input, converted with ToMudSeries on every call to GetEffectiveMudSeries.
    /// </summary>
    [Parameter]
    public List<AppChartSeries> Series { get; set; } = [];

    /// <summary>
    /// Must contain at least one label; with none, the empty state is shown even when the series
    /// hold data.
    /// </summary>
    [Parameter]
    public string[] XAxisLabels { get; set; } = Array.Empty<string>();

    [Parameter]
    public bool Stacked { get; set; }

    [Parameter]
    public bool ShowCard { get; set; } = true;

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string Icon { get; set; } = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"11\" width=\"4\" x=\"4\" y=\"9\"/><rect height=\"7\" width=\"4\" x=\"16\" y=\"13\"/><rect height=\"16\" width=\"4\" x=\"10\" y=\"4\"/></g></g>";

    [Parameter]
    public MudBlazor.Color IconColor { get; set; } = MudBlazor.Color.Primary;

    [Parameter]
    public string? Subtitle { get; set; }

    /// <summary>
    /// Replaces the default palette entirely rather than being merged with it.
    /// </summary>
    [Parameter]
    public string[]? CustomPalette { get; set; }

    [Parameter]
    public string Width { get; set; } = "100%";

    /// <summary>
    /// Applied both to the chart and to the empty-state box, so the area keeps the same height with
    /// or without data.
    /// </summary>
    [Parameter]
    public string Height { get; set; } = "200px";

    [Parameter]
    public string EmptyText { get; set; } = "Sin datos comparativos disponibles en este período";

    [Parameter]
    public RenderFragment? HeaderContent { get; set; }

    [Parameter]
    public string Class { get; set; } = string.Empty;

    [Parameter]
    public string Style { get; set; } = string.Empty;

    /// <summary>
    /// Runs before each render that follows a parameter change, so a CustomPalette that changes or
    /// becomes null is reflected in the shared options.
    /// </summary>
    protected override void OnParametersSet()
    {
        _chartOptions.ChartPalette = CustomPalette ?? DefaultPalette;
    }

    /// <summary>
    /// Returns MudSeries itself when it has items; otherwise it builds a new list from Series, so
    /// each call on the fallback path produces a fresh list.
    /// </summary>
    private List<ChartSeries<double>> GetEffectiveMudSeries()
    {
        if (MudSeries is { Count: > 0 })
        {
            return MudSeries;
        }

        return Series.Select(s => s.ToMudSeries()).ToList();
    }

    /// <summary>
    /// All three checks must pass. For example, two series with null Data plus three labels fail
    /// the last check and show the empty state, and one series with data but no labels fails the
    /// second check.
    /// </summary>
    private bool HasValidData =>
        GetEffectiveMudSeries() is { Count: > 0 } &&
        XAxisLabels is { Length: > 0 } &&
        GetEffectiveMudSeries().Any(x => x.Data != null && x.Data.Count > 0);

    /// <summary>
    /// Only the Stacked flag chooses between stacked and side-by-side bars.
    /// </summary>
    private ChartType ActiveChartType => Stacked ? ChartType.StackedBar : ChartType.Bar;

    /// <summary>
    /// The fragment reads parameters when it is rendered rather than when it is created, so it
    /// always reflects the current series, labels and size.
    /// </summary>
    private RenderFragment RenderChartContent() => __builder =>
    {
        if (HasValidData)
        {
            __builder.OpenComponent<MudChart<double>>(33);
            __builder.AddComponentParameter(34, "ChartType", ActiveChartType);
            __builder.AddComponentParameter(35, "ChartSeries", GetEffectiveMudSeries());
            __builder.AddComponentParameter(36, "ChartLabels", XAxisLabels);
            __builder.AddComponentParameter(37, "Width", Width);
            __builder.AddComponentParameter(38, "Height", Height);
            __builder.AddComponentParameter(39, "ChartOptions", _chartOptions);
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenElement(40, "div");
            __builder.AddAttribute(41, "class", "app-chart-empty");
            // The inline height mirrors the chart's Height so that swapping between data and no
            // data does not shift the layout.
            __builder.AddAttribute(42, "style", $"height: {Height};");

            __builder.OpenComponent<MudIcon>(43);
            __builder.AddComponentParameter(44, "Icon", EmptyStateIcon);
            __builder.AddComponentParameter(45, "Size", Size.Medium);
            __builder.AddComponentParameter(46, "Class", "u-text-muted mb-1");
            __builder.CloseComponent();

            __builder.AddMarkupContent(47, "\r\n                ");

            __builder.OpenComponent<MudText>(48);
            __builder.AddComponentParameter(49, "Typo", Typo.caption);
            __builder.AddComponentParameter(50, "Class", "u-text-muted text-center");
            __builder.AddAttribute(51, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(52, EmptyText);
            }));
            __builder.CloseComponent();

            __builder.CloseElement();
        }
    };
}
