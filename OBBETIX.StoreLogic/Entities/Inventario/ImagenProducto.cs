/*
 * Links one image file path to one product.
 */
namespace OBBETIX.StoreLogic.Entities.Inventario;

public class ImagenProducto
{
    public int IdImagen { get; set; }
    public int IdProducto { get; set; }
    public string RutaArchivo { get; set; } = string.Empty;

    public Producto Producto { get; set; } = null!;
}
