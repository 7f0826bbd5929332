/*
 * Exercises the sale service over one SQLite file shared by the store, finance and currency
 * modules, each migrating with its own history table. One provider per test instance is built in
 * the constructor. Each test creates scopes, initializes all three databases, seeds a USD base
 * currency and inserts sales directly through the store context. The first test voids a paid sale
 * and checks stock, sale state and finance entries from a fresh scope. The second searches for
 * credit and overdue sales and checks their order and the totals computed for the filter.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Data.Initialization;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.StoreLogic.Services.Comercial;
using OBBETIX.StoreLogic.Services.Finanzas;
using ZenvaRa.Data.Core;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.Moneda.Data;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Moneda.Shared.Entities;

namespace ZenvaRa.Tests.StoreLogic;

public class VentaServiceTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "storelogic_" + Guid.NewGuid().ToString("N"));
    private readonly string _dbPath;
    private readonly ServiceProvider _sp;

    public VentaServiceTests()
    {
        Directory.CreateDirectory(_dir);
        _dbPath = Path.Combine(_dir, "ObbetixLocal.db");

        // Registro como en MauiProgram: un solo archivo SQLite con un historial por módulo.
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddZenvaRaDataCore();
        services.AddDbContext<StoreDbContext>(o => o.UseSqlite($"Data Source={_dbPath}"));
        services.AddScoped<IStoreDbInitializer, StoreDbInitializer>();
        // Separate history table names let the finance and currency migrations record themselves
        // in the same file without mixing with the store module's history.
        services.AddFinanzasData(o => o.UseSqlite($"Data Source={_dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Finanzas")));
        services.AddFinanzas();
        services.AddMonedaData(o => o.UseSqlite($"Data Source={_dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Moneda")));
        services.AddMoneda();
        services.AddScoped<IFinanzasModuleGateway, FinanzasModuleGateway>();
        services.AddScoped<IMovimientoFinancieroService, MovimientoFinancieroService>();
        services.AddScoped<IVentaService, VentaService>();
        _sp = services.BuildServiceProvider();
    }

    public void Dispose()
    {
        _sp.Dispose();
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(_dir, true); } catch { }
    }

    private async Task InicializarBaseAsync(IServiceProvider sp)
    {
        await sp.GetRequiredService<IStoreDbInitializer>().InitializeAsync(_dbPath);
        await sp.GetRequiredService<FinanzasDbContext>().Database.MigrateAsync();
        var moneda = sp.GetRequiredService<MonedaDbContext>();
        await moneda.Database.MigrateAsync();
        // USD is the base currency at rate 1, so the cash collection of 30 USD later reads as 30
        // in base amount.
        moneda.Monedas.Add(new Divisa { IdMoneda = 1, Codigo = "USD", Nombre = "Dólar", Simbolo = "$", EsMonedaBase = true, TasaCambio = 1m, Decimales = 2, Estado = true });
        await moneda.SaveChangesAsync();
    }

    private async Task<int> PrepararVentaCobradaAsync()
    {
        using var scope = _sp.CreateScope();
        var sp = scope.ServiceProvider;
        await InicializarBaseAsync(sp);

        var db = sp.GetRequiredService<StoreDbContext>();
        var usuario = new Usuario { Documento = "1", NombreCompleto = "Cajero", Contrasena = "x", Rol = new Rol { Descripcion = "Administrador" } };
        // Stock starts at 7 and the sale takes 3 units, so voiding is expected to bring it to 10.
        var producto = new Producto { Codigo = "P1", NombreProducto = "Arroz", StockActual = 7, Categoria = new Categoria { Descripcion = "Abarrotes" } };
        var venta = new Venta
        {
            Usuario = usuario, TipoDocumento = "Ticket", NumeroComprobante = "TK-1",
            Subtotal = 30, TotalFinal = 30, MontoPagado = 30, EstadoPago = "PAGADO", Estado = "COMPLETADA",
            Detalles = { new DetalleVenta { Producto = producto, CantidadPresentacion = 3, Cantidad = 3, PrecioUnitario = 10, Subtotal = 30 } }
        };
        db.Ventas.Add(venta);
        await db.SaveChangesAsync();

        // Cobro en efectivo (forma de pago 1 sembrada por Finanzas), como lo registra el POS.
        await sp.GetRequiredService<IMovimientoFinancieroService>().RegistrarMovimientoAsync(
            new MovimientoFinanciero { IdUsuario = usuario.IdUsuario, TipoMovimiento = "INGRESO", ModuloOrigen = "VENTA", ReferenciaId = venta.IdVenta, Descripcion = "Venta TK-1" },
            new[] { new DetalleMovimiento { IdFormaPago = 1, Monto = 30, Moneda = "USD" } });
        // The collection is tied to the sale through ModuloOrigen VENTA and the sale id, which is
        // how its finance entries are found later.
        return venta.IdVenta;
    }

    [Fact]
    public async Task AnularVenta_DevuelveStockEnUnidadesBaseYAnulaElCobro()
    {
        int idVenta = await PrepararVentaCobradaAsync();

        using (var scope = _sp.CreateScope())
        {
            var ventas = scope.ServiceProvider.GetRequiredService<IVentaService>();
            var cobros = await ventas.ObtenerCobrosVentaAsync(idVenta);
            // Exactly one collection is expected, worth 30 in base currency.
            Assert.Equal(30m, Assert.Single(cobros).MontoBase);

            await ventas.AnularVentaAsync(idVenta, "Error de digitación");
            // Voiding is one-way: a second call on a sale that is already voided is expected to
            // fail with InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => ventas.AnularVentaAsync(idVenta, "otra vez"));
        }

        // A new scope gives a fresh context, so state is read from the database rather than from
        // entities the service tracked.
        using (var scope = _sp.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<StoreDbContext>();
            var venta = await db.Ventas.SingleAsync(v => v.IdVenta == idVenta);
            Assert.Equal("ANULADA", venta.Estado);
            // The 3 base units returned to the starting 7 give 10.
            Assert.Equal(10, (await db.Productos.SingleAsync()).StockActual);

            var gateway = scope.ServiceProvider.GetRequiredService<IFinanzasModuleGateway>();
            var asientos = await gateway.ObtenerPorOrigenesAsync(ZenvaRa.Finanzas.Shared.Enums.ModuloOrigen.VENTA, idVenta);
            // Every finance entry from this sale's origin is expected to be inactive after the
            // void.
            Assert.All(asientos, a => Assert.False(a.Estado));
        }
    }

    [Fact]
    public async Task BuscarVentas_CreditosYVencidosConTotalesDelFiltro()
    {
        using var scope = _sp.CreateScope();
        var sp = scope.ServiceProvider;
        await InicializarBaseAsync(sp);
        var db = sp.GetRequiredService<StoreDbContext>();
        var usuario = new Usuario { Documento = "1", NombreCompleto = "Cajero", Contrasena = "x", Rol = new Rol { Descripcion = "Administrador" } };
        // The sale time is today plus as many hours as the number after "TK-", so TK-3 is the
        // latest and TK-1 the earliest. The pending amount is total minus paid.
        Venta Nueva(string num, decimal total, decimal pagado, string estadoPago, DateTime? vence) => new()
        {
            Usuario = usuario, TipoDocumento = "Ticket", NumeroComprobante = num, TotalFinal = total,
            FechaVenta = DateTime.Today.AddHours(int.Parse(num[3..])),
            MontoPagado = pagado, MontoPendiente = total - pagado, EstadoPago = estadoPago, FechaVencimiento = vence
        };
        // TK-1 is fully paid with no due date, TK-2 owes 50 and fell due two days ago, and TK-3
        // owes 40 and is due in three days.
        db.Ventas.AddRange(
            Nueva("TK-1", 50, 50, "PAGADO", null),
            Nueva("TK-2", 80, 30, "PARCIAL", DateTime.Today.AddDays(-2)),
            Nueva("TK-3", 40, 0, "PENDIENTE", DateTime.Today.AddDays(3)));
        await db.SaveChangesAsync();

        var ventas = sp.GetRequiredService<IVentaService>();
        var creditos = await ventas.BuscarVentasAsync(new() { TipoVenta = "CREDITO" });
        var vencidos = await ventas.BuscarVentasAsync(new() { FiltroVencimiento = "VENCIDOS" });

        // Credit results are expected newest first and without the paid TK-1.
        Assert.Equal(new[] { "TK-3", "TK-2" }, creditos.Items.Select(v => v.NumeroComprobante));
        // The pending total is 50 + 40 = 90, and only TK-2 counts as overdue.
        Assert.Equal(90m, creditos.Totales.TotalPendiente);
        Assert.Equal(1, creditos.Totales.TotalCreditosVencidos);
        // Ordered by number, TK-2 is past due and TK-3 is still ahead.
        Assert.Equal(new[] { "VENCIDO", "POR_VENCER" }, creditos.Items.OrderBy(v => v.NumeroComprobante).Select(v => v.EstadoVencimiento));
        Assert.Equal("TK-2", Assert.Single(vencidos.Items).NumeroComprobante);
    }
}
