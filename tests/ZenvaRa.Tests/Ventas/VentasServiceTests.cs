/*
 * Tests the sales module on its own, and also together with finance. VentasServiceTests gives each
 * test instance a fresh temporary SQLite file, migrates it and checks that the model has no
 * pending changes. It then exercises sale totals in another currency, partial payment, returns,
 * quotes and the rejection rules. VentasFinanzasTests reuses the shared-connection base to check
 * that credit sales, annulments and returns post, void or reverse the matching journal entries.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Tests.Finanzas;
using ZenvaRa.Ventas.Data;
using ZenvaRa.Ventas.Shared;
using ZenvaRa.Ventas.Shared.DTOs;
using ZenvaRa.Ventas.Shared.Enums;
using ZenvaRa.Ventas.Shared.Ports;
using ZenvaRa.Ventas.Shared.Services;

namespace ZenvaRa.Tests.Ventas;

/// <summary>AddVentas over AddVentasData on a SQLite file migrated as the sibling modules are.</summary>
public class VentasServiceTests : IAsyncLifetime
{
    /// <summary>
    /// A new file name per instance; since xUnit builds a fresh class instance for each test, every
    /// test starts on an empty database.
    /// </summary>
    private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"ventas_{Guid.NewGuid():N}.db");
    private ServiceProvider _proveedor = null!;

    public async Task InitializeAsync()
    {
        var services = new ServiceCollection();
        services.AddVentasData(o => o.UseSqlite($"Data Source={_dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Ventas")));
        services.AddVentas();
        _proveedor = services.BuildServiceProvider();
        using var scope = _proveedor.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<VentasDbContext>();
        await db.Database.MigrateAsync();
        // Fails the test setup if the entity model has changed without a matching migration.
        Assert.False(db.Database.HasPendingModelChanges());
    }

    public async Task DisposeAsync()
    {
        await _proveedor.DisposeAsync();
        // Pooled SQLite connections keep the file open, so the pools are cleared before the file
        // is deleted.
        SqliteConnection.ClearAllPools();
        File.Delete(_dbPath);
    }

    [Fact]
    public async Task Venta_en_otra_moneda_aplica_descuento_iva_y_abono_parcial_y_admite_devolucion()
    {
        long id;
        // The sale is issued in its own scope so that the checks below read the stored data
        // through a fresh context rather than entities already tracked.
        using (var emision = _proveedor.CreateScope())
        {
            id = await emision.ServiceProvider.GetRequiredService<IVentasService>().EmitirVentaAsync(new EmitirVentaDTO
            {
                MonedaCodigo = "VES",
                TasaCambio = 40m,
                Lineas = new List<VentaCartLineDTO>
                {
                    new() { Descripcion = "Caja x24", CantidadPresentacion = 2, UnidadesPorPresentacion = 24, PrecioUnitario = 100m, PorcentajeDescuento = 10m },
                    new() { Descripcion = "Instalación", EsServicio = true, PrecioUnitario = 20m }
                },
                Pagos = new List<VentaPagoInlineDTO> { new() { Monto = 120m, Moneda = "VES", TasaCambio = 40m } }
            });
        }

        using var scope = _proveedor.CreateScope();
        var ventas = scope.ServiceProvider.GetRequiredService<IVentasService>();
        var repo = scope.ServiceProvider.GetRequiredService<IVentasRepository>();
        var venta = (await repo.ObtenerVentaPorIdAsync(id))!;
        var caja = venta.Detalles.Single(d => !d.EsServicio);
        // Two presentations of 24 units each are stored as 48 units on the product line.
        Assert.Equal((2, 48), (venta.Detalles.Count, caja.Cantidad));
        // Gross 2 × 100 + 20 = 220 less a 10% discount on the boxes (20) gives 200 taxable; the 32
        // tax is 16% of that, the total is 232, and 232 / 40 = 5.80 in base currency.
        Assert.Equal((200m, 20m, 32m, 232m, 5.80m), (venta.SubtotalBaseImponible, venta.TotalDescuento, venta.ImpuestoTotal, venta.TotalFinal, venta.TotalFinalMonedaBase));
        // 120 VES at a rate of 40 is 3.00 in base currency, which leaves 5.80 − 3.00 = 2.80 owed
        // and the sale partially collected.
        Assert.Equal((3.00m, 2.80m, EstadoCobroVenta.PARCIAL), (venta.MontoPagado, venta.MontoPendiente, venta.EstadoCobro));
        Assert.Equal(id, Assert.Single((await ventas.BuscarVentasAsync(new FiltroVentasDTO { SoloConSaldoPendiente = true })).Items).IdVenta);

        await ventas.RegistrarDevolucionAsync(new RegistrarDevolucionVentaDTO
        {
            IdVenta = id, Motivo = "Dañada", ItemsADevolver = new() { new() { IdDetalleVentaOriginal = caja.IdDetalleVenta, CantidadADevolver = 12 } }
        });
        // Returning 12 of 48 units reverses a quarter of the line's discounted net 180, which is
        // 45, with no tax.
        Assert.Equal(45m, Assert.Single(await repo.ObtenerDevolucionesVentaAsync(id)).MontoTotalReversado);
        // Of the 48 units, 12 are back; a second return of all 48 is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => ventas.RegistrarDevolucionAsync(new RegistrarDevolucionVentaDTO
        {
            IdVenta = id, ItemsADevolver = new() { new() { IdDetalleVentaOriginal = caja.IdDetalleVenta, CantidadADevolver = 48 } }
        }));
    }

    [Fact]
    public async Task Cotizacion_se_crea_y_se_lista_con_sus_lineas()
    {
        using var scope = _proveedor.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IVentasService>().CrearCotizacionAsync(
            new RegistrarCotizacionVentaDTO { Lineas = new() { new() { Descripcion = "A", CantidadPresentacion = 3, PrecioUnitario = 10m } } });

        var cotizacion = Assert.Single(await scope.ServiceProvider.GetRequiredService<IVentasRepository>().ObtenerCotizacionesAsync(1));
        // 3 × 10 = 30 plus 16% gives 34.80; one unit per presentation gives 3 units.
        Assert.Equal((EstadoCotizacionVenta.PENDIENTE, 34.80m, 3), (cotizacion.Estado, cotizacion.TotalFinal, Assert.Single(cotizacion.Detalles).CantidadUnidades));
    }

    [Fact]
    public async Task Una_cotizacion_procesada_no_se_convierte_en_otra_venta()
    {
        using var scope = _proveedor.CreateScope();
        var ventas = scope.ServiceProvider.GetRequiredService<IVentasService>();
        var idCotizacion = await ventas.CrearCotizacionAsync(
            new RegistrarCotizacionVentaDTO { Lineas = new() { new() { Descripcion = "A", PrecioUnitario = 10m } } });
        // A local function builds a new DTO for each call, so the second conversion does not reuse
        // an instance the first one may have changed.
        EmitirVentaDTO Venta() => new() { Lineas = new() { new() { Descripcion = "A", PrecioUnitario = 10m } } };

        var idVenta = await ventas.ConvertirCotizacionAVentaAsync(idCotizacion, Venta());
        // The quote is already PROCESADA, so a second conversion must fail and must not create
        // another sale, as the single listed sale below confirms.
        await Assert.ThrowsAsync<InvalidOperationException>(() => ventas.ConvertirCotizacionAVentaAsync(idCotizacion, Venta()));

        var cotizacion = await scope.ServiceProvider.GetRequiredService<IVentasRepository>().ObtenerCotizacionPorIdAsync(idCotizacion);
        Assert.Equal((EstadoCotizacionVenta.PROCESADA, idVenta), (cotizacion!.Estado, cotizacion.IdVentaGenerada));
        Assert.Single((await ventas.BuscarVentasAsync(new FiltroVentasDTO())).Items);
    }

    [Fact]
    public async Task Venta_vacia_y_devolucion_de_mas_o_sobre_venta_anulada_se_rechazan()
    {
        using var scope = _proveedor.CreateScope();
        var ventas = scope.ServiceProvider.GetRequiredService<IVentasService>();
        await Assert.ThrowsAsync<InvalidOperationException>(() => ventas.EmitirVentaAsync(new EmitirVentaDTO()));

        // A line with no quantity set is stored with one unit, so returning 2 exceeds it.
        var id = await ventas.EmitirVentaAsync(new EmitirVentaDTO { Lineas = new() { new() { Descripcion = "A", PrecioUnitario = 1m } } });
        var idDetalle = Assert.Single(await scope.ServiceProvider.GetRequiredService<IVentasRepository>().ObtenerDetalleProductosAsync(id)).IdDetalleVenta;
        var devolverDos = new RegistrarDevolucionVentaDTO { IdVenta = id, ItemsADevolver = new() { new() { IdDetalleVentaOriginal = idDetalle, CantidadADevolver = 2 } } };

        await Assert.ThrowsAsync<InvalidOperationException>(() => ventas.RegistrarDevolucionAsync(devolverDos));
        await ventas.AnularVentaAsync(id, "error de caja");
        // The same DTO is reused with a quantity that would fit, so the only reason left for
        // refusal is the annulled sale.
        devolverDos.ItemsADevolver[0].CantidadADevolver = 1;
        await Assert.ThrowsAsync<InvalidOperationException>(() => ventas.RegistrarDevolucionAsync(devolverDos));
    }
}

public class VentasFinanzasTests : ModuloSobreFinanzas<VentasDbContext>
{
    protected override void RegistrarModulo(IServiceCollection services, SqliteConnection conexion)
    {
        services.AddVentasData(o => o.UseSqlite(conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Ventas")));
        services.AddVentas();
    }

    [Fact]
    public async Task Venta_a_credito_asienta_venta_y_costo_y_al_anularse_los_anula()
    {
        using var scope = _proveedor.CreateScope();
        var ventas = scope.ServiceProvider.GetRequiredService<IVentasService>();
        var id = await ventas.EmitirVentaAsync(new EmitirVentaDTO
        {
            CondicionVenta = CondicionVenta.CREDITO,
            Lineas = new() { new() { Descripcion = "A", CantidadPresentacion = 2, PrecioUnitario = 10m, CostoUnitarioEstimado = 4m } }
        });
        var venta = (await scope.ServiceProvider.GetRequiredService<IVentasRepository>().ObtenerVentaPorIdAsync(id))!;
        Assert.NotNull(venta.IdMovimientoFinanzas);
        Assert.NotNull(venta.IdMovimientoCostoVentas);

        await ventas.AnularVentaAsync(id, "error");
        // Exactly two journal entries, the sale and its cost of goods, must exist, and annulment
        // must leave both inactive.
        var movimientos = await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().Set<MovimientoFinanciero>().AsNoTracking().ToListAsync();
        Assert.Equal(2, movimientos.Count);
        Assert.All(movimientos, m => Assert.False(m.Estado));
    }

    [Fact]
    public async Task Devolucion_de_mercancia_reversa_su_costo_de_venta()
    {
        using var scope = _proveedor.CreateScope();
        var ventas = scope.ServiceProvider.GetRequiredService<IVentasService>();
        var id = await ventas.EmitirVentaAsync(new EmitirVentaDTO
        {
            Lineas = new() { new() { Descripcion = "A", CantidadPresentacion = 2, PrecioUnitario = 10m, CostoUnitarioEstimado = 4m } }
        });
        var venta = (await scope.ServiceProvider.GetRequiredService<IVentasRepository>().ObtenerVentaPorIdAsync(id))!;

        await ventas.RegistrarDevolucionAsync(new RegistrarDevolucionVentaDTO
        {
            IdVenta = id, ItemsADevolver = new() { new() { IdDetalleVentaOriginal = venta.Detalles.Single().IdDetalleVenta, CantidadADevolver = 1 } }
        });

        var finanzas = scope.ServiceProvider.GetRequiredService<FinanzasDbContext>();
        var costo = await finanzas.Set<MovimientoFinanciero>().Include(m => m.Detalles).AsNoTracking().SingleAsync(m => m.IdMovimiento == venta.IdMovimientoCostoVentas);
        // The cost account is found from the debit line of the sale's cost entry, and all of its
        // lines in the ledger are then totalled.
        var cuentaCosto = costo.Detalles.Single(d => d.TipoLinea == TipoLineaContable.DEBE).IdCuentaFinanciera;
        var lineas = await finanzas.Set<DetalleMovimiento>().AsNoTracking().Where(d => d.IdCuentaFinanciera == cuentaCosto).ToListAsync();
        // Cost at sale is 2 × 4 = 8 debited; returning one unit credits 4 back to the same
        // account.
        Assert.Equal((8m, 4m), (lineas.Where(d => d.TipoLinea == TipoLineaContable.DEBE).Sum(d => d.Monto), lineas.Where(d => d.TipoLinea == TipoLineaContable.HABER).Sum(d => d.Monto)));
    }
}
