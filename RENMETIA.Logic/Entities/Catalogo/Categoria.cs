/*
 * Catalogue category with a required name, an optional description and suggested margin, an active
 * flag that removal only clears, and the products linked to it.
 */
namespace RENMETIA.Logic.Entities.Catalogo;

public class Categoria
{
    public int IdCategoria { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public string? Descripcion { get; set; }

    /// <summary>Margen sugerido como fracción (0.30 = 30%).</summary>
    public decimal? MargenSugerido { get; set; }

    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public ICollection<Producto> Productos { get; set; } = new List<Producto>();
}
