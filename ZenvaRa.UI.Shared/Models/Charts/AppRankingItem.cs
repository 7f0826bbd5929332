namespace ZenvaRa.UI.Shared.Models.Charts;

/// <summary>
/// Modelo DTO limpio que alimenta los componentes de Leaderboards y Top 10.
/// </summary>
public class AppRankingItem
{
    /// <summary>
    /// Stored as given; nothing here checks that Rank agrees with Value ordering or is unique.
    /// </summary>
    public int Rank { get; set; }
    public string Label { get; set; } = string.Empty;
    public double Value { get; set; }
    /// <summary>
    /// Optional; null means no secondary figure rather than zero.
    /// </summary>
    public double? SecondaryValue { get; set; }
    public string? Color { get; set; }
    public string? Icon { get; set; }

    public AppRankingItem() { }

    public AppRankingItem(int rank, string label, double value)
    {
        Rank = rank;
        Label = label;
        Value = value;
    }
}
