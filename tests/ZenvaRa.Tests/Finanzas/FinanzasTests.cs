/*
 * Tests the financial movement service on the Finanzas and Moneda setup from ModuloSobreFinanzas,
 * with FinanzasDbContext as the module context. Asiento builds a two-line sale entry for origin
 * VENTA 7 that debits account 1 and credits account 8. The entry balances only when both amounts
 * match. The tests cover the balance check, voiding every entry of one origin, and the entry
 * generated from a cash-sale event with tax.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;

namespace ZenvaRa.Tests.Finanzas;

public class FinanzasTests : ModuloSobreFinanzas<FinanzasDbContext>
{
    private static MovimientoFinanciero Asiento(decimal debe, decimal haber) => new()
    {
        IdUsuario = 1, Fecha = DateTime.UtcNow, ModuloOrigen = ModuloOrigen.VENTA, ReferenciaId = 7, Descripcion = "Venta",
        Detalles =
        {
            new DetalleMovimiento { TipoLinea = TipoLineaContable.DEBE, IdCuentaFinanciera = 1, IdFormaPago = 1, Moneda = "USD", Monto = debe, TasaCambio = 1m },
            new DetalleMovimiento { TipoLinea = TipoLineaContable.HABER, IdCuentaFinanciera = 8, IdFormaPago = 1, Moneda = "USD", Monto = haber, TasaCambio = 1m },
        }
    };

    [Fact]
    public async Task Registra_asiento_cuadrado_y_rechaza_el_descuadrado()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IMovimientoFinancieroService>();

        var creado = await servicio.RegistrarAsync(Asiento(100m, 100m));
        // A debit of 100 against a credit of 90 is unbalanced and rejected, so only the first
        // entry is stored.
        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.RegistrarAsync(Asiento(100m, 90m)));

        var db = scope.ServiceProvider.GetRequiredService<FinanzasDbContext>();
        var guardado = await db.MovimientosFinancieros.Include(m => m.Detalles).SingleAsync();
        Assert.Equal(creado.IdMovimiento, guardado.IdMovimiento);
        Assert.Equal(100m, guardado.MontoTotal);
        // The total equals one side of the balanced entry, and the entry is expected to be classed
        // as income.
        Assert.Equal(TipoMovimientoFinanciero.INGRESO, guardado.TipoMovimiento);
        Assert.Equal(2, guardado.Detalles.Count);
    }

    [Fact]
    public async Task Anular_por_origen_anula_todos_los_asientos_del_mismo_hecho()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IMovimientoFinancieroService>();
        await servicio.RegistrarAsync(Asiento(60m, 60m));
        await servicio.RegistrarAsync(Asiento(40m, 40m));

        // Both entries share origin VENTA and reference 7, so both are voided and the count
        // returned is 2.
        Assert.Equal(2, await servicio.AnularPorOrigenAsync(ModuloOrigen.VENTA, 7));

        var db = scope.ServiceProvider.GetRequiredService<FinanzasDbContext>();
        // AsNoTracking reads the stored state instead of the entities tracked by this scope's
        // context.
        Assert.All(await db.MovimientosFinancieros.AsNoTracking().ToListAsync(), m => Assert.False(m.Estado));
    }

    [Fact]
    public async Task Hecho_de_venta_contado_genera_asiento_cuadrado_con_impuesto()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IMovimientoFinancieroService>();

        // Base 100 plus tax 16 gives 116. Here the reference is passed as text.
        var id = await servicio.RegistrarHechoAsync(new RegistrarHechoContableDTO
        {
            ReferenciaId = "15", ModuloOrigen = ModuloOrigen.VENTA, TipoOperacion = TipoOperacionContable.VENTA_CONTADO,
            IdUsuario = 1, MontoBaseImponible = 100m, MontoImpuesto = 16m, MontoTotal = 116m
        });

        var db = scope.ServiceProvider.GetRequiredService<FinanzasDbContext>();
        var asiento = await db.MovimientosFinancieros.Include(m => m.Detalles).SingleAsync(m => m.IdMovimiento == id);
        Assert.Equal(116m, asiento.MontoTotal);
        // The full 116 is expected as the debit on account 1, and the 16 of tax on account 7.
        Assert.Equal(116m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.DEBE && d.IdCuentaFinanciera == 1).Monto);
        Assert.Equal(16m, asiento.Detalles.Single(d => d.IdCuentaFinanciera == 7).Monto);
    }
}
