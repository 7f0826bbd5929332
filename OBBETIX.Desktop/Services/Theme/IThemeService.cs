using Microsoft.JSInterop;
using MudBlazor;
using ZenvaRa.UI.Shared.Themes;

namespace OBBETIX.Desktop.Services.Theme;

/// <summary>
/// Contrato del servicio de gestión de paletas de color del sistema OBBETIX.
/// </summary>
public interface IThemeService
{
    // ─── Eventos públicos ───

    /// <summary>
    /// Se dispara cuando cambia la paleta activa.
    /// </summary>
    event Func<Task>? OnThemeChanged;

    // ─── Estado de lectura ───

    /// <summary>Clave de la paleta activa (ej. "Elegante").</summary>
    string CurrentPaletteKey { get; }

    /// <summary>Objeto <see cref="MudTheme"/> activo — inyectar en &lt;MudThemeProvider&gt;.</summary>
    MudTheme CurrentMudTheme { get; }

    /// <summary>Paleta activa.</summary>
    ColorPaletteOption CurrentPalette { get; }

    /// <summary>Paletas disponibles para seleccionar.</summary>
    IReadOnlyList<ColorPaletteOption> AvailablePalettes { get; }

    // ─── Métodos públicos ───

    /// <summary>
    /// Inicializa el servicio al arrancar la app.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Cambia la paleta activa.
    /// </summary>
    Task SetPaletteAsync(string paletteKey);

    /// <summary>
    /// Sincroniza la paleta actual con localStorage.
    /// </summary>
    Task SyncToLocalStorageAsync(IJSRuntime jsRuntime);
}
