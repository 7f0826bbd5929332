namespace ZenvaRa.UI.Shared.Models.Charts;

/// <summary>
/// Modelo para un item de ranking (usado en AppTopRankingChart).
/// </summary>
/// <param name="Label">Etiqueta del servicio</param>
/// <param name="Value">Valor principal (ingresos, visitas, etc)</param>
/// <param name="SecondaryValue">Valor secundario opcional (visitas, propina, etc)</param>
/// <param name="Icon">Icono del TipoServicio</param>
/// <param name="Color">Color de la barra</param>
public record AppRankingItem(
    string Label,
    double Value,
    double? SecondaryValue = null,
    string? Icon = null,
    string? Color = null);
