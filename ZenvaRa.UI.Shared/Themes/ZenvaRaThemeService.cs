/*
 * Keeps one selected palette key and a MudTheme built from it, and serves both to the UI along
 * with a fixed catalog of palette options. SetPaletteAsync maps the requested key to a known one
 * through ValidatePaletteKey. If the key differs from the current one, it stores it, rebuilds the
 * theme through BuildMudTheme and then awaits the OnThemeChanged subscribers. The key and the
 * theme are always replaced together, so CurrentPaletteKey and CurrentMudTheme stay consistent.
 * The primary, secondary, appbar, surface and background hex values in AvailablePalettes repeat
 * those hard-coded in BuildMudTheme, so both must be edited together.
 */
using MudBlazor;
using MudBlazor.Utilities;

namespace ZenvaRa.UI.Shared.Themes;

/// <summary>
/// Implementación robusta de IThemeService con catálogo curado de paletas, mapeo a MudTheme nativo y simulación local.
/// </summary>
public class ZenvaRaThemeService : IThemeService
{
    /// <summary>
    /// Serves as the starting key, as the fallback in ValidatePaletteKey and as the labelled
    /// default case in BuildMudTheme, so it must equal the Key of the first catalog entry.
    /// </summary>
    private const string DefaultPaletteKey = "slate-teal";

    /// <summary>
    /// Only ever holds a value returned by ValidatePaletteKey or the default itself, so
    /// BuildMudTheme never sees an arbitrary caller string through this field.
    /// </summary>
    private string _currentPaletteKey = DefaultPaletteKey;
    /// <summary>
    /// Assigned in the constructor, so it is non-null from construction onward and is replaced only
    /// together with _currentPaletteKey.
    /// </summary>
    private MudTheme _currentMudTheme;

    /// <summary>
    /// Raised only after both the key and the theme have been updated, so handlers that read
    /// CurrentMudTheme see the new palette.
    /// </summary>
    public event Func<Task>? OnThemeChanged;

    public string CurrentPaletteKey => _currentPaletteKey;
    public MudTheme CurrentMudTheme => _currentMudTheme;

    /// <summary>
    /// Catálogo curado de paletas de colores categorizadas por sensación comercial.
    /// </summary>
    public IReadOnlyList<ColorPaletteOption> AvailablePalettes { get; } = new List<ColorPaletteOption>
    {
        // === COLORES ESTÁNDAR CORPORATIVOS ===
        new()
        {
            // Catalog keys must match the strings in ValidatePaletteKey and the cases in
            // BuildMudTheme. An entry added here but not there would be silently turned into
            // "slate-teal" when selected.
            Key = "slate-teal",
            Name = "Pizarra & Jade",
            Description = "Equilibrio profesional y sobrio con acentos teal corporativos.",
            PrimaryColorHex = "#0D9488", SecondaryColorHex = "#475569",
            AppbarColorHex = "#0F172A", SurfaceColorHex = "#FFFFFF", BackgroundColorHex = "#F8FAFC"
        },
        new()
        {
            Key = "midnight-navy",
            Name = "Azul Medianoche",
            Description = "Profundo y ejecutivo con azul cobalto de alto contraste.",
            PrimaryColorHex = "#2563EB", SecondaryColorHex = "#3B82F6",
            AppbarColorHex = "#0B132B", SurfaceColorHex = "#FFFFFF", BackgroundColorHex = "#F1F5F9"
        },
        new()
        {
            Key = "emerald-zinc",
            Name = "Esmeralda & Zinc",
            Description = "Inspirado en finanzas con verdes vivos y grises neutros.",
            PrimaryColorHex = "#059669", SecondaryColorHex = "#52525B",
            AppbarColorHex = "#18181B", SurfaceColorHex = "#FFFFFF", BackgroundColorHex = "#F4F4F5"
        },

        // === TEMAS SALMÓN & MATEADOS (COMPLEMENTARIOS) ===
        new()
        {
            Key = "rose-gold",
            Name = "Rosa Oro",
            Description = "Cálido, distinguido y elegante.",
            PrimaryColorHex = "#E11D48", SecondaryColorHex = "#DB2777",
            AppbarColorHex = "#4C0519", SurfaceColorHex = "#FFFFFF", BackgroundColorHex = "#FFF1F2"
        },
        new()
        {
            Key = "violet-orchid",
            Name = "Violeta Orquídea",
            Description = "Creativo y moderno con púrpuras dinámicos.",
            PrimaryColorHex = "#9333EA", SecondaryColorHex = "#C084FC",
            AppbarColorHex = "#3B0764", SurfaceColorHex = "#FFFFFF", BackgroundColorHex = "#FAF5FF"
        },
        new()
        {
            Key = "amber-bronze",
            Name = "Ámbar Bronce",
            Description = "Cálido, con tonos amaderados y dorados de alto impacto.",
            PrimaryColorHex = "#D97706", SecondaryColorHex = "#78350F",
            AppbarColorHex = "#1C1917", SurfaceColorHex = "#FFFFFF", BackgroundColorHex = "#FFFBEB"
        }
    };

