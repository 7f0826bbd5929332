/*
 * Wires Finanzas, Moneda and Compras onto one in-memory SQLite connection, each context with its
 * own migrations history table. It checks that a purchase with an initial payment produces two
 * financial entries, and that annulling the purchase voids only the purchase entry. The repository
 * is the EF adapter from ComprasServiceTests.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Compras.Data;
using ZenvaRa.Compras.Shared;
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Ports;
using ZenvaRa.Compras.Shared.Services;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Tests.Finanzas;

namespace ZenvaRa.Tests.Compras;

public class ComprasFinanzasTests
{
    [Fact]
    public async Task La_compra_y_su_pago_se_asientan_y_anular_revierte_solo_la_compra()
    {
        await using var conexion = new SqliteConnection("Data Source=:memory:");
        await conexion.OpenAsync();
        var services = new ServiceCollection();
        services.AddFinanzasData(o => o.UseSqlite(conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Finanzas")));
        services.AddFinanzas();
        MonedaBaseUsd.Registrar(services, conexion);
        services.AddComprasData(o => o.UseSqlite(conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Compras")));
        services.AddCompras();
        services.AddScoped<IComprasRepository, ComprasServiceTests.ComprasRepositorioEf>();
        await using var proveedor = services.BuildServiceProvider();
        using var scope = proveedor.CreateScope();
        // Moneda is migrated and seeded with the USD base before the other two contexts are
        // migrated. All three share the one database kept alive by the open connection.
        await MonedaBaseUsd.PrepararAsync(scope.ServiceProvider);
        await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().Database.MigrateAsync();
        await scope.ServiceProvider.GetRequiredService<ComprasDbContext>().Database.MigrateAsync();

        var servicio = scope.ServiceProvider.GetRequiredService<IComprasService>();
        var idCompra = await servicio.RegistrarCompraAsync(new RegistrarCompraDTO
        {
            NumeroFacturaProveedor = "F-1",
            IdProveedor = 1,
            IdUsuario = 1,
            Detalles = { new RegistrarDetalleCompraDTO { DescripcionItem = "Caja", CantidadPresentacion = 2, CostoUnitarioFactura = 50m } },
            PagoInicial = new RegistrarPagoCompraDTO { IdCuentaFinanciera = 1, Monto = 50m }
        });
        await servicio.AnularCompraAsync(idCompra, "Error de carga");

        var asientos = await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros.AsNoTracking().ToListAsync();
        var compra = Assert.Single(asientos, m => m.ModuloOrigen == ModuloOrigen.COMPRA);
        var pago = Assert.Single(asientos, m => m.ModuloOrigen == ModuloOrigen.PAGO_CREDITO);
        // 2 × 50 = 100 plus 16% tax gives 116, the same rate the order test shows (30 → 4.8).
        Assert.Equal(116m, compra.MontoTotal);
        Assert.False(compra.Estado);
        Assert.Equal(50m, pago.MontoTotal);
        // The payment entry keeps Estado true after the annulment, so the payment is not reversed
        // along with the purchase.
        Assert.True(pago.Estado);
    }
}
