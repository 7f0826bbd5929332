/*
 * One sale presentation of a product, with its purchase cost, units per presentation and a pricing
 * rule that sets the final sale price.
 */
namespace ZenvaRa.Catalogo.Shared.Entities;

public class PresentacionProducto
{
    public int IdPresentacion { get; set; }
    public int IdProducto { get; set; }
    public string Descripcion { get; set; } = string.Empty;
    public string? CodigoBarras { get; set; }
    public int Unidades { get; set; } = 1;
    public decimal PrecioCompra { get; set; }

    // Precio de venta: o se calcula por porcentaje de ganancia o es un valor fijo
    public bool EsPrecioPorcentaje { get; set; }
    public decimal PorcentajeGanancia { get; set; }
    public decimal PrecioVentaFijo { get; set; }
    public bool Estado { get; set; } = true;

    // Navegación
    public Producto Producto { get; set; } = null!;

    /// <summary>
    /// Recomputed on every read: either the purchase cost plus the percentage or the fixed price,
    /// rounded to 2 decimals with midpoints away from zero; for example, 3.33 at 15% gives 3.8295,
    /// which becomes 3.83.
    /// </summary>
    public decimal PrecioVentaFinal => EsPrecioPorcentaje
        ? Math.Round(PrecioCompra * (1 + PorcentajeGanancia / 100m), 2, MidpointRounding.AwayFromZero)
        : Math.Round(PrecioVentaFijo, 2, MidpointRounding.AwayFromZero);
}
