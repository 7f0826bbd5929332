/*
 * Exposes the store's categories, products and presentations through the shared catalog contract.
 * Reads use AsNoTracking queries and convert store entities to shared DTOs through three static
 * Mapear overloads, applied in memory after the query runs. Writes either build new entities or
 * load tracked ones, copy the DTO fields across and call SaveChangesAsync on the one injected
 * context. Product reads eagerly include Categoria and Presentaciones so the mapping can fill the
 * nested DTOs. Updating a missing row throws KeyNotFoundException, while deleting a missing row
 * returns without error.
 */
using OBBETIX.StoreLogic.Data;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Catalogo.Shared.DTOs;
using ZenvaRa.Catalogo.Shared.Entities;
using ZenvaRa.Catalogo.Shared.Ports;
using StorePresentacionProducto = OBBETIX.StoreLogic.Entities.Inventario.PresentacionProducto;
using StoreProducto = OBBETIX.StoreLogic.Entities.Inventario.Producto;

namespace OBBETIX.Desktop.Services.Catalogo;

/// <summary>
/// Adaptador que implementa <see cref="ICatalogoRepository"/> usando el store existente
/// de OBBETIX (tablas Categorias / Productos / PresentacionesProductos). Mapea cada
/// entidad del store a su DTO homologado del universo Obbetix y viceversa.
/// </summary>
public class StoreCatalogoRepository : ICatalogoRepository
{
    /// <summary>
    /// Every method uses this one context. Reads do not track entities, while created or
    /// loaded-for-write entities stay tracked until a save.
    /// </summary>
    private readonly StoreDbContext _db;

    public StoreCatalogoRepository(StoreDbContext db)
    {
        _db = db;
    }

    // ── Categorías ─────────────────────────────────────────────────────────

    public async Task<List<Categoria>> ObtenerCategoriasAsync(bool soloActivas, CancellationToken ct = default)
    {
        // When soloActivas is false the predicate is true for every row, so all categories come
        // back. When it is true, only rows with Estado true are returned. No ordering is applied.
        var lista = await _db.Categorias.AsNoTracking()
            .Where(c => !soloActivas || c.Estado)
            .ToListAsync(ct);
        return lista.Select(Mapear).ToList();
    }

    public async Task<Categoria?> ObtenerCategoriaPorIdAsync(int id, CancellationToken ct = default)
    {
        var c = await _db.Categorias.AsNoTracking().FirstOrDefaultAsync(x => x.IdCategoria == id, ct);
        return c is null ? null : Mapear(c);
    }

    public async Task<Categoria?> ObtenerCategoriaPorNombreAsync(string nombre, CancellationToken ct = default)
    {
        // The input is trimmed and upper-cased, and the stored Descripcion is upper-cased in the
        // query but not trimmed. So " bebidas " matches a stored "Bebidas", but a stored value
        // with extra spaces would not match. A null nombre throws at Trim.
        var norm = nombre.Trim().ToUpperInvariant();
        var c = await _db.Categorias.AsNoTracking()
            .FirstOrDefaultAsync(x => x.Descripcion.ToUpper() == norm, ct);
        return c is null ? null : Mapear(c);
    }

    public async Task<Categoria> CrearCategoriaAsync(Categoria categoria, CancellationToken ct = default)
    {
        // The DTO's Nombre is stored as Descripcion. The key is generated by the database and is
        // set on c by SaveChangesAsync, so the mapped result carries the new IdCategoria.
        var c = new StoreLogic.Entities.Inventario.Categoria
        {
            Descripcion = categoria.Nombre,
            Estado = categoria.Estado
        };
        _db.Categorias.Add(c);
        await _db.SaveChangesAsync(ct);
        return Mapear(c);
    }

