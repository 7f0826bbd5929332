/*
 * A product with a code, name, category, stock, active flag, presentations and images.
 */
namespace OBBETIX.StoreLogic.Entities.Inventario;

public class Producto
{
    public int IdProducto { get; set; }
    public string Codigo { get; set; } = string.Empty;
    public string NombreProducto { get; set; } = string.Empty;
    public string? Descripcion { get; set; }
    public int IdCategoria { get; set; }
    /// <summary>Stock en unidades base.</summary>
    public int StockActual { get; set; }
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public Categoria Categoria { get; set; } = null!;
    /// <summary>
    /// Each presentation carries its own prices and unit count. Stock is held only at product
    /// level, in base units.
    /// </summary>
    public ICollection<PresentacionProducto> Presentaciones { get; set; } = new List<PresentacionProducto>();
    public ICollection<ImagenProducto> Imagenes { get; set; } = new List<ImagenProducto>();
}
