/*
 * Holds one ranking entry: its position, label, main value, and an optional secondary value, color
 * and icon.
 */
namespace ZenvaRa.UI.Shared.Models.Charts;

public class AppRankingItem
{
    public int Rank { get; set; }
    public string Label { get; set; } = string.Empty;
    public double Value { get; set; }
    public double? SecondaryValue { get; set; }
    public string? Color { get; set; }
    public string? Icon { get; set; }

    public AppRankingItem() { }

    /// <summary>
    /// Sets only the three required fields; the optional ones stay null.
    /// </summary>
    public AppRankingItem(int rank, string label, double value)
    {
        Rank = rank;
        Label = label;
        Value = value;
    }
}
