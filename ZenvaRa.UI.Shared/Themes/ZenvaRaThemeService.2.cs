/*
 * Keeps the current palette key and the MudBlazor theme built from it, and rebuilds and announces
 * the theme when a different palette is chosen. The constructor builds the default palette's theme
 * at once, so CurrentMudTheme is set before any caller reads it. SetPaletteAsync maps an unknown
 * key to the default and returns early if the palette is unchanged. Otherwise it swaps the key and
 * the theme, then awaits OnThemeChanged. A new palette needs an entry in AvailablePalettes,
 * ValidatePaletteKey and BuildMudTheme, because each holds its own copy of the keys.
 */
using MudBlazor;

namespace ZenvaRa.UI.Shared.Themes;

public class ZenvaRaThemeService : IThemeService
{
    /// <summary>
    /// This is the fallback key: ValidatePaletteKey returns it for null or unknown input, and
    /// BuildMudTheme's default branch builds its colors.
    /// </summary>
    private const string DefaultPaletteKey = "slate-teal";

    /// <summary>
    /// Changes only in SetPaletteAsync, and only to a value returned by ValidatePaletteKey.
    /// </summary>
    private string _currentPaletteKey = DefaultPaletteKey;
    /// <summary>
    /// Rebuilt every time the key changes, so it matches _currentPaletteKey.
    /// </summary>
    private MudTheme _currentMudTheme;

    /// <summary>
    /// Display metadata only; neither ValidatePaletteKey nor BuildMudTheme reads this list, so its
    /// hex values must be kept in step with the PaletteLight values by hand.
    /// </summary>
    public IReadOnlyList<ColorPaletteOption> AvailablePalettes { get; } = new List<ColorPaletteOption>
    {
        new ColorPaletteOption
        {
            // Same value as DefaultPaletteKey written as a literal; change both together.
            Key = "slate-teal",
            Name = "Pizarra & Jade",
            Description = "Equilibrio profesional y sobrio con acentos teal corporativos.",
            PrimaryColorHex = "#0D9488",
            SecondaryColorHex = "#475569",
            AppbarColorHex = "#0F172A",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#F8FAFC"
        },
        new ColorPaletteOption
        {
            Key = "midnight-navy",
            Name = "Azul Medianoche",
            Description = "Profundo y ejecutivo con azul cobalto de alto contraste.",
            PrimaryColorHex = "#2563EB",
            SecondaryColorHex = "#3B82F6",
            AppbarColorHex = "#0B132B",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#F1F5F9"
        },
        new ColorPaletteOption
        {
            Key = "emerald-zinc",
            Name = "Esmeralda & Zinc",
            Description = "Inspirado en finanzas con verdes vivos y grises neutros.",
            PrimaryColorHex = "#059669",
            SecondaryColorHex = "#52525B",
            AppbarColorHex = "#18181B",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#F4F4F5"
        },
        new ColorPaletteOption
        {
            Key = "rose-gold",
            Name = "Rosa Oro",
            Description = "Cálido, distinguido y elegante.",
            PrimaryColorHex = "#E11D48",
            SecondaryColorHex = "#DB2777",
            AppbarColorHex = "#4C0519",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#FFF1F2"
        },
        new ColorPaletteOption
        {
            Key = "violet-orchid",
            Name = "Violeta Orquídea",
            Description = "Creativo y moderno con púrpuras dinámicos.",
            PrimaryColorHex = "#9333EA",
            SecondaryColorHex = "#C084FC",
            AppbarColorHex = "#3B0764",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#FAF5FF"
        },
        new ColorPaletteOption
        {
            Key = "amber-bronze",
            Name = "Ámbar Bronce",
            Description = "Cálido, con tonos amaderados y dorados de alto impacto.",
            PrimaryColorHex = "#D97706",
            SecondaryColorHex = "#78350F",
            AppbarColorHex = "#1C1917",
            SurfaceColorHex = "#FFFFFF",
            BackgroundColorHex = "#FFFBEB"
        }
    };

    public ZenvaRaThemeService()
    {
        _currentMudTheme = BuildMudTheme(_currentPaletteKey);
    }

    public string CurrentPaletteKey => _currentPaletteKey;
    /// <summary>
    /// Each palette change assigns a newly built MudTheme rather than editing this one, so a caller
    /// holding an earlier reference keeps the old colors.
    /// </summary>
    public MudTheme CurrentMudTheme => _currentMudTheme;
    /// <summary>
    /// Raised only after both key and theme hold the new palette, so a handler that reads
    /// CurrentMudTheme sees the new theme.
    /// </summary>
    public event Func<Task>? OnThemeChanged;

