/*
 * Lists the settings tabs and converts each one to and from the lowercase, hyphenated text used in
 * query strings.
 */
namespace OBBETIX.Desktop.Components.Pages.Administrador.Configuraciones.Models;

/// <summary>
/// Nombres de las pestañas de configuración.
/// </summary>
public enum ConfiguracionTab
{
    Empresa,
    FormasPago,
    Monedas,
    Paises,
    PosParametros,
    Apariencia
}

/// <summary>
/// Helpers de conversión para enums.
/// </summary>
public static class ConfiguracionTabExtensions
{
    /// <summary>
    /// Maps each tab to its token, so FormasPago gives "formas-pago". The discard arm returns
    /// "empresa" for integers cast to the enum that match no member.
    /// </summary>
    public static string ToQueryString(this ConfiguracionTab tab) => tab switch
    {
        ConfiguracionTab.Empresa => "empresa",
        ConfiguracionTab.FormasPago => "formas-pago",
        ConfiguracionTab.Monedas => "monedas",
        ConfiguracionTab.Paises => "paises",
        ConfiguracionTab.PosParametros => "pos-parametros",
        ConfiguracionTab.Apariencia => "apariencia",
        _ => "empresa"
    };

    /// <summary>
    /// Trims and lowercases before matching, so " POS " yields PosParametros. Null, empty and
    /// unknown text all yield Empresa. Every token from ToQueryString maps back to its own tab.
    /// </summary>
    public static ConfiguracionTab FromString(string? value) => value?.Trim().ToLowerInvariant() switch
    {
        "empresa" => ConfiguracionTab.Empresa,
        "formas-pago" or "formaspago" => ConfiguracionTab.FormasPago,
        "monedas" => ConfiguracionTab.Monedas,
        "paises" => ConfiguracionTab.Paises,
        "pos-parametros" or "pos" => ConfiguracionTab.PosParametros,
        "apariencia" or "tema" => ConfiguracionTab.Apariencia,
        _ => ConfiguracionTab.Empresa
    };
}
