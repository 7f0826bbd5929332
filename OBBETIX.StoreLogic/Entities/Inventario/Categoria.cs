/*
 * A product category with a description, an active flag, the local creation time and the
 * collection of its products.
 */
namespace OBBETIX.StoreLogic.Entities.Inventario;

public class Categoria
{
    public int IdCategoria { get; set; }
    public string Descripcion { get; set; } = string.Empty;
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public ICollection<Producto> Productos { get; set; } = new List<Producto>();
}
