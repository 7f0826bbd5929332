/*
 * Pairs an item with a quantity (default one) and rounds their product to two decimals.
 */
namespace ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

public class LineaCotizacion
{
    public ItemCotizable Item { get; set; } = new();
    public decimal Cantidad { get; set; } = 1m;
    public decimal Subtotal => Math.Round(Item.PrecioUnitario * Cantidad, 2, MidpointRounding.AwayFromZero);
}
