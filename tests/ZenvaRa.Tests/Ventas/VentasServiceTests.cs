using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Moneda.Data;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Moneda.Shared.Entities;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Ventas.Shared;
using ZenvaRa.Ventas.Shared.DTOs;
using ZenvaRa.Ventas.Shared.Entities;
using ZenvaRa.Ventas.Shared.Enums;
using ZenvaRa.Ventas.Shared.Ports;
using ZenvaRa.Ventas.Shared.Services;

namespace ZenvaRa.Tests.Ventas;

public class VentasServiceTests
{
    private static (IVentasService Servicio, FakeVentasRepository Repo) CrearServicio()
    {
        var repo = new FakeVentasRepository();
        var services = new ServiceCollection();
        services.AddVentas();
        services.AddSingleton<IVentasRepository>(repo);
        return (services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IVentasService>(), repo);
    }

    [Fact]
    public async Task Venta_en_otra_moneda_aplica_descuento_iva_y_abono_parcial()
    {
        var (ventas, repo) = CrearServicio();

        var id = await ventas.EmitirVentaAsync(new EmitirVentaDTO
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

        var venta = repo.Ventas.Single(v => v.IdVenta == id);
        Assert.Equal(48, venta.Detalles[0].Cantidad);
        Assert.Equal((200m, 20m, 32m, 232m, 5.80m), (venta.SubtotalBaseImponible, venta.TotalDescuento, venta.ImpuestoTotal, venta.TotalFinal, venta.TotalFinalMonedaBase));
        Assert.Equal((3.00m, 2.80m, EstadoCobroVenta.PARCIAL), (venta.MontoPagado, venta.MontoPendiente, venta.EstadoCobro));
    }

    [Fact]
    public async Task Venta_vacia_y_devolucion_de_mas_o_sobre_venta_anulada_se_rechazan()
    {
        var (ventas, repo) = CrearServicio();
        await Assert.ThrowsAsync<InvalidOperationException>(() => ventas.EmitirVentaAsync(new EmitirVentaDTO()));

        var id = await ventas.EmitirVentaAsync(new EmitirVentaDTO { Lineas = new() { new() { Descripcion = "A", PrecioUnitario = 1m } } });
        var detalle = repo.Ventas.Single().Detalles[0];
        detalle.IdDetalleVenta = 1;
        var devolverDos = new RegistrarDevolucionVentaDTO { IdVenta = id, ItemsADevolver = new() { new() { IdDetalleVentaOriginal = 1, CantidadADevolver = 2 } } };

        await Assert.ThrowsAsync<InvalidOperationException>(() => ventas.RegistrarDevolucionAsync(devolverDos));
        await ventas.AnularVentaAsync(id, "error de caja");
        devolverDos.ItemsADevolver[0].CantidadADevolver = 1;
        await Assert.ThrowsAsync<InvalidOperationException>(() => ventas.RegistrarDevolucionAsync(devolverDos));
    }
}

/// <summary>Port kept in memory; no implementation of IVentasRepository exists in the repository.</summary>
internal sealed class FakeVentasRepository : IVentasRepository
{
    public List<Venta> Ventas { get; } = new();

    public Task<Venta?> ObtenerVentaPorIdAsync(long idVenta, CancellationToken ct = default) => Task.FromResult(Ventas.FirstOrDefault(v => v.IdVenta == idVenta));
    public Task<Venta> CrearVentaAsync(Venta venta, CancellationToken ct = default) { venta.IdVenta = Ventas.Count + 1; Ventas.Add(venta); return Task.FromResult(venta); }
    public Task ActualizarVentaAsync(Venta venta, CancellationToken ct = default) => Task.CompletedTask;
    public Task<DevolucionVenta> CrearDevolucionAsync(DevolucionVenta devolucion, CancellationToken ct = default) => Task.FromResult(devolucion);
    public Task<CotizacionVenta?> ObtenerCotizacionPorIdAsync(long idCotizacion, CancellationToken ct = default) => Task.FromResult<CotizacionVenta?>(null);
    public Task GuardarCambiosAsync(CancellationToken ct = default) => Task.CompletedTask;
    public Task<ResultadoPaginadoVentasDTO> BuscarVentasAsync(FiltroVentasDTO filtro, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<List<CotizacionVenta>> ObtenerCotizacionesAsync(long idEmpresa, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<CotizacionVenta> CrearCotizacionAsync(CotizacionVenta cotizacion, CancellationToken ct = default) => throw new NotSupportedException();
    public Task ActualizarCotizacionAsync(CotizacionVenta cotizacion, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<List<VerVentasDetalleProductoDTO>> ObtenerDetalleProductosAsync(long idVenta, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<List<VerVentasDetalleCobroDTO>> ObtenerCobrosVentaAsync(long idVenta, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<List<VerVentasDetalleDevolucionDTO>> ObtenerDevolucionesVentaAsync(long idVenta, CancellationToken ct = default) => throw new NotSupportedException();
}

public class VentasFinanzasTests : IAsyncLifetime
{
    private readonly SqliteConnection _conexion = new("Data Source=:memory:");
    private readonly FakeVentasRepository _repo = new();
    private ServiceProvider _proveedor = null!;

    public async Task InitializeAsync()
    {
        await _conexion.OpenAsync();
        var services = new ServiceCollection();
        services.AddFinanzasData(o => o.UseSqlite(_conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Finanzas")));
        services.AddFinanzas();
        services.AddMonedaData(o => o.UseSqlite(_conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Moneda")));
        services.AddMoneda();
        services.AddVentas();
        services.AddSingleton<IVentasRepository>(_repo);
        _proveedor = services.BuildServiceProvider();
        using var scope = _proveedor.CreateScope();
        var monedas = scope.ServiceProvider.GetRequiredService<MonedaDbContext>();
        await monedas.Database.MigrateAsync();
        monedas.Monedas.Add(new Divisa { Codigo = "USD", Nombre = "Dólar", EsMonedaBase = true, TasaCambio = 1m });
        await monedas.SaveChangesAsync();
        await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().Database.MigrateAsync();
    }

    public async Task DisposeAsync()
    {
        await _proveedor.DisposeAsync();
        await _conexion.DisposeAsync();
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
        var venta = _repo.Ventas.Single();
        Assert.NotNull(venta.IdMovimientoFinanzas);
        Assert.NotNull(venta.IdMovimientoCostoVentas);

        await ventas.AnularVentaAsync(id, "error");
        var movimientos = await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().Set<MovimientoFinanciero>().AsNoTracking().ToListAsync();
        Assert.Equal(2, movimientos.Count);
        Assert.All(movimientos, m => Assert.False(m.Estado));
    }
}