    /// <summary>
    /// Builds the theme eagerly, so CurrentMudTheme can be read even if InitializeAsync is never
    /// called.
    /// </summary>
    public ZenvaRaThemeService()
    {
        _currentMudTheme = BuildMudTheme(_currentPaletteKey);
    }

    /// <summary>
    /// Does no I/O and finishes synchronously. It only rebuilds the theme for the current key, so
    /// repeated calls yield equal but new MudTheme instances and do not raise OnThemeChanged.
    /// </summary>
    public Task InitializeAsync()
    {
        _currentMudTheme = BuildMudTheme(_currentPaletteKey);
        return Task.CompletedTask;
    }

    public async Task SetPaletteAsync(string paletteKey)
    {
        // Matching is exact and case-sensitive. "Amber-Bronze", an empty string or null all fall
        // through to "slate-teal".
        var safeKey = ValidatePaletteKey(paletteKey);
        // Compares the normalized key, so an unknown key while already on "slate-teal" does
        // nothing. The same unknown key while on "rose-gold" switches back to the default and
        // fires the event.
        if (_currentPaletteKey == safeKey)
        {
            return;
        }

        _currentPaletteKey = safeKey;
        _currentMudTheme = BuildMudTheme(safeKey);

        // The event is null when no component has subscribed, so invoking it without this check
        // would throw.
        if (OnThemeChanged != null)
        {
            await OnThemeChanged.Invoke();
        }
    }

    /// <summary>
    /// Valida la integridad del identificador de paleta solicitado.
    /// </summary>
    private static string ValidatePaletteKey(string key) => key switch
    {
        "midnight-navy" => "midnight-navy",
        "emerald-zinc" => "emerald-zinc",
        "rose-gold" => "rose-gold",
        "violet-orchid" => "violet-orchid",
        "amber-bronze" => "amber-bronze",
        _ => DefaultPaletteKey
    };

