/*
 * Keeps the app's selected color palette and the MudBlazor theme built from it. The saved key is
 * read first from a JSON file under local app data, then from MAUI Preferences, and is mapped onto
 * one of six known keys before the theme is built. SetPaletteAsync changes the key, writes it to
 * both stores, rebuilds the theme and then awaits any OnThemeChanged handlers.
 * SyncToLocalStorageAsync sends the current palette's colors to the web view through JS interop,
 * and falls back to separate localStorage writes if that call fails. _currentPaletteKey and
 * _currentMudTheme are the shared state, and CurrentPalette finds the matching list entry by key.
 */
using MudBlazor;
using ZenvaRa.UI.Shared.Themes;
using MudBlazor.Utilities;
using Microsoft.JSInterop;
using Microsoft.Maui.Storage;
using System.IO;
using System.Text.Json;

namespace OBBETIX.Desktop.Services.Theme;

public class ThemeService : IThemeService
{
    /// <summary>
    /// Folder under the user's local application data; it is not created at startup, only by
    /// GuardarTemaPersistente when it is missing.
    /// </summary>
    private static readonly string DirectiorioAppData = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObbetixPOS_Data");
    /// <summary>
    /// JSON file holding the key under "paletteKey" plus a UTC timestamp; only "paletteKey" is ever
    /// read back.
    /// </summary>
    private static readonly string ArchivoTemaConfig = Path.Combine(DirectiorioAppData, "obbetix_theme.json");
    /// <summary>
    /// Preferences key for the second store: it is read only when the file gives no usable key, and
    /// it is written on every save.
    /// </summary>
    private const string STORAGE_KEY = "Obbetix_AppColorPaletteKey";

    /// <summary>
    /// Raised only by SetPaletteAsync, after the key and theme have been replaced, so handlers
    /// already see the new CurrentMudTheme and CurrentPalette.
    /// </summary>
    public event Func<Task>? OnThemeChanged;

    public string CurrentPaletteKey => _currentPaletteKey;
    public MudTheme CurrentMudTheme => _currentMudTheme;

    /// <summary>
    /// Entry keys must match the cases in ValidatePaletteKey and BuildMudTheme. These hex values
    /// are what SyncToLocalStorageAsync sends to the web view, while BuildMudTheme holds its own
    /// copies, so a color change must be made in both places. The first entry doubles as the
    /// fallback for CurrentPalette.
    /// </summary>
    public IReadOnlyList<ColorPaletteOption> AvailablePalettes { get; } = new List<ColorPaletteOption>
    {
        // 1. Obbetix Slate & Teal (Diseño Original Profesional)
        new ColorPaletteOption
        {
            // The Key string is the value persisted to disk and Preferences and compared in every
            // switch.
            Key = "slate-teal",
            Name = "Obbetix Slate & Teal",
            Description = "Diseño corporativo sobrio con azul slate oscuro y acentos en azul teal.",
            PrimaryColorHex = "#0D9488",
            SecondaryColorHex = "#475569",
            AppbarColorHex = "#0F172A",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#F8FAFC"
        },
        // 2. Midnight Navy & Sapphire
        new ColorPaletteOption
        {
            Key = "midnight-navy",
            Name = "Midnight Navy & Sapphire",
            Description = "Estilo ejecutivo con tonos azul medianoche profundo y acentos zafiro.",
            PrimaryColorHex = "#2563EB",
            SecondaryColorHex = "#3B82F6",
            AppbarColorHex = "#0B132B",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#F1F5F9"
        },
        // 3. Emerald & Zinc Pro
        new ColorPaletteOption
        {
            Key = "emerald-zinc",
            Name = "Emerald & Zinc Pro",
            Description = "Apariencia fresca y profesional con fondo zinc neutro y detalles verde esmeralda.",
            PrimaryColorHex = "#059669",
            SecondaryColorHex = "#52525B",
            AppbarColorHex = "#18181B",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#F4F4F5"
        },
        // 4. Rose Gold & Velvet (Femenina)
        new ColorPaletteOption
        {
            Key = "rose-gold",
            Name = "Rose Gold & Velvet (Femenina)",
            Description = "Estilo femenino sofisticado con acentos rosa magenta, oro rosa brillante y fondo rosado suave.",
            PrimaryColorHex = "#E11D48",
            SecondaryColorHex = "#DB2777",
            AppbarColorHex = "#4C0519",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#FFF1F2"
        },
        // 5. Violet & Orchid Glam (Femenina)
        new ColorPaletteOption
        {
            Key = "violet-orchid",
            Name = "Violet & Orchid Glam (Femenina)",
            Description = "Diseño femenino glamuroso con matices violeta imperial, lila pastel y detalles orquídea.",
            PrimaryColorHex = "#9333EA",
            SecondaryColorHex = "#C084FC",
            AppbarColorHex = "#3B0764",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#FAF5FF"
        },
        // 6. Amber & Bronze Elegant
        new ColorPaletteOption
        {
            Key = "amber-bronze",
            Name = "Warm Amber & Bronze",
            Description = "Paleta distinguida con tonos ámbar dorados, espresso y detalles cálidos.",
            PrimaryColorHex = "#D97706",
            SecondaryColorHex = "#78350F",
            AppbarColorHex = "#1C1917",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#FFFBEB"
        }
    };

