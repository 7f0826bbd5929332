/*
 * Describes a quotable item: identifiers, description, unit price, type, and an optional category
 * and available stock.
 */
namespace ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

public class ItemCotizable
{
    public string Id { get; set; } = string.Empty;
    public string Codigo { get; set; } = string.Empty;
    public string Descripcion { get; set; } = string.Empty;
    public decimal PrecioUnitario { get; set; }
    public TipoItemCotizable Tipo { get; set; }
    public string? Categoria { get; set; }
    public int? StockDisponible { get; set; }
}
