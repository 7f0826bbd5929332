using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Catalogo.Shared;
using ZenvaRa.Catalogo.Shared.DTOs;
using ZenvaRa.Catalogo.Shared.Entities;
using ZenvaRa.Catalogo.Shared.Ports;
using ZenvaRa.Catalogo.Shared.Services;

namespace ZenvaRa.Tests.Catalogo;

public class CatalogoServiceTests
{
    private static ICatalogoService CrearServicio()
    {
        var services = new ServiceCollection();
        services.AddCatalogo();
        services.AddSingleton<ICatalogoRepository>(new FakeCatalogoRepository());
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<ICatalogoService>();
    }

    [Fact]
    public async Task Producto_calcula_el_precio_final_de_cada_presentacion_por_margen_o_fijo()
    {
        var catalogo = CrearServicio();
        var categoria = await catalogo.CrearCategoriaAsync(new CrearCategoriaDto { Nombre = "Bebidas" });

        var producto = await catalogo.CrearProductoAsync(new CrearProductoDto
        {
            Codigo = " ref-1 ",
            Nombre = "Refresco",
            IdCategoria = categoria.IdCategoria,
            Presentaciones = new List<CrearPresentacionDto>
            {
                new() { Descripcion = "Unidad", PrecioCompra = 10m, EsPrecioPorcentaje = true, PorcentajeGanancia = 15m },
                new() { Descripcion = "Caja", Unidades = 12, PrecioCompra = 100m, PorcentajeGanancia = 50m, PrecioVentaFijo = 129.999m }
            }
        });

        Assert.Equal("REF-1", producto.Codigo);
        Assert.Equal(new[] { 11.50m, 130.00m }, producto.Presentaciones.Select(p => p.PrecioVentaFinal));
        Assert.Equal(0m, producto.Presentaciones[1].PorcentajeGanancia);
    }

    [Fact]
    public async Task Producto_sin_presentaciones_o_codigo_repetido_se_rechaza_y_la_categoria_con_productos_no_se_borra()
    {
        var catalogo = CrearServicio();
        var categoria = await catalogo.CrearCategoriaAsync(new CrearCategoriaDto { Nombre = "Bebidas" });
        var unidad = new List<CrearPresentacionDto> { new() { Descripcion = "Unidad", PrecioVentaFijo = 1m } };

        await Assert.ThrowsAsync<ArgumentException>(() => catalogo.CrearProductoAsync(
            new CrearProductoDto { Codigo = "A", Nombre = "A", IdCategoria = categoria.IdCategoria }));
        await catalogo.CrearProductoAsync(new CrearProductoDto { Codigo = "A", Nombre = "A", IdCategoria = categoria.IdCategoria, Presentaciones = unidad });
        await Assert.ThrowsAsync<InvalidOperationException>(() => catalogo.CrearProductoAsync(
            new CrearProductoDto { Codigo = "a", Nombre = "B", IdCategoria = categoria.IdCategoria, Presentaciones = unidad }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => catalogo.EliminarCategoriaAsync(categoria.IdCategoria));
    }
}

/// <summary>Port kept in memory; the only implementation (OBBETIX StoreCatalogoRepository) needs the OBBETIX store.</summary>
internal sealed class FakeCatalogoRepository : ICatalogoRepository
{
    private readonly List<Categoria> _categorias = new();
    private readonly List<Producto> _productos = new();

    public Task<List<Categoria>> ObtenerCategoriasAsync(bool soloActivas, CancellationToken ct = default) =>
        Task.FromResult(_categorias.Where(c => !soloActivas || c.Estado).ToList());
    public Task<Categoria?> ObtenerCategoriaPorIdAsync(int id, CancellationToken ct = default) => Task.FromResult(_categorias.FirstOrDefault(c => c.IdCategoria == id));
    public Task<Categoria?> ObtenerCategoriaPorNombreAsync(string nombre, CancellationToken ct = default) => Task.FromResult(_categorias.FirstOrDefault(c => c.Nombre == nombre));
    public Task<Categoria> CrearCategoriaAsync(Categoria categoria, CancellationToken ct = default) { categoria.IdCategoria = _categorias.Count + 1; _categorias.Add(categoria); return Task.FromResult(categoria); }
    public Task ActualizarCategoriaAsync(Categoria categoria, CancellationToken ct = default) => Task.CompletedTask;
    public Task EliminarCategoriaAsync(int id, CancellationToken ct = default) { _categorias.RemoveAll(c => c.IdCategoria == id); return Task.CompletedTask; }
    public Task<bool> ExistenProductosEnCategoriaAsync(int idCategoria, CancellationToken ct = default) => Task.FromResult(_productos.Any(p => p.IdCategoria == idCategoria));
    public Task<List<Producto>> ObtenerProductosAsync(CatalogoFiltroDto filtro, CancellationToken ct = default) => Task.FromResult(_productos.ToList());
    public Task<Producto?> ObtenerProductoPorIdAsync(int id, CancellationToken ct = default) => Task.FromResult(_productos.FirstOrDefault(p => p.IdProducto == id));
    public Task<Producto?> ObtenerProductoPorCodigoAsync(string codigo, CancellationToken ct = default) => Task.FromResult(_productos.FirstOrDefault(p => p.Codigo == codigo));
    public Task<Producto> CrearProductoAsync(Producto producto, CancellationToken ct = default) { producto.IdProducto = _productos.Count + 1; _productos.Add(producto); return Task.FromResult(producto); }
    public Task ActualizarProductoAsync(Producto producto, CancellationToken ct = default) => Task.CompletedTask;
    public Task EliminarProductoAsync(int id, CancellationToken ct = default) { _productos.RemoveAll(p => p.IdProducto == id); return Task.CompletedTask; }
    public Task GuardarCambiosAsync(CancellationToken ct = default) => Task.CompletedTask;
}