    /// <summary>
    /// Rebuilds the theme for the current key and finishes synchronously; it neither changes the
    /// key nor raises OnThemeChanged.
    /// </summary>
    public Task InitializeAsync()
    {
        _currentMudTheme = BuildMudTheme(_currentPaletteKey);
        return Task.CompletedTask;
    }

    public async Task SetPaletteAsync(string paletteKey)
    {
        // String matching is ordinal and case-sensitive, so "Rose-Gold" or null falls back to
        // "slate-teal".
        var validatedKey = ValidatePaletteKey(paletteKey);
        // The validated key is compared here, so a bad key while the default is active does
        // nothing and fires no event; the same holds when the same palette is selected again.
        if (_currentPaletteKey == validatedKey)
            return;

        // Key and theme are assigned together before the handlers run, so they never see a
        // mismatched pair.
        _currentPaletteKey = validatedKey;
        _currentMudTheme = BuildMudTheme(validatedKey);

        // Invoking an event that has no subscribers would throw a NullReferenceException, hence
        // the check.
        if (OnThemeChanged is not null)
        {
            await OnThemeChanged();
        }
    }

    /// <summary>
    /// The default key has no arm of its own: it falls to the discard arm and comes back unchanged.
    /// </summary>
    private static string ValidatePaletteKey(string? key)
    {
        return key switch
        {
            "midnight-navy" => "midnight-navy",
            "emerald-zinc" => "emerald-zinc",
            "rose-gold" => "rose-gold",
            "violet-orchid" => "violet-orchid",
            "amber-bronze" => "amber-bronze",
            _ => DefaultPaletteKey
        };
    }

    /// <summary>
    /// Builds a new theme on each call with shared fonts and a 6px corner radius, then sets only
    /// PaletteLight from the key; PaletteDark stays as MudTheme's constructor left it.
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

        // Each case matches a key that ValidatePaletteKey accepts; a key with no case still gets
        // the slate-teal colors through default.
        switch (paletteKey)
        {
            // Row striping and hover use the primary #2563EB as rgba(37, 99, 235) at 2% and 4%
            // opacity (0x25 = 37, 0x63 = 99, 0xEB = 235).
            case "midnight-navy":
                // Replaces the palette that MudTheme created; properties not set here keep
                // PaletteLight's own defaults.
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
                    Error = "#EF4444",
                };
                break;

            // Borders use neutral black while rows take the primary #059669 as rgba(5, 150, 105);
            // Error is #F43F5E rather than the #EF4444 of most palettes.
            case "emerald-zinc":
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
                    Error = "#F43F5E",
                };
                break;

            // Borders and rows are tinted with the primary #E11D48 as rgba(225, 29, 72), and Error
            // reuses that same value.
            case "rose-gold":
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
                    Error = "#E11D48",
                };
                break;

            // All line and table tints derive from the primary #9333EA, written as rgba(147, 51,
            // 234).
            case "violet-orchid":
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
                    Error = "#EF4444",
                };
                break;

            // All line and table tints derive from the primary #D97706, written as rgba(217, 119,
            // 6).
            case "amber-bronze":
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
                    Error = "#EF4444",
                };
                break;

            // The explicit default-key label shares this branch with default, so "slate-teal" and
            // any unmatched key build identical palettes; row tints use #0D9488 as rgba(13, 148,
            // 136).
            case DefaultPaletteKey:
            default:
                theme.PaletteLight = new PaletteLight
                {
                    Primary = "#0D9488",          // Teal 600
                    Secondary = "#475569",        // Slate 600
                    AppbarBackground = "#0F172A", // Slate 900
                    AppbarText = "#FFFFFF",
                    Background = "#F8FAFC",       // Slate 50
                    Surface = "#FFFFFF",
                    DrawerBackground = "#1E293B",
                    DrawerText = "#FFFFFF",
                    TextPrimary = "#0F172A",      // Slate 900
                    TextSecondary = "#64748B",    // Slate 500
                    ActionDefault = "#0F172A",
                    LinesDefault = "rgba(0, 0, 0, 0.08)",
                    LinesInputs = "rgba(0, 0, 0, 0.12)",
                    TableLines = "rgba(0, 0, 0, 0.06)",
                    TableStriped = "rgba(13, 148, 136, 0.02)",
                    TableHover = "rgba(13, 148, 136, 0.04)",
                    Info = "#0284C7",
                    Success = "#10B981",
                    Warning = "#F59E0B",
                    Error = "#EF4444",
                };
                break;
        }

        return theme;
    }
}
