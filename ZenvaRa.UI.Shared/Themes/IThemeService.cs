using MudBlazor;

namespace ZenvaRa.UI.Shared.Themes;

/// <summary>
/// Contrato del servicio de paletas de color compartido por los módulos ZenvaRa.
/// </summary>
public interface IThemeService
{
    /// <summary>
    /// Se dispara cuando cambia la paleta activa.
    /// </summary>
    event Func<Task>? OnThemeChanged;

    string CurrentPaletteKey { get; }

    MudTheme CurrentMudTheme { get; }

    IReadOnlyList<ColorPaletteOption> AvailablePalettes { get; }

    Task InitializeAsync();

    Task SetPaletteAsync(string paletteKey);
}
