namespace ZenvaRa.UI.Shared.Themes;

/// <summary>
/// Display metadata for one selectable palette. Key has to match one of the keys that
/// ZenvaRaThemeService accepts.
/// </summary>
public class ColorPaletteOption
{
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// These hex values are repeated by hand in BuildMudTheme, so changing them here does not
    /// change the applied theme.
    /// </summary>
    public string PrimaryColorHex { get; set; } = string.Empty;
    public string SecondaryColorHex { get; set; } = string.Empty;
    public string AppbarColorHex { get; set; } = string.Empty;
    public string SurfaceColorHex { get; set; } = string.Empty;
    public string BackgroundColorHex { get; set; } = string.Empty;
}