    public async Task ActualizarCategoriaAsync(Categoria categoria, CancellationToken ct = default)
    {
        // Loaded with tracking so that the field assignments below are detected and written by
        // SaveChangesAsync.
        var existente = await _db.Categorias.FirstOrDefaultAsync(x => x.IdCategoria == categoria.IdCategoria, ct)
                        ?? throw new KeyNotFoundException($"No existe la categoría con Id {categoria.IdCategoria}.");
        existente.Descripcion = categoria.Nombre;
        existente.Estado = categoria.Estado;
        await _db.SaveChangesAsync(ct);
    }

    public async Task EliminarCategoriaAsync(int id, CancellationToken ct = default)
    {
        var c = await _db.Categorias.FirstOrDefaultAsync(x => x.IdCategoria == id, ct);
        // A missing id is a silent no-op. This method does not call
        // ExistenProductosEnCategoriaAsync itself.
        if (c is null) return;
        _db.Categorias.Remove(c);
        await _db.SaveChangesAsync(ct);
    }

    public Task<bool> ExistenProductosEnCategoriaAsync(int idCategoria, CancellationToken ct = default)
        => _db.Productos.AnyAsync(p => p.IdCategoria == idCategoria, ct);

    // ── Productos ──────────────────────────────────────────────────────────

    public async Task<List<Producto>> ObtenerProductosAsync(CatalogoFiltroDto filtro, CancellationToken ct = default)
    {
        var q = _db.Productos.AsNoTracking()
            .Include(p => p.Categoria)
            .Include(p => p.Presentaciones)
            .AsQueryable();

        // Each filter is added only when set, and the filters combine with AND. The search text is
        // trimmed and matched as a substring of either the name or the code. Because Contains is
        // translated to SQL, case handling follows the database.
        if (filtro.SoloActivos)
            q = q.Where(p => p.Estado);
        if (filtro.IdCategoria.HasValue)
            q = q.Where(p => p.IdCategoria == filtro.IdCategoria.Value);
        if (!string.IsNullOrWhiteSpace(filtro.Busqueda))
        {
            var busqueda = filtro.Busqueda.Trim();
            q = q.Where(p => p.NombreProducto.Contains(busqueda) || p.Codigo.Contains(busqueda));
        }

        // Ordering by name happens in the query. Mapear is a C# method, so it runs only after
        // ToListAsync has materialized the rows.
        var lista = await q.OrderBy(p => p.NombreProducto).ToListAsync(ct);
        return lista.Select(Mapear).ToList();
    }

    public async Task<Producto?> ObtenerProductoPorIdAsync(int id, CancellationToken ct = default)
    {
        var p = await _db.Productos.AsNoTracking()
            .Include(x => x.Categoria)
            .Include(x => x.Presentaciones)
            .FirstOrDefaultAsync(x => x.IdProducto == id, ct);
        return p is null ? null : Mapear(p);
    }

    public async Task<Producto?> ObtenerProductoPorCodigoAsync(string codigo, CancellationToken ct = default)
    {
        var p = await _db.Productos.AsNoTracking()
            .Include(x => x.Categoria)
            .Include(x => x.Presentaciones)
            .FirstOrDefaultAsync(x => x.Codigo == codigo, ct);
        return p is null ? null : Mapear(p);
    }

    public async Task<Producto> CrearProductoAsync(Producto producto, CancellationToken ct = default)
    {
        // The header is saved first so that the database-generated IdProducto exists before any
        // presentation rows reference it.
        var entidad = new StoreProducto
        {
            Codigo = producto.Codigo,
            NombreProducto = producto.Nombre,
            Descripcion = producto.Descripcion,
            IdCategoria = producto.IdCategoria,
            Estado = producto.Estado
        };
        _db.Productos.Add(entidad);
        await _db.SaveChangesAsync(ct);

        // Presentaciones: se asignan al Id generado del producto.
        foreach (var pres in producto.Presentaciones)
        {
            var ep = new StorePresentacionProducto
            {
                IdProducto = entidad.IdProducto,
                Descripcion = pres.Descripcion,
                CodigoBarras = pres.CodigoBarras,
                Unidades = pres.Unidades,
                PrecioCompra = pres.PrecioCompra,
                EsPrecioPorcentaje = pres.EsPrecioPorcentaje,
                PorcentajeGanancia = pres.PorcentajeGanancia,
                PrecioVentaFijo = pres.PrecioVentaFijo,
                Estado = pres.Estado
            };
            // Saving after each presentation lets its generated IdPresentacion be copied back onto
            // the caller's DTO straight away.
            _db.PresentacionesProductos.Add(ep);
            await _db.SaveChangesAsync(ct);
            pres.IdPresentacion = ep.IdPresentacion;
        }

        // The caller's DTO instance is filled in and returned rather than re-mapped, so its
        // Categoria and StockActual are left as the caller supplied them.
        producto.IdProducto = entidad.IdProducto;
        producto.FechaRegistro = entidad.FechaRegistro;
        return producto;
    }

