/*
 * Builds a ranked list of the highest-valued AppRankingItem entries as horizontal bars with
 * numbered position badges. RenderContent takes the sorted, truncated list from GetDisplayItems
 * and scales each bar against the largest value shown. It picks colors per rank through
 * GetBarColor and GetBadgeColor, and an empty list renders a placeholder with EmptyText instead of
 * the list.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.UI.Shared.Models.Charts;

namespace ZenvaRa.UI.Shared.Components.Charts;

/// <summary>
/// Componente de ranking tipo top N.
/// Combina lista de barras horizontales + badges de posición.
/// </summary>
public partial class AppTopRankingChart
{
    #region Métodos privados

    /// <summary>
    /// Sorts by Value descending and keeps the first TopN. The sort is stable, so tied values keep
    /// their order from Items, and a TopN of zero or less gives an empty list and the placeholder.
    /// </summary>
    private List<AppRankingItem> GetDisplayItems() =>
        Items.OrderByDescending(i => i.Value).Take(TopN).ToList();

    /// <summary>
    /// Rank is 1-based and a non-blank item.Color overrides the palette. Otherwise rank 2 uses
    /// BarColors[1], and with three palette entries ranks 4 and up all reuse BarColors[2];
    /// GetBadgeColor applies the same rank rule to BadgeColors.
    /// </summary>
    private string GetBarColor(int rank, AppRankingItem item)
    {
        if (!string.IsNullOrWhiteSpace(item.Color))
            return item.Color;

        return rank <= BarColors.Length
            ? BarColors[rank - 1]
            : BarColors[^1];
    }

    private string GetBadgeColor(int rank) => rank <= BadgeColors.Length
        ? BadgeColors[rank - 1]
        : BadgeColors[^1];

    /// <summary>
    /// Neither format call passes a culture, so the current culture decides the separators;
    /// CurrencySymbol is prefixed as it is.
    /// </summary>
    private string FormatValue(double value) => $"{CurrencySymbol}{value.ToString(ValueFormat)}";

    /// <summary>
    /// Uses ValueFormat when SecondaryValueFormat is null, and adds the unit after one space only
    /// when SecondaryUnitLabel is non-null, so 12 with format "N0" and unit "visits" reads "12
    /// visits".
    /// </summary>
    private string FormatSecondaryValue(double value)
    {
        var fmt = SecondaryValueFormat ?? ValueFormat;
        var unit = SecondaryUnitLabel != null ? $" {SecondaryUnitLabel}" : string.Empty;
        return value.ToString(fmt) + unit;
    }

    /// <summary>
    /// Sequence numbers are fixed per source position, not per item, so every loop iteration reuses
    /// 15 to 48. Blazor's diff matches frames by these numbers, so edits must keep them constant.
    /// </summary>
    private RenderFragment RenderContent() => builder =>
    {
        var displayItems = GetDisplayItems();

        // Renders only the icon and the EmptyText caption, then returns before the list container
        // is opened.
        if (displayItems.Count == 0)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "app-chart-empty");
            builder.AddAttribute(2, "style", "min-height: 120px;");
            builder.OpenComponent<MudIcon>(3);
            builder.AddComponentParameter(4, "Icon", Icons.Material.Filled.BarChart);
            builder.AddComponentParameter(5, "Size", Size.Medium);
            builder.AddComponentParameter(6, "Class", "u-text-muted mb-1");
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n                ");
            builder.OpenComponent<MudText>(8);
            builder.AddComponentParameter(9, "Typo", Typo.caption);
            builder.AddComponentParameter(10, "Class", "u-text-muted text-center");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(b => b.AddContent(12, EmptyText)));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // After the descending sort this is the first item's Value, so the leader's bar fills the
        // whole track.
        var maxValue = displayItems.Max(i => i.Value);

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "app-ranking-list");

        for (var i = 0; i < displayItems.Count; i++)
        {
            var item = displayItems[i];
            var rank = i + 1;
            // With values 200 and 50 the widths are 100% and 25%. A maxValue of zero or less sets
            // every width to 0 rather than dividing by it.
            var percentage = maxValue > 0 ? (item.Value / maxValue) * 100 : 0;
            var barColor = GetBarColor(rank, item);
            var badge = GetBadgeColor(rank);

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "app-ranking-row");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "app-ranking-badge");
            // StarRatingBadgeBg keeps the first seven characters of a hex color and appends "33"
            // as an alpha byte, so "#1e88e5" becomes a translucent "#1e88e533" behind the solid
            // number and border. Non-hex colors come back unchanged.
            builder.AddAttribute(19, "style", $"background-color: {StarRatingBadgeBg(badge)}; color: {badge}; border: 1.5px solid {badge};");
            builder.AddContent(20, rank);
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n\r\n                    \r\n                    ");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "app-ranking-content");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "app-ranking-label-row");

            if (!string.IsNullOrWhiteSpace(item.Icon))
            {
                builder.OpenComponent<MudIcon>(26);
                builder.AddComponentParameter(27, "Icon", item.Icon);
                builder.AddComponentParameter(28, "Size", Size.Small);
                builder.AddComponentParameter(29, "Style", $"color: {barColor}; margin-right: 4px;");
                builder.CloseComponent();
            }

            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "app-ranking-label");
            builder.AddContent(32, item.Label);
            builder.CloseElement();

            builder.AddMarkupContent(33, "\r\n                            ");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "app-ranking-values");

            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "app-ranking-value");
            builder.AddAttribute(38, "style", $"color: {barColor};");
            builder.AddContent(39, FormatValue(item.Value));
            builder.CloseElement();

            if (item.SecondaryValue.HasValue)
            {
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "app-ranking-secondary");
                builder.AddContent(42, FormatSecondaryValue(item.SecondaryValue.Value));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(43, "\r\n                        ");

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "app-ranking-bar-track");

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "app-ranking-bar-fill");
            // Invariant culture keeps a dot as the decimal separator in the CSS width whatever the
            // user's culture, so 33.333 becomes "33.3%".
            builder.AddAttribute(48, "style", $"width: {percentage.ToString("F1", System.Globalization.CultureInfo.InvariantCulture)}%; background-color: {barColor};");
            builder.CloseElement();

            // Closes the track, then the content block, then the row, matching the order in which
            // they were opened.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    /// <summary>Helper para derivar un fondo translúcido del badgeColor.</summary>
    private static string StarRatingBadgeBg(string hex) =>
        hex.StartsWith('#') && hex.Length >= 7
            ? hex[..7] + "33"
            : hex;

    #endregion
}