    /// <summary>
    /// Overwritten by the constructor; the literal only matters before construction finishes.
    /// </summary>
    private string _currentPaletteKey = "slate-teal";
    private MudTheme _currentMudTheme = new MudTheme();

    /// <summary>
    /// Loads synchronously, including file IO, so CurrentMudTheme is usable before InitializeAsync
    /// is ever called.
    /// </summary>
    public ThemeService()
    {
        var savedKey = LeerTemaGuardado();
        _currentPaletteKey = ValidatePaletteKey(savedKey);
        _currentMudTheme = BuildMudTheme(_currentPaletteKey);
    }

    /// <summary>
    /// Repeats the constructor's load, so a key saved since construction is picked up; the work is
    /// synchronous and the returned task is already complete.
    /// </summary>
    public Task InitializeAsync()
    {
        var savedKey = LeerTemaGuardado();
        _currentPaletteKey = ValidatePaletteKey(savedKey);
        _currentMudTheme = BuildMudTheme(_currentPaletteKey);
        return Task.CompletedTask;
    }

    public async Task SetPaletteAsync(string paletteKey)
    {
        // Unknown input is normalized first: "ocean" becomes "slate-teal", so if slate-teal is
        // already current, the call saves nothing and raises no event.
        var validKey = ValidatePaletteKey(paletteKey);
        if (_currentPaletteKey == validKey)
        {
            return;
        }

        // Order is key, save, theme, event; save errors are swallowed, so the in-memory change
        // stands even when nothing reached disk.
        _currentPaletteKey = validKey;
        
        // Guardar de forma persistente
        GuardarTemaPersistente(validKey);

        _currentMudTheme = BuildMudTheme(validKey);

        // The event is null when nobody has subscribed.
        if (OnThemeChanged != null)
        {
            await OnThemeChanged();
        }
    }

