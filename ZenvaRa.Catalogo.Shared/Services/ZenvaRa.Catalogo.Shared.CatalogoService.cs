/*
 * Turns catalog requests into checked repository calls and maps the resulting entities to DTOs.
 * Each write first normalizes its input (trimmed names, trimmed upper-case codes), then asks the
 * repository whether the referenced ids exist and whether the name or code is already taken, and
 * only then creates, updates or deletes. Failures use three exception types: ArgumentException for
 * bad input, KeyNotFoundException for an unknown id, and InvalidOperationException for a duplicate
 * or for a category that still has products. The only state is the injected repository.
 */
using ZenvaRa.Catalogo.Shared.DTOs;
using ZenvaRa.Catalogo.Shared.Entities;
using ZenvaRa.Catalogo.Shared.Ports;

namespace ZenvaRa.Catalogo.Shared.Services;

public class CatalogoService : ICatalogoService
{
    private readonly ICatalogoRepository _repo;

    public CatalogoService(ICatalogoRepository repo)
    {
        _repo = repo;
    }

    public async Task<List<CategoriaDto>> ObtenerCategoriasAsync(bool soloActivas = true, CancellationToken ct = default)
    {
        var lista = await _repo.ObtenerCategoriasAsync(soloActivas, ct);
        // Sorting happens here after loading, by Nombre with the default string comparer, so
        // callers get alphabetical order whatever order the repository returns.
        return lista.OrderBy(c => c.Nombre).Select(Mapear).ToList();
    }

    public async Task<CategoriaDto> CrearCategoriaAsync(CrearCategoriaDto dto, CancellationToken ct = default)
    {
        // The duplicate check uses the trimmed name, so " Bebidas " and "Bebidas" count as the
        // same name.
        var nombre = ValidarNombre(dto.Nombre);

        var existente = await _repo.ObtenerCategoriaPorNombreAsync(nombre, ct);
        if (existente != null) throw new InvalidOperationException($"Ya existe una categoría con el nombre '{nombre}'.");

        var categoria = new Categoria
        {
            Nombre = nombre,
            Estado = true
        };

        // The DTO is built from the category the repository returns, which carries the stored Id
        // and dates.
        categoria = await _repo.CrearCategoriaAsync(categoria, ct);
        return Mapear(categoria);
    }

    public async Task<CategoriaDto> ActualizarCategoriaAsync(int id, ActualizarCategoriaDto dto, CancellationToken ct = default)
    {
        // The id is checked before the name, so an unknown id raises KeyNotFoundException even
        // when the name is also blank.
        var categoria = await ObtenerCategoriaOExcepcionAsync(id, ct);
        var nombre = ValidarNombre(dto.Nombre);

        var existente = await _repo.ObtenerCategoriaPorNombreAsync(nombre, ct);
        // A match with the same id is allowed, so saving a category under its current name is not
        // treated as a duplicate.
        if (existente != null && existente.IdCategoria != id)
            throw new InvalidOperationException($"Ya existe una categoría con el nombre '{nombre}'.");

        categoria.Nombre = nombre;
        categoria.Estado = dto.Estado;

        await _repo.ActualizarCategoriaAsync(categoria, ct);
        return Mapear(categoria);
    }

    public async Task EliminarCategoriaAsync(int id, CancellationToken ct = default)
    {
        // Called only for its exception, so a missing id fails here before the product check runs.
        await ObtenerCategoriaOExcepcionAsync(id, ct);

        // Deletion is refused while the repository reports products in this category.
        if (await _repo.ExistenProductosEnCategoriaAsync(id, ct))
            throw new InvalidOperationException("No se puede eliminar una categoría que tiene productos asociados.");

        await _repo.EliminarCategoriaAsync(id, ct);
    }

    public async Task<List<ProductoDto>> ObtenerProductosAsync(CatalogoFiltroDto filtro, CancellationToken ct = default)
    {
        var productos = await _repo.ObtenerProductosAsync(filtro, ct);
        return productos.Select(Mapear).ToList();
    }

