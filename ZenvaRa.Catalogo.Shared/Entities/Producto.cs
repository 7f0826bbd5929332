/*
 * Stored product entity with a code, a category held both as IdCategoria and as the Categoria
 * navigation, stock, and its presentations; new instances start active and carry the current UTC
 * time.
 */
namespace ZenvaRa.Catalogo.Shared.Entities;

public class Producto
{
    public int IdProducto { get; set; }
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string? Descripcion { get; set; }
    public int IdCategoria { get; set; }
    public int StockActual { get; set; }
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.UtcNow;

    // Navegación
    public Categoria Categoria { get; set; } = null!;
    public List<PresentacionProducto> Presentaciones { get; set; } = new();
}
