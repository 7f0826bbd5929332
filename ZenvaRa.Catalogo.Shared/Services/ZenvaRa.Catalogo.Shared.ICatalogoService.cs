/*
 * Public contract for the catalog: category and product queries plus create, update and delete,
 * all exchanged as DTOs so callers never handle entities. In CatalogoService, a product lookup by
 * id returns null when the product is missing, while update and delete throw instead.
 */
using ZenvaRa.Catalogo.Shared.DTOs;

namespace ZenvaRa.Catalogo.Shared.Services;

public interface ICatalogoService
{
    Task<List<CategoriaDto>> ObtenerCategoriasAsync(bool soloActivas = true, CancellationToken ct = default);
    Task<CategoriaDto> CrearCategoriaAsync(CrearCategoriaDto dto, CancellationToken ct = default);
    Task<CategoriaDto> ActualizarCategoriaAsync(int id, ActualizarCategoriaDto dto, CancellationToken ct = default);
    Task EliminarCategoriaAsync(int id, CancellationToken ct = default);

    Task<List<ProductoDto>> ObtenerProductosAsync(CatalogoFiltroDto filtro, CancellationToken ct = default);
    Task<ProductoDto?> ObtenerProductoPorIdAsync(int id, CancellationToken ct = default);
    Task<ProductoDto> CrearProductoAsync(CrearProductoDto dto, CancellationToken ct = default);
    Task<ProductoDto> ActualizarProductoAsync(int id, ActualizarProductoDto dto, CancellationToken ct = default);
    Task EliminarProductoAsync(int id, CancellationToken ct = default);
}
