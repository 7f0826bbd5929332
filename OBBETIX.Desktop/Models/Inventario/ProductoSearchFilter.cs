/*
 * Product search options; defaults are SoloActivos true, SoloConStock false, no category and
 * MaxResultados 100.
 */
namespace OBBETIX.Desktop.Models.Inventario;

public class ProductoSearchFilter
{
    public string? Query { get; set; }
    public bool SoloActivos { get; set; } = true;
    public bool SoloConStock { get; set; }
    public int? IdCategoria { get; set; }
    public int MaxResultados { get; set; } = 100;
}
