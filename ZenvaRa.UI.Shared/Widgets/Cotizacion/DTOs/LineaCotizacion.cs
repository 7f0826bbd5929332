using System;

namespace ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

/// <summary>
/// Representa una línea dentro de la grilla de un pedido de negocio cotizado.
/// </summary>
public class LineaCotizacion
{
    public ItemCotizable Item { get; set; } = new();
    public decimal Cantidad { get; set; } = 1;
    
    /// <summary>
    /// Midpoints round away from zero: a price of 1.005 times quantity 1 gives 1.01, not 1.00.
    /// </summary>
    public decimal Subtotal => Math.Round(Item.PrecioUnitario * Cantidad, 2, MidpointRounding.AwayFromZero);
}
