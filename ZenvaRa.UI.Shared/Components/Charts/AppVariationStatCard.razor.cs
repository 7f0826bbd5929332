/*
 * Renders a stat card that compares Value with PreviousValue. The computed properties derive the
 * absolute and percentage change, and from its sign they derive the trend icon and color,
 * recomputed on each access. RenderContent lays out a header, the formatted value with an optional
 * MudChart line sparkline, and a variation row.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MudBlazor.Charts;

namespace ZenvaRa.UI.Shared.Components.Charts;

/// <summary>
/// Tarjeta de estadística con comparativa de variación.
/// Muestra valor actual + variación % vs período anterior + mini sparkline + icono de tendencia.
/// </summary>
public partial class AppVariationStatCard
{
    #region Colores de tendencia

    /// <summary>
    /// A single entry, so the one sparkline series is always drawn in this color.
    /// </summary>
    private static readonly string[] SparklinePalette = ["#0d9488"];

    #endregion

    #region Campos

    /// <summary>
    /// One instance per component, reused on every render. It hides markers, axis lines and Y-axis
    /// labels (the formatter returns empty text), so only the smoothed line shows at card size.
    /// </summary>
    private readonly LineChartOptions _sparklineOptions = new()
    {
        ChartPalette = SparklinePalette,
        InterpolationOption = InterpolationOption.NaturalSpline,
        LineStrokeWidth = 2,
        ShowDataMarkers = false,
        YAxisLines = false,
        YAxisToStringFunc = _ => string.Empty,
        XAxisLines = false,
    };

    /// <summary>
    /// A shared empty array, so the sparkline gets no X-axis labels and no new array is allocated
    /// on each render.
    /// </summary>
    private static readonly string[] _emptyLabels = [];

    #endregion

    #region Cálculos

    /// <summary>Variación absoluta (diferencia entre valor actual y anterior).</summary>
    private decimal VariationAbsolute => Value - PreviousValue;

    /// <summary>Variación porcentual respecto al período anterior.</summary>
    private double VariationPercent => PreviousValue == 0 ? 0 : (double)((Value - PreviousValue) / Math.Abs(PreviousValue) * 100);

    /// <summary>Es positiva o nula?</summary>
    private bool IsPositive => VariationAbsolute >= 0;

    /// <summary>Es neutra (sin cambios)?</summary>
    private bool IsNeutral => VariationAbsolute == 0;

    /// <summary>Icono de tendencia.</summary>
    private string TrendIcon => IsNeutral ? Icons.Material.Filled.Remove : IsPositive ? Icons.Material.Filled.TrendingUp : Icons.Material.Filled.TrendingDown;

    /// <summary>Color de tendencia.</summary>
    private string TrendColor => IsNeutral ? "#94a3b8" : IsPositive ? "#10b981" : "#ef4444";

    /// <summary>
    /// Uses Format in the current culture and prefixes CurrencySymbol. With "N0" and "$", a
    /// difference of -50 reads "$-50", because the minus sign comes from ToString after the symbol.
    /// </summary>
    private string FormatValue(decimal v) => $"{CurrencySymbol}{v.ToString(Format)}";

    /// <summary>Tiene datos de sparkline?</summary>
    private bool HasSparkline => SparklineData != null && SparklineData.Length > 1;

    /// <summary>
    /// Wraps SparklineData in one unnamed series. The array reference is assigned, not copied, so
    /// the chart reads the caller's array.
    /// </summary>
    private List<ChartSeries<double>> GetSparklineSeries()
    {
        if (SparklineData == null)
            return [];

        return
        [
            new ChartSeries<double>
            {
                Name = string.Empty,
                Data = SparklineData,
            },
        ];
    }

    /// <summary>
    /// Sequence numbers are fixed per source position for Blazor's diff. The optional icon, label
    /// and sparkline blocks keep their numbers whether or not they render.
    /// </summary>
    private RenderFragment RenderContent() => builder =>
    {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "app-stat-card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "app-stat-header");

            if (!string.IsNullOrWhiteSpace(Icon))
            {
                builder.OpenComponent<MudIcon>(4);
                builder.AddComponentParameter(5, "Icon", Icon);
                builder.AddComponentParameter(6, "Size", Size.Small);
                builder.AddComponentParameter(7, "Color", IconColor);
                builder.CloseComponent();
            }

            if (!string.IsNullOrWhiteSpace(Label))
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "app-stat-label");
                builder.AddContent(10, Label);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.AddMarkupContent(11, "\r\n\r\n            \r\n            ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "app-stat-body");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "app-stat-main");

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "app-stat-value");
            builder.AddContent(18, FormatValue(Value));
            builder.CloseElement();

            builder.CloseElement();

            // HasSparkline needs at least two points, since a single point draws no line. Without
            // it the sparkline block is left out and the body holds only the value.
            if (HasSparkline)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "app-stat-sparkline");

                builder.OpenComponent<MudChart<double>>(21);
                builder.AddComponentParameter(22, "ChartType", ChartType.Line);
                builder.AddComponentParameter(23, "ChartSeries", GetSparklineSeries());
                builder.AddComponentParameter(24, "ChartLabels", _emptyLabels);
                builder.AddComponentParameter(25, "Width", "80px");
                builder.AddComponentParameter(26, "Height", "40px");
                builder.AddComponentParameter(27, "ChartOptions", _sparklineOptions);
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();

            builder.AddMarkupContent(28, "\r\n\r\n            \r\n            ");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "app-stat-variation");
            // TrendColor and TrendIcon test IsNeutral first. An unchanged value therefore gets the
            // neutral color and the Remove icon, not the upward ones that IsPositive alone would
            // pick.
            builder.AddAttribute(31, "style", $"color: {TrendColor};");

            builder.OpenComponent<MudIcon>(32);
            builder.AddComponentParameter(33, "Icon", TrendIcon);
            builder.AddComponentParameter(34, "Size", Size.Small);
            builder.AddComponentParameter(35, "Style", $"color: {TrendColor};");
            builder.CloseComponent();

            builder.AddMarkupContent(36, "\r\n                ");

            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "app-stat-pct");
            // IsPositive includes zero, so no change prints "+0.0%". Negative results get no "+"
            // and take their minus sign from the number itself.
            builder.AddContent(39, IsPositive ? "+" : string.Empty);
            // VariationPercent divides by the absolute previous value, so the sign follows the
            // direction of change: -200 to -100 gives 50.0. With PreviousValue 0 it reports 0
            // instead of dividing by zero, so 0 to 500 shows "+0.0%".
            builder.AddContent(40, VariationPercent.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
            builder.AddMarkupContent(41, "%\r\n                ");
            builder.CloseElement();

            builder.AddMarkupContent(42, "\r\n                ");

            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "app-stat-abs");
            builder.AddMarkupContent(45, "\r\n                    (");
            // The same sign rule holds for the absolute difference: 80 to 100 with "N0" and "$"
            // reads "(+$20)".
            builder.AddContent(46, IsPositive ? "+" : string.Empty);
            builder.AddContent(47, FormatValue(VariationAbsolute));
            builder.AddMarkupContent(48, ")\r\n                ");
            builder.CloseElement();

            builder.AddMarkupContent(49, "\r\n                ");

            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "app-stat-period");
            builder.AddContent(52, PreviousPeriodLabel);
            builder.CloseElement();

            // Closes the variation row, then the card's root div.
            builder.CloseElement();
            builder.CloseElement();
    };

    #endregion
}
