/*
 * Catalogue product belonging to one category, with a purchase cost and a margin fraction. Estado
 * marks it active, FechaRegistro defaults to local time at construction, and HistoricoCostos
 * collects its cost changes, which are deleted with it.
 */
namespace RENMETIA.Logic.Entities.Catalogo;

public class Producto
{
    public int IdProducto { get; set; }
    /// <summary>
    /// May stay empty; only non-empty codes are kept unique by the filtered index.
    /// </summary>
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string? Descripcion { get; set; }

    public int IdCategoria { get; set; }
    public Categoria? Categoria { get; set; }

    /// <summary>Costo de compra en moneda base.</summary>
    public decimal PrecioCompra { get; set; }

    /// <summary>Margen como fracción (0.30 = 30%).</summary>
    public decimal Margen { get; set; }

    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public ICollection<HistoricoCostoProducto> HistoricoCostos { get; set; } = new List<HistoricoCostoProducto>();
}
