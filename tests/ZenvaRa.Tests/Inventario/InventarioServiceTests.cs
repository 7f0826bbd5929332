/*
 * Tests losses registered through the inventory service over the host's StoreInventarioRepository
 * and StoreDbContext. It covers stock deducted on registration and returned on annulment, a failed
 * loss rolled back without blocking the next one, and input rejection. Each test seeds a fresh
 * store with one user and products A and B at stock 10. In an empty database these get ids 1 and
 * 2.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.Desktop.Services.Inventario;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Seguridad;
using ZenvaRa.Inventario.Shared;
using ZenvaRa.Inventario.Shared.DTOs;
using ZenvaRa.Inventario.Shared.Ports;
using ZenvaRa.Inventario.Shared.Services;
using ZenvaRa.Tests.Caja;

namespace ZenvaRa.Tests.Inventario;

public class InventarioServiceTests
{
    /// <summary>
    /// Adds the inventory services to the store's collection and returns a scope that the caller
    /// disposes. The StoreDbContext resolved from it is that scope's single instance.
    /// </summary>
    private static IServiceScope CrearAmbito(StoreEnMemoria store)
    {
        store.Servicios.AddInventario();
        store.Servicios.AddScoped<IInventarioRepository, StoreInventarioRepository>();
        return store.Servicios.BuildServiceProvider().CreateScope();
    }

    // A user and two products with stock, as the OBBETIX store holds them.
    private static Task<StoreEnMemoria> CrearStoreAsync() => StoreEnMemoria.CrearAsync(async db =>
    {
        db.Usuarios.Add(new Usuario { Documento = "1", NombreCompleto = "Admin", Contrasena = "x", Rol = new Rol { Descripcion = "Admin" } });
        var categoria = new Categoria { Descripcion = "General" };
        db.Productos.AddRange(
            new Producto { Codigo = "A", NombreProducto = "A", Categoria = categoria, StockActual = 10 },
            new Producto { Codigo = "B", NombreProducto = "B", Categoria = categoria, StockActual = 10 });
        await db.SaveChangesAsync();
    });

    [Fact]
    public async Task Perdida_suma_sus_lineas_descuenta_stock_y_al_anularse_lo_devuelve()
    {
        await using var store = await CrearStoreAsync();
        using var ambito = CrearAmbito(store);
        var inventario = ambito.ServiceProvider.GetRequiredService<IInventarioService>();
        var db = ambito.ServiceProvider.GetRequiredService<StoreDbContext>();

        var perdida = await inventario.RegistrarPerdidaAsync(new RegistrarPerdidaDto
        {
            IdUsuario = 1,
            Motivo = " Vencidos ",
            Detalles = new List<DetallePerdidaInputDto>
            {
                new() { IdProducto = 1, Cantidad = 3, CostoUnitario = 0.335m },
                new() { IdProducto = 2, Cantidad = 2, CostoUnitario = 5m }
            }
        });

        // The motive is trimmed, and 3 + 2 = 5 articles. The cost is 3 × 0.335 + 2 × 5 = 11.005,
        // expected as 11.01.
        Assert.Equal(("Vencidos", 5, 11.01m), (perdida.Motivo, perdida.TotalArticulosPerdidos, perdida.CostoTotalEstimado));
        // AsNoTracking reads the stock from the database: 10 − 3 = 7 and 10 − 2 = 8.
        Assert.Equal(new[] { 7, 8 }, await db.Productos.AsNoTracking().OrderBy(p => p.IdProducto).Select(p => p.StockActual).ToArrayAsync());

        Assert.False((await inventario.AnularPerdidaAsync(perdida.IdPerdida)).Estado);
        Assert.Equal(new[] { 10, 10 }, await db.Productos.AsNoTracking().OrderBy(p => p.IdProducto).Select(p => p.StockActual).ToArrayAsync());
        // An annulled loss is expected to be left out of a listing with the default filter.
        Assert.Empty(await inventario.ObtenerPerdidasAsync(new FiltroPerdidasDto()));
    }

    [Fact]
    public async Task Perdida_que_falla_a_medias_no_estorba_a_la_siguiente()
    {
        await using var store = await CrearStoreAsync();
        using var ambito = CrearAmbito(store);
        var inventario = ambito.ServiceProvider.GetRequiredService<IInventarioService>();
        var db = ambito.ServiceProvider.GetRequiredService<StoreDbContext>();

        // La segunda linea apunta a un producto que ya no existe: la perdida entera se deshace.
        await Assert.ThrowsAsync<DbUpdateException>(() => inventario.RegistrarPerdidaAsync(new RegistrarPerdidaDto
        {
            IdUsuario = 1,
            Motivo = "Rotura",
            Detalles = new() { new() { IdProducto = 1, Cantidad = 3 }, new() { IdProducto = 99, Cantidad = 1 } }
        }));
        // The same scope, and so the same StoreDbContext, is reused. This second loss must save
        // without the failed one's changes.
        await inventario.RegistrarPerdidaAsync(new RegistrarPerdidaDto
        {
            IdUsuario = 1,
            Motivo = "Vencidos",
            Detalles = new() { new() { IdProducto = 2, Cantidad = 2 } }
        });

        // Product 1 stays at 10 because the failed loss was undone, while product 2 drops by 2.
        Assert.Equal(new[] { 10, 8 }, await db.Productos.AsNoTracking().OrderBy(p => p.IdProducto).Select(p => p.StockActual).ToArrayAsync());
        Assert.Equal("Vencidos", Assert.Single(await inventario.ObtenerPerdidasAsync(new FiltroPerdidasDto())).Motivo);
    }

    [Fact]
    public async Task Perdida_sin_motivo_o_con_cantidad_cero_se_rechaza()
    {
        await using var store = await CrearStoreAsync();
        using var ambito = CrearAmbito(store);
        var inventario = ambito.ServiceProvider.GetRequiredService<IInventarioService>();
        var linea = new DetallePerdidaInputDto { IdProducto = 1, Cantidad = 1 };

        // A motive made only of spaces counts as missing.
        await Assert.ThrowsAsync<ArgumentException>(() => inventario.RegistrarPerdidaAsync(
            new RegistrarPerdidaDto { IdUsuario = 1, Motivo = " ", Detalles = new() { linea } }));
        // One zero-quantity line rejects the whole loss, even beside a valid line.
        await Assert.ThrowsAsync<ArgumentException>(() => inventario.RegistrarPerdidaAsync(
            new RegistrarPerdidaDto { IdUsuario = 1, Motivo = "Rotura", Detalles = new() { linea, new() { IdProducto = 2, Cantidad = 0 } } }));
    }
}
