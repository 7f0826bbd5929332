/*
 * Tests the partners module against a finance module that shares one SQLite connection, checking
 * both the partner-side results and the journal entries that the finance context ends up holding.
 * The base class supplies the service provider; this class only registers the partners data layer
 * and services. Each test opens its own DI scope and registers partners through one helper. It
 * then drives the partners or dividends service and reads FinanzasDbContext directly to check
 * accounts, amounts and entry state.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Socios.Data;
using ZenvaRa.Socios.Data.Data;
using ZenvaRa.Socios.Shared;
using ZenvaRa.Socios.Shared.DTOs;
using ZenvaRa.Socios.Shared.Enums;
using ZenvaRa.Socios.Shared.Ports;
using ZenvaRa.Tests.Finanzas;

namespace ZenvaRa.Tests.Socios;

public class SociosServiceTests : ModuloSobreFinanzas<SociosDbContext>
{
    protected override void RegistrarModulo(IServiceCollection services, SqliteConnection conexion)
    {
        // The module gets its own migrations history table so that its history rows stay separate
        // from those of other contexts migrated on the same connection.
        services.AddSociosData(o => o.UseSqlite(conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Socios")));
        services.AddSocios();
    }

    /// <summary>
    /// Registers a partner whose name is built from the rif, with the given share count and fixed
    /// contact data; each test passes a distinct rif.
    /// </summary>
    private static Task<SocioDto> Socio(ISociosService servicio, string rif, decimal acciones) =>
        servicio.RegistrarSocioAsync(new RegistrarSocioDto(null, rif, "Socio " + rif, acciones, true, "socio@ejemplo.com", "0414-0000000", "Caracas"));

    [Fact]
    public async Task Registra_un_aporte_de_capital_con_su_asiento()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<ISociosService>();
        var socio = await Socio(servicio, "J-1", 250m);
        // 250 shares giving 25% means the percentage is taken over 1000 issued shares (250 / 1000
        // = 0.25).
        Assert.Equal(25m, socio.PorcentajeParticipacion);

        var aporte = await servicio.RegistrarAporteCapitalAsync(
            new RegistrarAporteCapitalDto(socio.IdSocio, TipoAporteCapital.Banco, 5000m, "USD", 2, "Acta 7"));

        Assert.Equal(5000m, aporte.MontoBase);
        Assert.Equal(socio.NombreCompleto, aporte.NombreSocio);
        Assert.Single(await servicio.ObtenerAportesAsync());
        var db = scope.ServiceProvider.GetRequiredService<FinanzasDbContext>();
        // The capital contribution is linked to its journal entry through IdMovimientoFinanzasRef,
        // so the entry is looked up by that id with its lines loaded.
        var asiento = await db.MovimientosFinancieros.Include(m => m.Detalles).SingleAsync(m => m.IdMovimiento == aporte.IdMovimientoFinanzasRef);
        Assert.Equal(ModuloOrigen.APORTE_CAPITAL, asiento.ModuloOrigen);
        // The contribution is expected to post its credit line to financial account 10, for the
        // full 5000.
        Assert.Equal(10, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.HABER).IdCuentaFinanciera);
        Assert.Equal(5000m, asiento.MontoTotal);

        // Una edición rechazada deja el asiento original vigente.
        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.ActualizarAporteCapitalAsync(aporte.IdAporte,
            new RegistrarAporteCapitalDto(socio.IdSocio, TipoAporteCapital.Banco, 0m, "USD", 2, "Acta 7")));
        // AsNoTracking forces a fresh read from the database, so the check sees the stored Estado
        // rather than a tracked entity that the failed update may have changed in memory.
        Assert.True((await db.MovimientosFinancieros.AsNoTracking().SingleAsync(m => m.IdMovimiento == aporte.IdMovimientoFinanzasRef)).Estado);
    }

    [Fact]
    public async Task No_admite_socios_por_encima_de_las_acciones_emitidas()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<ISociosService>();
        await Socio(servicio, "J-2", 800m);

        // With 800 of 1000 shares already held, asking for 300 more would exceed the issue by 100
        // and is refused; the 200 left free confirms that nothing was booked.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Socio(servicio, "J-3", 300m));
        var estructura = await servicio.ObtenerEstructuraCapitalAsync();
        Assert.Equal(200m, estructura.TotalAccionesDisponibles);
    }

    [Fact]
    public async Task Un_aporte_en_especie_exige_la_descripcion_del_bien()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<ISociosService>();
        var socio = await Socio(servicio, "J-4", 10m);

        // The DTO is built without the trailing description argument, which an in-kind fixed-asset
        // contribution must have.
        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.RegistrarAporteCapitalAsync(
            new RegistrarAporteCapitalDto(socio.IdSocio, TipoAporteCapital.EspecieActivoFijo, 1200m, "USD", 3)));
    }

    [Fact]
    public async Task Un_decreto_se_liquida_a_cada_socio_y_su_pago_asienta_la_retencion()
    {
        using var scope = _proveedor.CreateScope();
        var socio = await Socio(scope.ServiceProvider.GetRequiredService<ISociosService>(), "J-5", 400m);
        var dividendos = scope.ServiceProvider.GetRequiredService<IDividendosService>();
        // A 10000 dividend is decreed, and one payment per partner is expected to be created right
        // away as pending.
        var decreto = await dividendos.DecretarDividendosAsync(new CrearDecretoDividendoDto(null, "Acta 9", "2025", 10000m));

        var pendiente = Assert.Single(await dividendos.ObtenerPagosPorDecretoAsync(decreto.IdDecreto));
        // The partner holds 400 of 1000 shares, so the gross share is 10000 × 0.40 = 4000.
        Assert.Equal((socio.IdSocio, EstadoPagoDividendo.Pendiente, 4000m), (pendiente.IdSocio, pendiente.Estado, pendiente.MontoBrutoDividendo));

        // Pays the partner's dividend with 2 and 5m; the 2 matches the financial account that the
        // credit check below looks at, and 5% is the withholding seen in the result.
        await dividendos.PagarDividendoSocioAsync(new PagarDividendoRequest(decreto.IdDecreto, socio.IdSocio, 2, 5m, "REF-1"));

        var pagado = Assert.Single(await dividendos.ObtenerPagosPorDecretoAsync(decreto.IdDecreto));
        // 5% of 4000 withheld is 200, which leaves 3800 net paid.
        Assert.Equal((EstadoPagoDividendo.Pagado, 200m, 3800m), (pagado.Estado, pagado.MontoRetenidoImpuesto, pagado.NetoPagado));
        var asiento = await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros
            .Include(m => m.Detalles).SingleAsync(m => m.IdMovimiento == pagado.IdMovimientoFinanzasRef);
        // The net amount, not the gross, is what gets credited to financial account 2.
        Assert.Equal(3800m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.HABER && d.IdCuentaFinanciera == 2).Monto);
    }
}
