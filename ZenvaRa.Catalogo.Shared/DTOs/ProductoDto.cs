/*
 * Transfer shapes for products: read models that carry their presentations and each one's computed
 * final price, create inputs that include presentations, an update input covering only the
 * product's own fields, and the list filter. Defaults such as Unidades 1 and Estado true apply
 * when a caller leaves a field out.
 */
namespace ZenvaRa.Catalogo.Shared.DTOs;

public class PresentacionDto
{
    public int IdPresentacion { get; set; }
    public string Descripcion { get; set; } = string.Empty;
    public string? CodigoBarras { get; set; }
    public int Unidades { get; set; } = 1;
    public decimal PrecioCompra { get; set; }
    public bool EsPrecioPorcentaje { get; set; }
    public decimal PorcentajeGanancia { get; set; }
    public decimal PrecioVentaFijo { get; set; }
    /// <summary>
    /// Filled from the entity's computed price; the input DTOs have no such field, so callers
    /// cannot set it.
    /// </summary>
    public decimal PrecioVentaFinal { get; set; }
    public bool Estado { get; set; } = true;
}

public class ProductoDto
{
    public int IdProducto { get; set; }
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string? Descripcion { get; set; }
    public int IdCategoria { get; set; }
    public string? NombreCategoria { get; set; }
    public int StockActual { get; set; }
    public bool Estado { get; set; }
    public DateTime FechaRegistro { get; set; }
    public List<PresentacionDto> Presentaciones { get; set; } = new();
}

public class CrearPresentacionDto
{
    public string Descripcion { get; set; } = string.Empty;
    public string? CodigoBarras { get; set; }
    public int Unidades { get; set; } = 1;
    public decimal PrecioCompra { get; set; }
    public bool EsPrecioPorcentaje { get; set; }
    public decimal PorcentajeGanancia { get; set; }
    public decimal PrecioVentaFijo { get; set; }
}

public class CrearProductoDto
{
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string? Descripcion { get; set; }
    public int IdCategoria { get; set; }
    /// <summary>
    /// Must hold at least one entry; CatalogoService rejects an empty or null list.
    /// </summary>
    public List<CrearPresentacionDto> Presentaciones { get; set; } = new();
}

public class ActualizarProductoDto
{
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string? Descripcion { get; set; }
    public int IdCategoria { get; set; }
    /// <summary>
    /// Defaults to true, so an update that leaves Estado out marks the product active.
    /// </summary>
    public bool Estado { get; set; } = true;
}

public class CatalogoFiltroDto
{
    public string? Busqueda { get; set; }
    public int? IdCategoria { get; set; }
    /// <summary>
    /// Defaults to true, so a filter built without setting it asks for active products only.
    /// </summary>
    public bool SoloActivos { get; set; } = true;
}