    public async Task<ProductoDto?> ObtenerProductoPorIdAsync(int id, CancellationToken ct = default)
    {
        var producto = await _repo.ObtenerProductoPorIdAsync(id, ct);
        // Unlike the update and delete paths, a missing product gives null here rather than
        // KeyNotFoundException.
        return producto == null ? null : Mapear(producto);
    }

    public async Task<ProductoDto> CrearProductoAsync(CrearProductoDto dto, CancellationToken ct = default)
    {
        // Checks run in this order: code and name format, code uniqueness, category existence,
        // then presentations; the first rule that fails decides which exception the caller sees.
        var codigo = ValidarCodigo(dto.Codigo);
        var nombre = ValidarNombre(dto.Nombre);

        var existente = await _repo.ObtenerProductoPorCodigoAsync(codigo, ct);
        if (existente != null) throw new InvalidOperationException($"Ya existe un producto con el código '{codigo}'.");

        await ObtenerCategoriaOExcepcionAsync(dto.IdCategoria, ct);

        var presentaciones = ValidarPresentaciones(dto.Presentaciones);

        var producto = new Producto
        {
            Codigo = codigo,
            Nombre = nombre,
            Descripcion = dto.Descripcion?.Trim(),
            IdCategoria = dto.IdCategoria,
            Estado = true,
            Presentaciones = presentaciones
        };

        await _repo.CrearProductoAsync(producto, ct);
        return Mapear(producto);
    }

    public async Task<ProductoDto> ActualizarProductoAsync(int id, ActualizarProductoDto dto, CancellationToken ct = default)
    {
        // An update changes only the five fields set below; Presentaciones and StockActual stay as
        // loaded.
        var producto = await ObtenerProductoOExcepcionAsync(id, ct);
        var codigo = ValidarCodigo(dto.Codigo);
        var nombre = ValidarNombre(dto.Nombre);

        var existente = await _repo.ObtenerProductoPorCodigoAsync(codigo, ct);
        if (existente != null && existente.IdProducto != id)
            throw new InvalidOperationException($"Ya existe un producto con el código '{codigo}'.");

        await ObtenerCategoriaOExcepcionAsync(dto.IdCategoria, ct);

        producto.Codigo = codigo;
        producto.Nombre = nombre;
        producto.Descripcion = dto.Descripcion?.Trim();
        producto.IdCategoria = dto.IdCategoria;
        producto.Estado = dto.Estado;

        await _repo.ActualizarProductoAsync(producto, ct);
        return Mapear(producto);
    }

    public async Task EliminarProductoAsync(int id, CancellationToken ct = default)
    {
        await ObtenerProductoOExcepcionAsync(id, ct);
        await _repo.EliminarProductoAsync(id, ct);
    }

    /// <summary>
    /// Rejects null, empty or whitespace-only names and returns the trimmed text, so "  Lácteos "
    /// becomes "Lácteos".
    /// </summary>
    private static string ValidarNombre(string nombre)
    {
        if (string.IsNullOrWhiteSpace(nombre)) throw new ArgumentException("El nombre es obligatorio.");
        return nombre.Trim();
    }

