namespace ZenvaRa.UI.Shared.Themes;

/// <summary>
/// Representa una opción de paleta de colores para el selector de temas profesional.
/// </summary>
public class ColorPaletteOption
{
    /// <summary>Identificador único (ej: "slate-teal").</summary>
    public string Key { get; set; } = string.Empty;
    /// <summary>Nombre comercial de la paleta.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>Descripción breve de la sensación comercial de la paleta.</summary>
    public string Description { get; set; } = string.Empty;
    /// <summary>Color primario corporativo en formato HEX.</summary>
    public string PrimaryColorHex { get; set; } = string.Empty;
    /// <summary>Color secundario de acento en formato HEX.</summary>
    public string SecondaryColorHex { get; set; } = string.Empty;
    /// <summary>Color de fondo del Appbar en formato HEX.</summary>
    public string AppbarColorHex { get; set; } = string.Empty;
    /// <summary>Color de tarjetas y superficies elevadas en formato HEX.</summary>
    public string SurfaceColorHex { get; set; } = string.Empty;
    /// <summary>Color de fondo general del shell principal en formato HEX.</summary>
    public string BackgroundColorHex { get; set; } = string.Empty;
}
