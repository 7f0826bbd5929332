/*
 * Pairs a category entity with a product count; Categoria must be assigned.
 */
using OBBETIX.StoreLogic.Entities.Inventario;

namespace OBBETIX.Desktop.Models.Inventario;

public class CategoriaResumenDto
{
    public Categoria Categoria { get; set; } = null!;
    public int CantidadProductos { get; set; }
}