    /// <summary>
    /// Codes are trimmed and upper-cased with the invariant culture before lookup and storage, so "
    /// ab-12 " becomes "AB-12".
    /// </summary>
    private static string ValidarCodigo(string codigo)
    {
        if (string.IsNullOrWhiteSpace(codigo)) throw new ArgumentException("El código es obligatorio.");
        return codigo.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Checks every presentation before building any entity, so one bad entry rejects the whole
    /// list. Zero prices and percentages pass and only negatives fail; only the field of the chosen
    /// pricing mode is checked.
    /// </summary>
    private static List<PresentacionProducto> ValidarPresentaciones(IEnumerable<CrearPresentacionDto>? dto)
    {
        var lista = dto?.ToList() ?? new List<CrearPresentacionDto>();
        if (lista.Count == 0) throw new ArgumentException("El producto requiere al menos una presentación.");

        foreach (var p in lista)
        {
            if (string.IsNullOrWhiteSpace(p.Descripcion))
                throw new ArgumentException("La descripción de la presentación es obligatoria.");
            if (p.Unidades < 1) throw new ArgumentException("Las unidades de una presentación deben ser ≥ 1.");
            if (p.PrecioCompra < 0) throw new ArgumentException("El precio de compra no puede ser negativo.");
            if (p.EsPrecioPorcentaje && p.PorcentajeGanancia < 0)
                throw new ArgumentException("El porcentaje de ganancia no puede ser negativo.");
            if (!p.EsPrecioPorcentaje && p.PrecioVentaFijo < 0)
                throw new ArgumentException("El precio de venta fijo no puede ser negativo.");
        }

        // The pricing field the mode does not use is set to zero: with EsPrecioPorcentaje true and
        // PrecioVentaFijo 50, the entity gets PrecioVentaFijo 0. CodigoBarras is copied as given,
        // without trimming.
        return lista.Select(p => new PresentacionProducto
        {
            Descripcion = p.Descripcion.Trim(),
            CodigoBarras = p.CodigoBarras,
            Unidades = p.Unidades,
            PrecioCompra = p.PrecioCompra,
            EsPrecioPorcentaje = p.EsPrecioPorcentaje,
            PorcentajeGanancia = p.EsPrecioPorcentaje ? p.PorcentajeGanancia : 0,
            PrecioVentaFijo = p.EsPrecioPorcentaje ? 0 : p.PrecioVentaFijo,
            Estado = true
        }).ToList();
    }

    private async Task<Categoria> ObtenerCategoriaOExcepcionAsync(int id, CancellationToken ct)
    {
        return await _repo.ObtenerCategoriaPorIdAsync(id, ct)
               ?? throw new KeyNotFoundException($"No existe la categoría con Id {id}.");
    }

    private async Task<Producto> ObtenerProductoOExcepcionAsync(int id, CancellationToken ct)
    {
        return await _repo.ObtenerProductoPorIdAsync(id, ct)
               ?? throw new KeyNotFoundException($"No existe el producto con Id {id}.");
    }

    private static CategoriaDto Mapear(Categoria c) => new()
    {
        IdCategoria = c.IdCategoria,
        Nombre = c.Nombre,
        Estado = c.Estado,
        FechaRegistro = c.FechaRegistro
    };

    /// <summary>
    /// NombreCategoria uses ?. because the Categoria navigation can be null, as on a new product
    /// that has only IdCategoria assigned.
    /// </summary>
    private static ProductoDto Mapear(Producto p) => new()
    {
        IdProducto = p.IdProducto,
        Codigo = p.Codigo,
        Nombre = p.Nombre,
        Descripcion = p.Descripcion,
        IdCategoria = p.IdCategoria,
        NombreCategoria = p.Categoria?.Nombre,
        StockActual = p.StockActual,
        Estado = p.Estado,
        FechaRegistro = p.FechaRegistro,
        Presentaciones = p.Presentaciones.Select(Mapear).ToList()
    };

    /// <summary>
    /// PrecioVentaFinal is read from the entity at mapping time, so the DTO carries the rounded
    /// price for the current pricing mode.
    /// </summary>
    private static PresentacionDto Mapear(PresentacionProducto p) => new()
    {
        IdPresentacion = p.IdPresentacion,
        Descripcion = p.Descripcion,
        CodigoBarras = p.CodigoBarras,
        Unidades = p.Unidades,
        PrecioCompra = p.PrecioCompra,
        EsPrecioPorcentaje = p.EsPrecioPorcentaje,
        PorcentajeGanancia = p.PorcentajeGanancia,
        PrecioVentaFijo = p.PrecioVentaFijo,
        PrecioVentaFinal = p.PrecioVentaFinal,
        Estado = p.Estado
    };
}
