/*
 * One product search hit; Producto must be set, while the matching presentation may stay null.
 */
using OBBETIX.StoreLogic.Entities.Inventario;

namespace OBBETIX.Desktop.Models.Inventario;

public class ProductoSearchResult
{
    public Producto Producto { get; set; } = null!;
    public PresentacionProducto? PresentacionCoincidente { get; set; }
    public bool EsCoincidenciaExacta { get; set; }
    public int Relevancia { get; set; }
}
