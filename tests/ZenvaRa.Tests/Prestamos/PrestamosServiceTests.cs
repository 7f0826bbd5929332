/*
 * Tests the loan service on a SQLite connection it shares with the finance module. It covers
 * creating a loan with its schedule and disbursement movement, splitting each payment between late
 * fee, interest and capital, and what annulling a payment or a loan does to its finance movement
 * and to the loan state. Prestamo creates the same loan in each test: 1000 USD at rate 12 over
 * three monthly instalments.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Prestamos.Data;
using ZenvaRa.Prestamos.Data.Data;
using ZenvaRa.Prestamos.Shared;
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Prestamos.Shared.Enums;
using ZenvaRa.Prestamos.Shared.Ports;
using ZenvaRa.Tests.Finanzas;

namespace ZenvaRa.Tests.Prestamos;

public class PrestamosServiceTests : ModuloSobreFinanzas<PrestamosDbContext>
{
    /// <summary>
    /// Registers the loan data and services on the connection the base fixture provides. The
    /// separate migrations history table keeps these migrations apart from other modules'
    /// migrations on the same database.
    /// </summary>
    protected override void RegistrarModulo(IServiceCollection services, SqliteConnection conexion)
    {
        services.AddPrestamosData(o => o.UseSqlite(conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Prestamos")));
        services.AddPrestamos();
    }

    /// <summary>
    /// With these values the first instalment asserts 10 of interest (1000 × 12% / 12) and 333.33
    /// of capital (1000 / 3).
    /// </summary>
    private static Task<PrestamoDto> Prestamo(IPrestamosService servicio) =>
        servicio.CrearPrestamoAsync(new CrearPrestamoRequest(null, null, "Banco Uno", 1000m, "USD", 12m, PeriodicidadCuota.Mensual, 3,
            new DateTime(2026, 1, 2), new DateTime(2026, 2, 2)));

    [Fact]
    public async Task Crea_el_cronograma_y_registra_una_cuota_pagada()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IPrestamosService>();
        var prestamo = await Prestamo(servicio);
        Assert.Equal(3, prestamo.Cuotas.Count);
        // Creating the loan also records a disbursement movement in finance.
        Assert.True(prestamo.IdMovimientoFinanzasDesembolso > 0);
        var primera = prestamo.Cuotas.OrderBy(c => c.NumeroCuota).First();

        // Paying exactly the scheduled total should close the instalment.
        var pago = await servicio.RegistrarPagoCuotaAsync(new RegistrarPagoCuotaRequest(primera.IdCuota, primera.CuotaTotalProgramada, "USD", 2, "TRF-1"));

        Assert.Equal(10m, pago.MontoInteresAplicado);
        Assert.Equal(333.33m, pago.MontoCapitalAplicado);
        var releido = await servicio.ObtenerPrestamoPorIdAsync(prestamo.IdPrestamo);
        Assert.True(releido!.Cuotas.Single(c => c.IdCuota == primera.IdCuota).EstaPagada);
        Assert.Equal(EstadoPrestamo.Activo, releido.Estado);
        var db = scope.ServiceProvider.GetRequiredService<FinanzasDbContext>();
        var asiento = await db.MovimientosFinancieros.Include(m => m.Detalles).SingleAsync(m => m.ModuloOrigen == ModuloOrigen.AMORTIZACION_PRESTAMO);
        // The finance movement for the payment is 333.33 + 10 = 343.33.
        Assert.Equal(343.33m, asiento.MontoTotal);
    }

    [Fact]
    public async Task Un_abono_parcial_cubre_mora_luego_interes_y_deja_la_cuota_abierta()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IPrestamosService>();
        var prestamo = await Prestamo(servicio);
        var primera = prestamo.Cuotas.OrderBy(c => c.NumeroCuota).First();

        // The 50 goes first to the manual late fee of 20, then to the 10 of interest, leaving 50 −
        // 20 − 10 = 20 for capital. That is well short of 333.33, so the instalment stays open.
        var pago = await servicio.RegistrarPagoCuotaAsync(new RegistrarPagoCuotaRequest(primera.IdCuota, 50m, "USD", 2, "EF-1", MontoMoraManual: 20m));

        Assert.Equal(20m, pago.MontoMoraAplicado);
        Assert.Equal(10m, pago.MontoInteresAplicado);
        Assert.Equal(20m, pago.MontoCapitalAplicado);
        var releido = await servicio.ObtenerPrestamoPorIdAsync(prestamo.IdPrestamo);
        Assert.False(releido!.Cuotas.Single(c => c.IdCuota == primera.IdCuota).EstaPagada);

        // Anular el primer abono deja vigente el asiento del segundo abono a la misma cuota.
        var segundo = await servicio.RegistrarPagoCuotaAsync(new RegistrarPagoCuotaRequest(primera.IdCuota, 30m, "USD", 2, "EF-2"));
        // Annulling the first payment turns off only its own movement; the second payment's
        // movement stays active.
        await servicio.AnularPagoCuotaAsync(pago.IdPagoCuota);
        var asientos = await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros.AsNoTracking().ToListAsync();
        Assert.Equal((false, true), (asientos.Single(m => m.IdMovimiento == pago.IdMovimientoFinanzasRef).Estado, asientos.Single(m => m.IdMovimiento == segundo.IdMovimientoFinanzasRef).Estado));
        // La mora cargada sigue debiéndose: el abono anulado ya no la cubre.
        Assert.Equal(20m, (await servicio.ObtenerPrestamoPorIdAsync(prestamo.IdPrestamo))!.Cuotas.Single(c => c.IdCuota == primera.IdCuota).MontoMoraAcumulado);
    }

    [Fact]
    public async Task Pagar_todas_las_cuotas_cancela_el_prestamo()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IPrestamosService>();
        var prestamo = await Prestamo(servicio);

        // Pays each instalment's scheduled total in order.
        foreach (var cuota in prestamo.Cuotas.OrderBy(c => c.NumeroCuota))
            await servicio.RegistrarPagoCuotaAsync(new RegistrarPagoCuotaRequest(cuota.IdCuota, cuota.CuotaTotalProgramada, "USD", 2, $"TRF-{cuota.NumeroCuota}"));

        // Once every instalment is paid, the loan moves to Cancelado.
        Assert.Equal(EstadoPrestamo.Cancelado, (await servicio.ObtenerPrestamoPorIdAsync(prestamo.IdPrestamo))!.Estado);

        // Anular un pago reabre el préstamo liquidado, pero no uno que el usuario anuló.
        var ultimo = (await servicio.ObtenerPrestamoPorIdAsync(prestamo.IdPrestamo))!.Pagos!.First();
        // Annulling one payment of a settled loan reopens it to Activo.
        await servicio.AnularPagoCuotaAsync(ultimo.IdPagoCuota);
        Assert.Equal(EstadoPrestamo.Activo, (await servicio.ObtenerPrestamoPorIdAsync(prestamo.IdPrestamo))!.Estado);
        var anulado = await Prestamo(servicio);
        var abono = await servicio.RegistrarPagoCuotaAsync(new RegistrarPagoCuotaRequest(anulado.Cuotas.OrderBy(c => c.NumeroCuota).First().IdCuota, 50m, "USD", 2, "EF-9"));
        // The loan is annulled before its payment, so annulling the payment must not reopen it,
        // and the state stays Cancelado.
        await servicio.AnularPrestamoAsync(anulado.IdPrestamo);
        await servicio.AnularPagoCuotaAsync(abono.IdPagoCuota);
        Assert.Equal(EstadoPrestamo.Cancelado, (await servicio.ObtenerPrestamoPorIdAsync(anulado.IdPrestamo))!.Estado);
    }
}