    /// <summary>
    /// Construye dinámicamente un objeto MudTheme nativo mapeado a la configuración de la paleta.
    /// </summary>
    private static MudTheme BuildMudTheme(string paletteKey)
    {
        // Typography and border radius are shared by every palette. Only PaletteLight differs per
        // key below, and PaletteDark is not assigned here.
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

        // Callers pass either the default or a key already passed through ValidatePaletteKey. Any
        // other string still reaches the default branch.
        switch (paletteKey)
        {
            case "midnight-navy":
                // The striped and hover table tints reuse the primary color's RGB at low alpha:
                // #2563EB is rgb(37, 99, 235), shown here at 0.02 and 0.04. The neutral palettes
                // keep black line colors, while the warm and violet ones tint lines with their
                // primary color.
                theme.PaletteLight = new PaletteLight
                {
                    Primary = new MudColor("#2563EB"),
                    Secondary = new MudColor("#3B82F6"),
                    AppbarBackground = new MudColor("#0B132B"),
                    AppbarText = new MudColor("#FFFFFF"),
                    Background = new MudColor("#F1F5F9"),
                    Surface = new MudColor("#FFFFFF"),
                    DrawerBackground = new MudColor("#1C2541"),
                    DrawerText = new MudColor("#FFFFFF"),
                    TextPrimary = new MudColor("#1E293B"),
                    TextSecondary = new MudColor("#64748B"),
                    ActionDefault = new MudColor("#1E293B"),
                    LinesDefault = new MudColor("rgba(0, 0, 0, 0.08)"),
                    LinesInputs = new MudColor("rgba(0, 0, 0, 0.12)"),
                    TableLines = new MudColor("rgba(0, 0, 0, 0.06)"),
                    TableStriped = new MudColor("rgba(37, 99, 235, 0.02)"),
                    TableHover = new MudColor("rgba(37, 99, 235, 0.04)"),
                    Info = new MudColor("#0284C7"),
                    Success = new MudColor("#10B981"),
                    Warning = new MudColor("#F59E0B"),
                    Error = new MudColor("#EF4444")
                };
                // Each branch ends with break because C# forbids falling through from one
                // non-empty case into the next.
                break;

            case "emerald-zinc":
                theme.PaletteLight = new PaletteLight
                {
                    Primary = new MudColor("#059669"),
                    Secondary = new MudColor("#52525B"),
                    AppbarBackground = new MudColor("#18181B"),
                    AppbarText = new MudColor("#FFFFFF"),
                    Background = new MudColor("#F4F4F5"),
                    Surface = new MudColor("#FFFFFF"),
                    DrawerBackground = new MudColor("#27272A"),
                    DrawerText = new MudColor("#FFFFFF"),
                    TextPrimary = new MudColor("#18181B"),
                    TextSecondary = new MudColor("#71717A"),
                    ActionDefault = new MudColor("#18181B"),
                    LinesDefault = new MudColor("rgba(0, 0, 0, 0.08)"),
                    LinesInputs = new MudColor("rgba(0, 0, 0, 0.12)"),
                    TableLines = new MudColor("rgba(0, 0, 0, 0.06)"),
                    TableStriped = new MudColor("rgba(5, 150, 105, 0.02)"),
                    TableHover = new MudColor("rgba(5, 150, 105, 0.04)"),
                    Info = new MudColor("#0EA5E9"),
                    Success = new MudColor("#10B981"),
                    Warning = new MudColor("#F59E0B"),
                    Error = new MudColor("#F43F5E")
                };
                break;

            // Lines and table tints derive from the primary color: #E11D48 is rgb(225, 29, 72).
            // Error also reuses that same primary color.
            case "rose-gold":
                theme.PaletteLight = new PaletteLight
                {
                    Primary = new MudColor("#E11D48"),
                    Secondary = new MudColor("#DB2777"),
                    AppbarBackground = new MudColor("#4C0519"),
                    AppbarText = new MudColor("#FFFFFF"),
                    Background = new MudColor("#FFF1F2"),
                    Surface = new MudColor("#FFFFFF"),
                    DrawerBackground = new MudColor("#881337"),
                    DrawerText = new MudColor("#FFFFFF"),
                    TextPrimary = new MudColor("#4C0519"),
                    TextSecondary = new MudColor("#9F1239"),
                    ActionDefault = new MudColor("#E11D48"),
                    LinesDefault = new MudColor("rgba(225, 29, 72, 0.12)"),
                    LinesInputs = new MudColor("rgba(225, 29, 72, 0.18)"),
                    TableLines = new MudColor("rgba(225, 29, 72, 0.06)"),
                    TableStriped = new MudColor("rgba(225, 29, 72, 0.03)"),
                    TableHover = new MudColor("rgba(225, 29, 72, 0.06)"),
                    Info = new MudColor("#0284C7"),
                    Success = new MudColor("#10B981"),
                    Warning = new MudColor("#F59E0B"),
                    Error = new MudColor("#E11D48")
                };
                break;

            case "violet-orchid":
                theme.PaletteLight = new PaletteLight
                {
                    Primary = new MudColor("#9333EA"),
                    Secondary = new MudColor("#C084FC"),
                    AppbarBackground = new MudColor("#3B0764"),
                    AppbarText = new MudColor("#FFFFFF"),
                    Background = new MudColor("#FAF5FF"),
                    Surface = new MudColor("#FFFFFF"),
                    DrawerBackground = new MudColor("#581C87"),
                    DrawerText = new MudColor("#FFFFFF"),
                    TextPrimary = new MudColor("#3B0764"),
                    TextSecondary = new MudColor("#7E22CE"),
                    ActionDefault = new MudColor("#9333EA"),
                    LinesDefault = new MudColor("rgba(147, 51, 234, 0.12)"),
                    LinesInputs = new MudColor("rgba(147, 51, 234, 0.18)"),
                    TableLines = new MudColor("rgba(147, 51, 234, 0.06)"),
                    TableStriped = new MudColor("rgba(147, 51, 234, 0.03)"),
                    TableHover = new MudColor("rgba(147, 51, 234, 0.06)"),
                    Info = new MudColor("#0284C7"),
                    Success = new MudColor("#10B981"),
                    Warning = new MudColor("#F59E0B"),
                    Error = new MudColor("#EF4444")
                };
                break;

            // Secondary and TextSecondary share #78350F in this palette, so secondary-colored text
            // and controls look the same shade.
            case "amber-bronze":
                theme.PaletteLight = new PaletteLight
                {
                    Primary = new MudColor("#D97706"),
                    Secondary = new MudColor("#78350F"),
                    AppbarBackground = new MudColor("#1C1917"),
                    AppbarText = new MudColor("#FFFFFF"),
                    Background = new MudColor("#FFFBEB"),
                    Surface = new MudColor("#FFFFFF"),
                    DrawerBackground = new MudColor("#292524"),
                    DrawerText = new MudColor("#FFFFFF"),
                    TextPrimary = new MudColor("#1C1917"),
                    TextSecondary = new MudColor("#78350F"),
                    ActionDefault = new MudColor("#D97706"),
                    LinesDefault = new MudColor("rgba(217, 119, 6, 0.12)"),
                    LinesInputs = new MudColor("rgba(217, 119, 6, 0.18)"),
                    TableLines = new MudColor("rgba(217, 119, 6, 0.06)"),
                    TableStriped = new MudColor("rgba(217, 119, 6, 0.03)"),
                    TableHover = new MudColor("rgba(217, 119, 6, 0.06)"),
                    Info = new MudColor("#0284C7"),
                    Success = new MudColor("#10B981"),
                    Warning = new MudColor("#F59E0B"),
                    Error = new MudColor("#EF4444")
                };
                break;

            // The explicit default-key label shares its body with default. Any key not matched
            // above, including one added to the catalog but not to this switch, gets the
            // slate-teal colors.
            case DefaultPaletteKey:
            default:
                theme.PaletteLight = new PaletteLight
                {
                    Primary = new MudColor("#0D9488"),
                    Secondary = new MudColor("#475569"),
                    AppbarBackground = new MudColor("#0F172A"),
                    AppbarText = new MudColor("#FFFFFF"),
                    Background = new MudColor("#F8FAFC"),
                    Surface = new MudColor("#FFFFFF"),
                    DrawerBackground = new MudColor("#1E293B"),
                    DrawerText = new MudColor("#FFFFFF"),
                    TextPrimary = new MudColor("#0F172A"),
                    TextSecondary = new MudColor("#64748B"),
                    ActionDefault = new MudColor("#0F172A"),
                    LinesDefault = new MudColor("rgba(0, 0, 0, 0.08)"),
                    LinesInputs = new MudColor("rgba(0, 0, 0, 0.12)"),
                    TableLines = new MudColor("rgba(0, 0, 0, 0.06)"),
                    TableStriped = new MudColor("rgba(13, 148, 136, 0.02)"),
                    TableHover = new MudColor("rgba(13, 148, 136, 0.04)"),
                    Info = new MudColor("#0284C7"),
                    Success = new MudColor("#10B981"),
                    Warning = new MudColor("#F59E0B"),
                    Error = new MudColor("#EF4444")
                };
                break;
        }

        // Each call allocates a new MudTheme. Components still holding an earlier instance keep
        // the old colors until they read CurrentMudTheme again.
        return theme;
    }
}
