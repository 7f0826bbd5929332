namespace ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

/// <summary>
/// Ficha estandarizada de un ítem abstracto seleccionable en cotizaciones (producto, servicio o paquete).
/// </summary>
public class ItemCotizable
{
    public string Id { get; set; } = string.Empty;
    public string Codigo { get; set; } = string.Empty;
    public string Descripcion { get; set; } = string.Empty;
    /// <summary>
    /// Stored unrounded; rounding happens only on price times quantity in the line.
    /// </summary>
    public decimal PrecioUnitario { get; set; }
    public TipoItemCotizable Tipo { get; set; }
    public string? Categoria { get; set; }
    /// <summary>
    /// Nullable, so a missing stock figure stays distinct from zero.
    /// </summary>
    public int? StockDisponible { get; set; }
}
