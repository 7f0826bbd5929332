/*
 * Shows progress toward a target as a circular SVG gauge with the percentage and a status text,
 * and beside it rows for the actual value, the target and any remaining gap. Value and Target feed
 * the Percentage, Gap and IsComplete properties. GaugeState then maps the percentage onto three
 * colour and status bands using LowThreshold and HighThreshold. RenderContent reads these derived
 * values once per render and draws the ring and detail rows, and BuildRenderTree wraps that
 * content in an optional card with a header.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace ZenvaRa.UI.Shared.Components.Charts;

public class AppGaugeKpiCard : ComponentBase
{
    /// <summary>
    /// The card structure matches the comparative chart, except that HeaderContent is placed
    /// directly after the title group inside the header and there is no subtitle fallback; with
    /// ShowCard false, only the gauge content is emitted.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (this.ShowCard) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "app-chart-card " + this.Class);
            __builder.AddAttribute(2, "style", this.Style);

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

                __builder.CloseElement(); // flex container

                if (this.HeaderContent != null)
                {
                    __builder.AddContent(14, this.HeaderContent);
                }

                __builder.CloseElement(); // header
            }

            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "app-chart-body");
            __builder.AddContent(17, this.RenderContent());
            __builder.CloseElement();

            __builder.CloseElement(); // card
        } else {
            __builder.AddContent(18, this.RenderContent());
        }
    }

    /// <summary>
    /// Raw measured amount; it is shown formatted as-is and is not clamped, even though the
    /// percentage is.
    /// </summary>
    [Parameter]
    public double Value { get; set; }

    /// <summary>
    /// A Target of zero or less forces Percentage to 0, which avoids dividing by zero and puts the
    /// gauge in the lowest band.
    /// </summary>
    [Parameter]
    public double Target { get; set; }

    [Parameter]
    public string CurrencySymbol { get; set; } = string.Empty;

    [Parameter]
    public string ValueFormat { get; set; } = "N2";

    [Parameter]
    public string? ValueLabel { get; set; }

    [Parameter]
    public string? TargetLabel { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string Icon { get; set; } = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19.07 4.93l-1.41 1.41C19.1 7.79 20 9.79 20 12c0 4.42-3.58 8-8 8s-8-3.58-8-8c0-4.08 3.05-7.44 7-7.93v2.02C8.16 6.57 6 9.03 6 12c0 3.31 2.69 6 6 6s6-2.69 6-6c0-1.66-.67-3.16-1.76-4.24l-1.41 1.41C15.55 9.9 16 10.9 16 12c0 2.21-1.790 4-4 4s-4-1.79-4-4c0-1.86 1.28-3.41 3-3.86v2.14c-.6.35-1 .98-1 1.72 0 1.1.9 2 2 2s2-.9 2-2c0-.74-.4-1.38-1-1.72V2h-1C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10c0-2.76-1.12-5.26-2.93-7.07z\"/>";

    [Parameter]
    public MudBlazor.Color IconColor { get; set; } = MudBlazor.Color.Primary;

    /// <summary>
    /// Thresholds are percentages on the clamped 0 to 100 scale, so a HighThreshold above 100 can
    /// never be reached.
    /// </summary>
    [Parameter]
    public double LowThreshold { get; set; } = 50;

    [Parameter]
    public double HighThreshold { get; set; } = 80;

    [Parameter]
    public RenderFragment? HeaderContent { get; set; }

    [Parameter]
    public bool ShowCard { get; set; } = true;

    [Parameter]
    public string Class { get; set; } = string.Empty;

    [Parameter]
    public string Style { get; set; } = string.Empty;

    /// <summary>
    /// Capped at 100. For example, Value 45 and Target 60 give 75, while Value 90 and Target 60
    /// give 150, which is clamped to 100.
    /// </summary>
    private double Percentage => Target > 0 ? Math.Min(Value / Target * 100, 100) : 0;
    /// <summary>
    /// Becomes negative once Value exceeds Target, which keeps the gap row hidden.
    /// </summary>
    private double Gap => Target - Value;
    /// <summary>
    /// True only when the clamped percentage reaches 100, meaning Value is at least Target and
    /// Target is positive.
    /// </summary>
    private bool IsComplete => Percentage >= 100;

    /// <summary>
    /// The high band is tested first, so it wins if the thresholds are set out of order. The track
    /// colour is the arc colour with an alpha byte of 22 appended in #RRGGBBAA notation, making the
    /// ring behind the arc a faint version of it. For example, with the defaults a percentage of
    /// 87.5 gives green with "En buen camino", 75 gives amber, and 30 gives red.
    /// </summary>
    private (string arcColor, string trackColor, string status) GaugeState
    {
        get
        {
            if (Percentage >= HighThreshold)
                return ("#10b981", "#10b98122", IsComplete ? "¡Meta alcanzada!" : "En buen camino");
            if (Percentage >= LowThreshold)
                return ("#f59e0b", "#f59e0b22", "En progreso");
            return ("#ef4444", "#ef444422", "Por debajo de la meta");
        }
    }

    /// <summary>
    /// Prefixes the currency symbol to the number formatted with ValueFormat in the current
    /// culture; for example, "$" with N2 and 1234.5 gives "$1,234.50" under an English culture, and
    /// an invalid format string makes ToString throw.
    /// </summary>
    private string FormatValue(double v) => $"{CurrencySymbol}{v.ToString(ValueFormat)}";

    private RenderFragment RenderContent() => __builder =>
    {
        var (arcColor, trackColor, status) = GaugeState;
        var pct = Percentage;
        // Perimeter of the radius-40 circle drawn below, about 251.33 units; used as the dash
        // length so one dash spans the whole ring.
        const double circumference = 2 * Math.PI * 40;
        // The unfilled share of the ring. For example, at 75% the offset is about 251.33 × 0.25 =
        // 62.83, leaving three quarters of the stroke visible; at 0% the whole arc is hidden.
        var dashOffset = circumference * (1 - pct / 100);

        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "class", "app-gauge-container");

        // SVG ring
        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "class", "app-gauge-ring-wrapper");

        __builder.OpenElement(23, "svg");
        __builder.AddAttribute(24, "width", "120");
        __builder.AddAttribute(25, "height", "120");
        __builder.AddAttribute(26, "viewBox", "0 0 100 100");

        // Track circle
        __builder.OpenElement(27, "circle");
        __builder.AddAttribute(28, "cx", "50");
        __builder.AddAttribute(29, "cy", "50");
        __builder.AddAttribute(30, "r", "40");
        __builder.AddAttribute(31, "fill", "none");
        __builder.AddAttribute(32, "stroke", trackColor);
        __builder.AddAttribute(33, "stroke-width", "10");
        __builder.CloseElement();

        __builder.AddMarkupContent(34, "\r\n                    \r\n                    ");

        // Progress arc
        __builder.OpenElement(35, "circle");
        __builder.AddAttribute(36, "cx", "50");
        __builder.AddAttribute(37, "cy", "50");
        __builder.AddAttribute(38, "r", "40");
        __builder.AddAttribute(39, "fill", "none");
        __builder.AddAttribute(40, "stroke", arcColor);
        __builder.AddAttribute(41, "stroke-width", "10");
        __builder.AddAttribute(42, "stroke-linecap", "round");
        // Invariant culture keeps a dot as the decimal separator, because SVG attributes would not
        // parse a culture-specific comma.
        __builder.AddAttribute(43, "stroke-dasharray", circumference.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
        __builder.AddAttribute(44, "stroke-dashoffset", dashOffset.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
        // An SVG circle's stroke starts at the 3 o'clock position; rotating by -90 degrees about
        // the centre makes the arc start at the top.
        __builder.AddAttribute(45, "transform", "rotate(-90 50 50)");
        // Because the element is kept across renders, a change in dashOffset animates the arc from
        // its previous length instead of jumping.
        __builder.AddAttribute(46, "style", "transition: stroke-dashoffset 0.8s ease;");
        __builder.CloseElement();

        __builder.AddMarkupContent(47, "\r\n                    \r\n                    ");

        // Percentage text centered
        __builder.OpenElement(48, "text");
        __builder.AddAttribute(49, "x", "50");
        // The percentage sits slightly above the centre (y 46), and the smaller status text sits
        // below it at y 62, within the 100-unit viewBox.
        __builder.AddAttribute(50, "y", "46");
        __builder.AddAttribute(51, "text-anchor", "middle");
        __builder.AddAttribute(52, "dominant-baseline", "middle");
        __builder.AddAttribute(53, "font-size", "14");
        __builder.AddAttribute(54, "font-weight", "700");
        __builder.AddAttribute(55, "fill", arcColor);
        // One decimal place in invariant culture, followed by the literal percent sign, so 87.5
        // displays as "87.5%".
        __builder.AddContent(56, pct.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
        __builder.AddMarkupContent(57, "%\r\n                    ");
        __builder.CloseElement();

        __builder.AddMarkupContent(58, "\r\n                    ");

        // Status label
        __builder.OpenElement(59, "text");
        __builder.AddAttribute(60, "x", "50");
        __builder.AddAttribute(61, "y", "62");
        __builder.AddAttribute(62, "text-anchor", "middle");
        __builder.AddAttribute(63, "dominant-baseline", "middle");
        __builder.AddAttribute(64, "font-size", "6");
        __builder.AddAttribute(65, "fill", "#94a3b8");
        __builder.AddContent(66, status);
        __builder.CloseElement();

        __builder.CloseElement(); // svg
        __builder.CloseElement(); // wrapper

        __builder.AddMarkupContent(67, "\r\n\r\n            \r\n            ");

        // Detail rows
        __builder.OpenElement(68, "div");
        __builder.AddAttribute(69, "class", "app-gauge-detail");

        __builder.OpenElement(70, "div");
        __builder.AddAttribute(71, "class", "app-gauge-row");
        __builder.OpenElement(72, "span");
        __builder.AddAttribute(73, "class", "app-gauge-label");
        // Labels fall back to fixed Spanish defaults when the caller passes null.
        __builder.AddContent(74, ValueLabel ?? "Actual");
        __builder.CloseElement();
        __builder.AddMarkupContent(75, "\r\n                    ");
        __builder.OpenElement(76, "span");
        __builder.AddAttribute(77, "class", "app-gauge-number");
        // Only the actual value takes the band colour; the target row uses the default styling.
        __builder.AddAttribute(78, "style", $"color: {arcColor};");
        __builder.AddContent(79, FormatValue(Value));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(80, "\r\n                ");

        __builder.OpenElement(81, "div");
        __builder.AddAttribute(82, "class", "app-gauge-row");
        __builder.OpenElement(83, "span");
        __builder.AddAttribute(84, "class", "app-gauge-label");
        __builder.AddContent(85, TargetLabel ?? "Meta");
        __builder.CloseElement();
        __builder.AddMarkupContent(86, "\r\n                    ");
        __builder.OpenElement(87, "span");
        __builder.AddAttribute(88, "class", "app-gauge-number");
        __builder.AddContent(89, FormatValue(Target));
        __builder.CloseElement();
        __builder.CloseElement();

        // The remaining-gap row appears only below the target. For example, Value 70 and Target 80
        // show a gap of 10, while any Value at or above a positive Target hides the row.
        if (!IsComplete && Gap > 0)
        {
            __builder.OpenElement(90, "div");
            __builder.AddAttribute(91, "class", "app-gauge-row app-gauge-gap");
            __builder.AddMarkupContent(92, "<span class=\"app-gauge-label\">Faltante</span>\r\n                        ");
            __builder.OpenElement(93, "span");
            __builder.AddAttribute(94, "class", "app-gauge-number");
            __builder.AddAttribute(95, "style", "color: #ef4444;");
            __builder.AddContent(96, FormatValue(Gap));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement(); // detail
        __builder.CloseElement(); // container
    };
}