    /// <summary>
    /// Needs a JS function named "applyObbetixTheme" in the web view; any exception from this call,
    /// such as a missing function, leads to the fallback path.
    /// </summary>
    public async Task SyncToLocalStorageAsync(IJSRuntime jsRuntime)
    {
        try
        {
            var palette = CurrentPalette;
            await jsRuntime.InvokeVoidAsync("applyObbetixTheme", 
                palette.Key, 
                palette.PrimaryColorHex, 
                palette.SecondaryColorHex, 
                palette.BackgroundColorHex,
                palette.AppbarColorHex,
                palette.SurfaceColorHex);
        }
        catch
        {
            // Six separate writes: if one throws, the remaining ones are skipped and the error is
            // swallowed, so localStorage can end up partly updated.
            try
            {
                var palette = CurrentPalette;
                await jsRuntime.InvokeVoidAsync("localStorage.setItem", "obbetix_theme_palette", palette.Key);
                await jsRuntime.InvokeVoidAsync("localStorage.setItem", "obbetix_theme_primary", palette.PrimaryColorHex);
                await jsRuntime.InvokeVoidAsync("localStorage.setItem", "obbetix_theme_secondary", palette.SecondaryColorHex);
                await jsRuntime.InvokeVoidAsync("localStorage.setItem", "obbetix_theme_bg", palette.BackgroundColorHex);
                await jsRuntime.InvokeVoidAsync("localStorage.setItem", "obbetix_theme_appbar", palette.AppbarColorHex);
                await jsRuntime.InvokeVoidAsync("localStorage.setItem", "obbetix_theme_surface", palette.SurfaceColorHex);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Linear search by key; if no entry matches, the first entry (slate-teal) is returned, so this
    /// never yields null.
    /// </summary>
    public ColorPaletteOption CurrentPalette => AvailablePalettes.FirstOrDefault(p => p.Key == _currentPaletteKey) ?? AvailablePalettes[0];

    /// <summary>
    /// Precedence is file, then Preferences, then "slate-teal". A missing file, blank text,
    /// malformed JSON, an absent or blank "paletteKey", or a non-string value (GetString throws,
    /// caught below) all fall through to Preferences. The result is not validated here; both
    /// callers pass it through ValidatePaletteKey.
    /// </summary>
    private static string LeerTemaGuardado()
    {
        try
        {
            if (File.Exists(ArchivoTemaConfig))
            {
                var json = File.ReadAllText(ArchivoTemaConfig);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    // JsonDocument rents pooled buffers, so it is disposed when this block ends.
                    using var doc = JsonDocument.Parse(json);
                    if (doc.RootElement.TryGetProperty("paletteKey", out var prop))
                    {
                        var key = prop.GetString();
                        if (!string.IsNullOrWhiteSpace(key))
                        {
                            return key;
                        }
                    }
                }
            }
        }
        catch
        {
        }

        // Fallback a legacy Preferences
        try
        {
            // Returns "slate-teal" when the Preferences entry is absent; the catch below covers
            // platforms where Preferences throws.
            return Preferences.Default.Get(STORAGE_KEY, "slate-teal");
        }
        catch
        {
            return "slate-teal";
        }
    }

    /// <summary>
    /// Writes both stores independently, so a failure in the file write still lets the Preferences
    /// write run, and the reverse.
    /// </summary>
    private static void GuardarTemaPersistente(string key)
    {
        try
        {
            if (!Directory.Exists(DirectiorioAppData))
            {
                Directory.CreateDirectory(DirectiorioAppData);
            }

            // The anonymous type serializes its property as "paletteKey", the exact name
            // LeerTemaGuardado looks for; "O" gives an ISO 8601 round-trip timestamp.
            var jsonObj = new { paletteKey = key, updatedAtUtc = DateTime.UtcNow.ToString("O") };
            var json = JsonSerializer.Serialize(jsonObj);
            // Replaces the whole file each time, so no older content survives.
            File.WriteAllText(ArchivoTemaConfig, json);
        }
        catch
        {
        }

        // Escribir también en Preferences por compatibilidad retro
        try
        {
            Preferences.Default.Set(STORAGE_KEY, key);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Exact, case-sensitive match against the five non-default keys; anything else, including null
    /// or "Rose-Gold", becomes "slate-teal".
    /// </summary>
    private static string ValidatePaletteKey(string key)
    {
        return key switch
        {
            "midnight-navy" => "midnight-navy",
            "emerald-zinc" => "emerald-zinc",
            "rose-gold" => "rose-gold",
            "violet-orchid" => "violet-orchid",
            "amber-bronze" => "amber-bronze",
            _ => "slate-teal"
        };
    }

    /// <summary>
    /// Creates a new MudTheme on each call. Font list and 6px corner radius are shared by all
    /// palettes, and only PaletteLight is set, so the dark palette keeps the MudBlazor defaults.
    /// </summary>
    private static MudTheme BuildMudTheme(string paletteKey)
    {
        var theme = new MudTheme
        {
            Typography = new Typography
            {
                Default = new DefaultTypography
                {
                    FontFamily = new[] { "Inter", "Roboto", "Segoe UI", "Helvetica", "Arial", "sans-serif" }
                }
            },
            LayoutProperties = new LayoutProperties
            {
                DefaultBorderRadius = "6px"
            }
        };

        // Primary, Secondary, Appbar, Background and Surface repeat the values in
        // AvailablePalettes; the drawer, text and line colors exist only here.
        switch (paletteKey)
        {
            case "midnight-navy":
                // Table stripe and hover colors reuse Primary's RGB at low alpha: #2563EB is 0x25,
                // 0x63, 0xEB, which is 37, 99, 235.
                theme.PaletteLight = new PaletteLight
                {
                    Primary = "#2563EB",
                    Secondary = "#3B82F6",
                    AppbarBackground = "#0B132B",
                    AppbarText = "#FFFFFF",
                    Background = "#F1F5F9",
                    Surface = "#FFFFFF",
                    DrawerBackground = "#1C2541",
                    DrawerText = "#FFFFFF",
                    TextPrimary = "#1E293B",
                    TextSecondary = "#64748B",
                    ActionDefault = "#1E293B",
                    LinesDefault = "rgba(0, 0, 0, 0.08)",
                    LinesInputs = "rgba(0, 0, 0, 0.12)",
                    TableLines = "rgba(0, 0, 0, 0.06)",
                    TableStriped = "rgba(37, 99, 235, 0.02)",
                    TableHover = "rgba(37, 99, 235, 0.04)",
                    Info = "#0284C7",
                    Success = "#10B981",
                    Warning = "#F59E0B",
                    Error = "#EF4444"
                };
                break;
            case "emerald-zinc":
                // Table tints use Primary #059669 as 5, 150, 105 at 2% and 4% alpha; general lines
                // stay neutral black.
                theme.PaletteLight = new PaletteLight
                {
                    Primary = "#059669",
                    Secondary = "#52525B",
                    AppbarBackground = "#18181B",
                    AppbarText = "#FFFFFF",
                    Background = "#F4F4F5",
                    Surface = "#FFFFFF",
                    DrawerBackground = "#27272A",
                    DrawerText = "#FFFFFF",
                    TextPrimary = "#18181B",
                    TextSecondary = "#71717A",
                    ActionDefault = "#18181B",
                    LinesDefault = "rgba(0, 0, 0, 0.08)",
                    LinesInputs = "rgba(0, 0, 0, 0.12)",
                    TableLines = "rgba(0, 0, 0, 0.06)",
                    TableStriped = "rgba(5, 150, 105, 0.02)",
                    TableHover = "rgba(5, 150, 105, 0.04)",
                    Info = "#0EA5E9",
                    Success = "#10B981",
                    Warning = "#F59E0B",
                    Error = "#F43F5E"
                };
                break;
            case "rose-gold":
                // Unlike the neutral palettes, lines, inputs and table borders are also tinted
                // with Primary (225, 29, 72), and ActionDefault matches Primary.
                theme.PaletteLight = new PaletteLight
                {
                    Primary = "#E11D48",
                    Secondary = "#DB2777",
                    AppbarBackground = "#4C0519",
                    AppbarText = "#FFFFFF",
                    Background = "#FFF1F2",
                    Surface = "#FFFFFF",
                    DrawerBackground = "#881337",
                    DrawerText = "#FFFFFF",
                    TextPrimary = "#4C0519",
                    TextSecondary = "#9F1239",
                    ActionDefault = "#E11D48",
                    LinesDefault = "rgba(225, 29, 72, 0.12)",
                    LinesInputs = "rgba(225, 29, 72, 0.18)",
                    TableLines = "rgba(225, 29, 72, 0.06)",
                    TableStriped = "rgba(225, 29, 72, 0.03)",
                    TableHover = "rgba(225, 29, 72, 0.06)",
                    Info = "#0284C7",
                    Success = "#10B981",
                    Warning = "#F59E0B",
                    Error = "#E11D48"
                };
                break;
            case "violet-orchid":
                // Same tinting pattern as rose-gold, based on Primary #9333EA, which is 147, 51,
                // 234.
                theme.PaletteLight = new PaletteLight
                {
                    Primary = "#9333EA",
                    Secondary = "#C084FC",
                    AppbarBackground = "#3B0764",
                    AppbarText = "#FFFFFF",
                    Background = "#FAF5FF",
                    Surface = "#FFFFFF",
                    DrawerBackground = "#581C87",
                    DrawerText = "#FFFFFF",
                    TextPrimary = "#3B0764",
                    TextSecondary = "#7E22CE",
                    ActionDefault = "#9333EA",
                    LinesDefault = "rgba(147, 51, 234, 0.12)",
                    LinesInputs = "rgba(147, 51, 234, 0.18)",
                    TableLines = "rgba(147, 51, 234, 0.06)",
                    TableStriped = "rgba(147, 51, 234, 0.03)",
                    TableHover = "rgba(147, 51, 234, 0.06)",
                    Info = "#0284C7",
                    Success = "#10B981",
                    Warning = "#F59E0B",
                    Error = "#EF4444"
                };
                break;
            case "amber-bronze":
                // Same tinting pattern, based on Primary #D97706, which is 217, 119, 6;
                // TextSecondary reuses the Secondary color.
                theme.PaletteLight = new PaletteLight
                {
                    Primary = "#D97706",
                    Secondary = "#78350F",
                    AppbarBackground = "#1C1917",
                    AppbarText = "#FFFFFF",
                    Background = "#FFFBEB",
                    Surface = "#FFFFFF",
                    DrawerBackground = "#292524",
                    DrawerText = "#FFFFFF",
                    TextPrimary = "#1C1917",
                    TextSecondary = "#78350F",
                    ActionDefault = "#D97706",
                    LinesDefault = "rgba(217, 119, 6, 0.12)",
                    LinesInputs = "rgba(217, 119, 6, 0.18)",
                    TableLines = "rgba(217, 119, 6, 0.06)",
                    TableStriped = "rgba(217, 119, 6, 0.03)",
                    TableHover = "rgba(217, 119, 6, 0.06)",
                    Info = "#0284C7",
                    Success = "#10B981",
                    Warning = "#F59E0B",
                    Error = "#EF4444"
                };
                break;
            // Covers "slate-teal" and any other key, so BuildMudTheme always sets a palette even
            // for input that was not validated.
            default: // slate-teal
                theme.PaletteLight = new PaletteLight
                {
                    Primary = "#0D9488",
                    Secondary = "#475569",
                    AppbarBackground = "#0F172A",
                    AppbarText = "#FFFFFF",
                    Background = "#F8FAFC",
                    Surface = "#FFFFFF",
                    DrawerBackground = "#1E293B",
                    DrawerText = "#FFFFFF",
                    TextPrimary = "#0F172A",
                    TextSecondary = "#64748B",
                    ActionDefault = "#0F172A",
                    LinesDefault = "rgba(0, 0, 0, 0.08)",
                    LinesInputs = "rgba(0, 0, 0, 0.12)",
                    TableLines = "rgba(0, 0, 0, 0.06)",
                    TableStriped = "rgba(13, 148, 136, 0.02)",
                    TableHover = "rgba(13, 148, 136, 0.04)",
                    Info = "#0284C7",
                    Success = "#10B981",
                    Warning = "#F59E0B",
                    Error = "#EF4444"
                };
                break;
        }

        // Callers store this instance in _currentMudTheme; it is not cached between calls.
        return theme;
    }
}