    public async Task ActualizarProductoAsync(Producto producto, CancellationToken ct = default)
    {
        // Aquí solo se actualizan los campos del encabezado del producto.
        var existente = await _db.Productos.FirstOrDefaultAsync(x => x.IdProducto == producto.IdProducto, ct)
                        ?? throw new KeyNotFoundException($"No existe el producto con Id {producto.IdProducto}.");
        // StockActual and the presentations from the DTO are not written here.
        existente.Codigo = producto.Codigo;
        existente.NombreProducto = producto.Nombre;
        existente.Descripcion = producto.Descripcion;
        existente.IdCategoria = producto.IdCategoria;
        existente.Estado = producto.Estado;
        await _db.SaveChangesAsync(ct);
    }

    public async Task EliminarProductoAsync(int id, CancellationToken ct = default)
    {
        var p = await _db.Productos.FirstOrDefaultAsync(x => x.IdProducto == id, ct);
        if (p is null) return;
        _db.Productos.Remove(p);
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Persists whatever the shared context is currently tracking, such as entities loaded or added
    /// through this repository and not yet saved.
    /// </summary>
    public Task GuardarCambiosAsync(CancellationToken ct = default) => _db.SaveChangesAsync(ct);

    // ── Mapeo a DTOs ───────────────────────────────────────────────────────

    private static Categoria Mapear(StoreLogic.Entities.Inventario.Categoria c) => new()
    {
        IdCategoria = c.IdCategoria,
        Nombre = c.Descripcion,
        Estado = c.Estado,
        FechaRegistro = c.FechaRegistro
    };

    /// <summary>
    /// Categoria becomes null when the navigation is null. The product queries in this class always
    /// include it, along with Presentaciones.
    /// </summary>
    private static Producto Mapear(StoreProducto p) => new()
    {
        IdProducto = p.IdProducto,
        Codigo = p.Codigo,
        Nombre = p.NombreProducto,
        Descripcion = p.Descripcion,
        IdCategoria = p.IdCategoria,
        StockActual = p.StockActual,
        Estado = p.Estado,
        FechaRegistro = p.FechaRegistro,
        Categoria = p.Categoria is { } cat ? Mapear(cat) : null,
        Presentaciones = p.Presentaciones.Select(Mapear).ToList()
    };

    /// <summary>
    /// A field-for-field copy; the DTO and store names match here, unlike the Nombre/Descripcion
    /// and Nombre/NombreProducto renames above.
    /// </summary>
    private static PresentacionProducto Mapear(StorePresentacionProducto p) => new()
    {
        IdPresentacion = p.IdPresentacion,
        IdProducto = p.IdProducto,
        Descripcion = p.Descripcion,
        CodigoBarras = p.CodigoBarras,
        Unidades = p.Unidades,
        PrecioCompra = p.PrecioCompra,
        EsPrecioPorcentaje = p.EsPrecioPorcentaje,
        PorcentajeGanancia = p.PorcentajeGanancia,
        PrecioVentaFijo = p.PrecioVentaFijo,
        Estado = p.Estado
    };
}
