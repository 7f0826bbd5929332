/*
 * Exercises the catalog service over the host's StoreCatalogoRepository and a freshly migrated
 * in-memory store. One test traces how each presentation's final price is derived, and the other
 * checks the rejection rules for products and categories. Each test builds its own store.
 */
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.Desktop.Services.Catalogo;
using ZenvaRa.Catalogo.Shared;
using ZenvaRa.Catalogo.Shared.DTOs;
using ZenvaRa.Catalogo.Shared.Ports;
using ZenvaRa.Catalogo.Shared.Services;

using ZenvaRa.Tests.Caja;

namespace ZenvaRa.Tests.Catalogo;

public class CatalogoServiceTests
{
    /// <summary>
    /// Adds the catalog services and the host repository to the store's collection, which already
    /// holds StoreDbContext on the open connection, and resolves the service from a new scope.
    /// </summary>
    private static ICatalogoService CrearServicio(StoreEnMemoria store)
    {
        store.Servicios.AddCatalogo();
        store.Servicios.AddScoped<ICatalogoRepository, StoreCatalogoRepository>();
        return store.Servicios.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<ICatalogoService>();
    }

    [Fact]
    public async Task Producto_calcula_el_precio_final_de_cada_presentacion_por_margen_o_fijo()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        var catalogo = CrearServicio(store);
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

        var leido = await catalogo.ObtenerProductoPorIdAsync(producto.IdProducto);
        // The code " ref-1 " is expected back trimmed and upper-cased, with the category name
        // filled in from the category.
        Assert.Equal(("REF-1", "Bebidas"), (leido!.Codigo, leido.NombreCategoria));
        // Ordering by id puts the Unidad presentation first. Its price comes from the margin, 10 ×
        // (1 + 15/100) = 11.50, while Caja's fixed 129.999 is expected rounded to 130.00.
        Assert.Equal(new[] { 11.50m, 130.00m }, leido.Presentaciones.OrderBy(p => p.IdPresentacion).Select(p => p.PrecioVentaFinal));
        // With a fixed price the stored margin is expected to be 0, even though 50 was sent.
        Assert.Equal(0m, leido.Presentaciones.Single(p => p.Unidades == 12).PorcentajeGanancia);
    }

    [Fact]
    public async Task Producto_sin_presentaciones_o_codigo_repetido_se_rechaza_y_la_categoria_con_productos_no_se_borra()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        var catalogo = CrearServicio(store);
        var categoria = await catalogo.CrearCategoriaAsync(new CrearCategoriaDto { Nombre = "Bebidas" });
        var unidad = new List<CrearPresentacionDto> { new() { Descripcion = "Unidad", PrecioVentaFijo = 1m } };

        // A product with no presentations is rejected as an argument error.
        await Assert.ThrowsAsync<ArgumentException>(() => catalogo.CrearProductoAsync(
            new CrearProductoDto { Codigo = "A", Nombre = "A", IdCategoria = categoria.IdCategoria }));
        await catalogo.CrearProductoAsync(new CrearProductoDto { Codigo = "A", Nombre = "A", IdCategoria = categoria.IdCategoria, Presentaciones = unidad });
        // "a" differs from the stored "A" only in case, yet it counts as a repeated code.
        await Assert.ThrowsAsync<InvalidOperationException>(() => catalogo.CrearProductoAsync(
            new CrearProductoDto { Codigo = "a", Nombre = "B", IdCategoria = categoria.IdCategoria, Presentaciones = unidad }));
        // The category still holds product "A", so deleting it fails.
        await Assert.ThrowsAsync<InvalidOperationException>(() => catalogo.EliminarCategoriaAsync(categoria.IdCategoria));
    }
}
