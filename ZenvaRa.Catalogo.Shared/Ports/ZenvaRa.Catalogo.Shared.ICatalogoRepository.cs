/*
 * Storage port the catalog service depends on, split into category and product operations. Single
 * lookups return null when nothing matches, and the service turns that null into a
 * KeyNotFoundException or reads it as "no duplicate". Create methods return a Categoria or
 * Producto, while update and delete receive an entity or id that the service has already looked
 * up.
 */
using ZenvaRa.Catalogo.Shared.DTOs;
using ZenvaRa.Catalogo.Shared.Entities;

namespace ZenvaRa.Catalogo.Shared.Ports;

public interface ICatalogoRepository
{
    Task<List<Categoria>> ObtenerCategoriasAsync(bool soloActivas, CancellationToken ct = default);
    Task<Categoria?> ObtenerCategoriaPorIdAsync(int id, CancellationToken ct = default);
    Task<Categoria?> ObtenerCategoriaPorNombreAsync(string nombre, CancellationToken ct = default);
    Task<Categoria> CrearCategoriaAsync(Categoria categoria, CancellationToken ct = default);
    Task ActualizarCategoriaAsync(Categoria categoria, CancellationToken ct = default);
    Task EliminarCategoriaAsync(int id, CancellationToken ct = default);
    Task<bool> ExistenProductosEnCategoriaAsync(int idCategoria, CancellationToken ct = default);

    /// <summary>
    /// The filter is passed through as received, so the search, category and active-only rules
    /// belong to the implementation.
    /// </summary>
    Task<List<Producto>> ObtenerProductosAsync(CatalogoFiltroDto filtro, CancellationToken ct = default);
    Task<Producto?> ObtenerProductoPorIdAsync(int id, CancellationToken ct = default);
    Task<Producto?> ObtenerProductoPorCodigoAsync(string codigo, CancellationToken ct = default);
    Task<Producto> CrearProductoAsync(Producto producto, CancellationToken ct = default);
    Task ActualizarProductoAsync(Producto producto, CancellationToken ct = default);
    Task EliminarProductoAsync(int id, CancellationToken ct = default);

    Task GuardarCambiosAsync(CancellationToken ct = default);
}
