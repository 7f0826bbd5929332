/*
 * Tests the Compras service with ComprasDbContext on an in-memory SQLite connection and a small EF
 * repository defined here. xUnit builds a new instance for each test. InitializeAsync therefore
 * gives each test its own migrated database, and DisposeAsync drops it with the connection. The
 * tests cover order creation with totals, converting an order into a purchase with landed cost,
 * and migrating StoreLogic's schema into the same database.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.StoreLogic.Data;
using ZenvaRa.Compras.Data;
using ZenvaRa.Compras.Shared;
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;
using ZenvaRa.Compras.Shared.Ports;
using ZenvaRa.Compras.Shared.Services;

namespace ZenvaRa.Tests.Compras;

public class ComprasServiceTests : IAsyncLifetime
{
    /// <summary>
    /// The in-memory database exists only while this connection stays open, so it is opened in
    /// InitializeAsync and closed last in DisposeAsync.
    /// </summary>
    private readonly SqliteConnection _conexion = new("Data Source=:memory:");
    private ServiceProvider _proveedor = null!;

    public async Task InitializeAsync()
    {
        await _conexion.OpenAsync();
        var services = new ServiceCollection();
        services.AddComprasData(o => o.UseSqlite(_conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Compras")));
        services.AddCompras();
        services.AddScoped<IComprasRepository, ComprasRepositorioEf>();
        _proveedor = services.BuildServiceProvider();
        using var scope = _proveedor.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ComprasDbContext>();
        await db.Database.MigrateAsync();
        // Fails if the model has changes that no migration captures; MigrateAsync alone would
        // succeed without them.
        Assert.False(db.Database.HasPendingModelChanges());
    }

    public async Task DisposeAsync()
    {
        // The provider is disposed first so its scoped contexts are released before the connection
        // they use is disposed.
        await _proveedor.DisposeAsync();
        await _conexion.DisposeAsync();
    }

    /// <summary>
    /// Two lines, 10 × 2.5 = 25 and 4 × 1.25 = 5, give a subtotal of 30. Both tests use this order.
    /// </summary>
    private static RegistrarOrdenCompraDTO Orden() => new()
    {
        IdProveedor = 5,
        IdUsuario = 1,
        Detalles =
        {
            new RegistrarDetalleOrdenDTO { DescripcionItem = "Tornillo", CantidadPedida = 10, CostoUnitarioPactado = 2.5m },
            new RegistrarDetalleOrdenDTO { DescripcionItem = "Tuerca", CantidadPedida = 4, CostoUnitarioPactado = 1.25m },
        }
    };

    [Fact]
    public async Task Crea_la_orden_con_sus_totales_y_la_lista_para_la_empresa()
    {
        long idOrden;
        // The writing scope is disposed before reading, so the read goes to the database through a
        // new context rather than to tracked entities.
        using (var scope = _proveedor.CreateScope())
            idOrden = await scope.ServiceProvider.GetRequiredService<IComprasService>().CrearOrdenCompraAsync(Orden());

        using var lectura = _proveedor.CreateScope();
        // ObtenerOrdenesAsync filters by company 1, and the DTO sets no company, so the order is
        // expected to land there.
        var orden = Assert.Single(await lectura.ServiceProvider.GetRequiredService<IComprasRepository>().ObtenerOrdenesAsync(1));
        Assert.Equal(idOrden, orden.IdOrdenCompra);
        Assert.Equal(EstadoOrdenCompra.BORRADOR, orden.Estado);
        Assert.Equal(30m, orden.Subtotal);
        // 16% of 30 = 4.8, and 30 + 4.8 = 34.8.
        Assert.Equal(4.8m, orden.MontoImpuesto);
        Assert.Equal(34.8m, orden.TotalEstimado);
        Assert.Equal(2, orden.Detalles.Count);
    }

    [Fact]
    public async Task Convertir_la_orden_registra_la_compra_con_costo_landed_y_cierra_la_orden()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IComprasService>();
        var idOrden = await servicio.CrearOrdenCompraAsync(Orden());

        // Tornillo is 2 × 12.5 = 25 and Tuerca is 1 × 75 = 75, a base of 100. The 5 exempt is left
        // out of the taxed amount.
        var idCompra = await servicio.ConvertirOrdenACompraAsync(idOrden, new RegistrarCompraDTO
        {
            NumeroFacturaProveedor = "F-100",
            IdProveedor = 5,
            IdUsuario = 1,
            MontoExento = 5m,
            Detalles =
            {
                new RegistrarDetalleCompraDTO { DescripcionItem = "Tornillo", CantidadPresentacion = 2, UnidadesPorPresentacion = 5, CostoUnitarioFactura = 12.5m },
                new RegistrarDetalleCompraDTO { DescripcionItem = "Tuerca", CantidadPresentacion = 1, UnidadesPorPresentacion = 4, CostoUnitarioFactura = 75m },
            },
            CostosAdicionales = { new RegistrarCostoAdicionalDTO { Concepto = "Flete", Monto = 10m } }
        });

        using var lectura = _proveedor.CreateScope();
        var db = lectura.ServiceProvider.GetRequiredService<ComprasDbContext>();
        var compra = await db.Compras.Include(c => c.Detalles).SingleAsync(c => c.IdCompra == idCompra);
        Assert.Equal(100m, compra.SubtotalBaseImponible);
        // 16% of (100 − 5) = 15.2. The total adds the 10 freight: 100 + 15.2 + 10 = 125.2.
        Assert.Equal(15.2m, compra.MontoImpuesto);
        Assert.Equal(125.2m, compra.GranTotalLanded);
        // Quantity is presentations times units per presentation: 2 × 5 = 10 and 1 × 4 = 4.
        Assert.Equal(new[] { 10, 4 }, compra.Detalles.OrderBy(d => d.IdDetalleCompra).Select(d => d.Cantidad));
        // The freight is split by value: 10 × 25/100 = 2.5, so (25 + 2.5) / 10 = 2.75 per screw.
        Assert.Equal(2.75m, compra.Detalles.Single(d => d.Cantidad == 10).CostoUnitarioRealLanded);

        var orden = await db.OrdenesCompra.SingleAsync();
        Assert.Equal(EstadoOrdenCompra.COMPLETADA, orden.Estado);
        // The order is closed and linked both ways: it points to the purchase, and the purchase
        // points back to it.
        Assert.Equal(idCompra, orden.IdCompraGenerada);
        Assert.Equal(idOrden, compra.IdOrdenCompraRef);
    }

    [Fact]
    public async Task Migra_en_el_mismo_archivo_que_las_tablas_de_compras_de_StoreLogic()
    {
        // StoreDbContext migrates with EF's default history table on the same connection after
        // Compras' migrations. Neither context may have migrations left, so both schemas must
        // coexist in one database.
        await using var store = new StoreDbContext(new DbContextOptionsBuilder<StoreDbContext>().UseSqlite(_conexion).Options);
        await store.Database.MigrateAsync();

        Assert.Empty(await store.Database.GetPendingMigrationsAsync());
        using var scope = _proveedor.CreateScope();
        Assert.Empty(await scope.ServiceProvider.GetRequiredService<ComprasDbContext>().Database.GetPendingMigrationsAsync());
    }

    /// <summary>EF adapter over ComprasDbContext for the test; the host's own adapter is StoreComprasRepository.</summary>
    internal sealed class ComprasRepositorioEf(ComprasDbContext db) : IComprasRepository
    {
        /// <summary>
        /// Adds and saves at once, so the returned compra carries the key the database assigned.
        /// </summary>
        public async Task<Compra> CrearCompraAsync(Compra compra, CancellationToken ct = default)
        {
            db.Compras.Add(compra);
            await db.SaveChangesAsync(ct);
            return compra;
        }

        public Task<Compra?> ObtenerCompraPorIdAsync(long idCompra, CancellationToken ct = default) =>
            db.Compras.Include(c => c.Detalles).Include(c => c.Pagos).FirstOrDefaultAsync(c => c.IdCompra == idCompra, ct);

        /// <summary>
        /// Only saves. The compra must already be tracked by this scoped context, as one read
        /// through ObtenerCompraPorIdAsync is, or its changes are not written.
        /// </summary>
        public Task ActualizarCompraAsync(Compra compra, CancellationToken ct = default) => db.SaveChangesAsync(ct);

        public Task<List<OrdenCompra>> ObtenerOrdenesAsync(long idEmpresa, CancellationToken ct = default) =>
            db.OrdenesCompra.Include(o => o.Detalles).Where(o => o.IdEmpresa == idEmpresa).ToListAsync(ct);

        public Task<OrdenCompra?> ObtenerOrdenPorIdAsync(long idOrden, CancellationToken ct = default) =>
            db.OrdenesCompra.Include(o => o.Detalles).FirstOrDefaultAsync(o => o.IdOrdenCompra == idOrden, ct);

        public async Task<OrdenCompra> CrearOrdenAsync(OrdenCompra orden, CancellationToken ct = default)
        {
            db.OrdenesCompra.Add(orden);
            await db.SaveChangesAsync(ct);
            return orden;
        }

        /// <summary>
        /// Follows the same rule as ActualizarCompraAsync, so the order must already be tracked.
        /// </summary>
        public Task ActualizarOrdenAsync(OrdenCompra orden, CancellationToken ct = default) => db.SaveChangesAsync(ct);

        public async Task<DevolucionCompra> CrearDevolucionAsync(DevolucionCompra devolucion, CancellationToken ct = default)
        {
            db.DevolucionesCompra.Add(devolucion);
            await db.SaveChangesAsync(ct);
            return devolucion;
        }

        public Task GuardarCambiosAsync(CancellationToken ct = default) => db.SaveChangesAsync(ct);

        /// <summary>
        /// These query views throw NotSupportedException in this adapter.
        /// </summary>
        public Task<ResultadoPaginadoComprasDTO> BuscarComprasAsync(FiltroComprasDTO filtro, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<List<VerComprasDetalleProductoDTO>> ObtenerDetalleProductosAsync(long idCompra, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<List<VerComprasDetalleCostoDTO>> ObtenerCostosCompraAsync(long idCompra, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<List<VerComprasDetallePagoDTO>> ObtenerPagosCompraAsync(long idCompra, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<List<VerComprasDetalleDevolucionDTO>> ObtenerDevolucionesCompraAsync(long idCompra, CancellationToken ct = default) => throw new NotSupportedException();
    }
}
