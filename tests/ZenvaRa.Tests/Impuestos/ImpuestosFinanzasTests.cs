/*
 * Checks that the Impuestos service turns a tax-period settlement and a withholding payment into
 * journal entries in Finanzas, with both modules on the one SQLite connection that
 * ModuloSobreFinanzas supplies to RegistrarModulo. Each test opens its own scope from _proveedor,
 * calls IImpuestosService, and then reads FinanzasDbContext from that same scope to check the
 * lines and amounts of the entry that was posted.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Impuestos.Data;
using ZenvaRa.Impuestos.Shared;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Impuestos.Shared.Ports;
using ZenvaRa.Tests.Finanzas;

namespace ZenvaRa.Tests.Impuestos;

/// <summary>Impuestos with Finanzas beside it, as OBBETIX registers both on one SQLite file.</summary>
public class ImpuestosFinanzasTests : ModuloSobreFinanzas<ImpuestosDbContext>
{
    /// <summary>
    /// Company id passed in every request, so all rows in a test belong to one company.
    /// </summary>
    private static readonly Guid Empresa = Guid.Parse("11111111-1111-1111-1111-111111111111");

    protected override void RegistrarModulo(IServiceCollection services, SqliteConnection conexion)
    {
        // Impuestos records its applied migrations in its own history table, apart from any other
        // module migrated on the shared connection.
        services.AddImpuestosData(o => o.UseSqlite(conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Impuestos")));
        services.AddImpuestos();
    }

    [Fact]
    public async Task Liquidar_con_saldo_a_pagar_asienta_en_finanzas_el_debito_contra_creditos_y_pasivo()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IImpuestosService>();

        // The expected balance is derived from the amounts passed: 1500 minus 800, 100 and 50
        // leaves 550 to pay.
        var declaracion = await servicio.LiquidarPeriodoFiscalAsync(new LiquidarPeriodoFiscalRequest(
            Empresa, new DateTime(2026, 12, 5), TipoImpuestoDeclaracion.IVA, null, 1500m, 800m, 100m, 50m, null, 7, 5, 5, 5, 2, 5, 1));

        Assert.Equal((550m, EstadoDeclaracionFiscal.Presentada), (declaracion!.SaldoAPagar, declaracion.Estado));
        var asiento = await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros
            .Include(m => m.Detalles).SingleAsync(m => m.ModuloOrigen == ModuloOrigen.IMPUESTO);
        Assert.Equal(1500m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.DEBE).Monto);
        // The credit of 550 is expected on account 2, one of the account ids at the end of the
        // request, and the debit carries the full 1500.
        Assert.Equal(550m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.HABER && d.IdCuentaFinanciera == 2).Monto);

        // Liquidar otra vez el período anula el asiento anterior: queda uno vigente, por las cifras nuevas.
        await servicio.LiquidarPeriodoFiscalAsync(new LiquidarPeriodoFiscalRequest(
            Empresa, new DateTime(2026, 12, 5), TipoImpuestoDeclaracion.IVA, null, 1600m, 800m, 100m, 50m, null, 7, 5, 5, 5, 2, 5, 1));
        // AsNoTracking reads the rows as stored rather than reusing instances this scope's context
        // already tracks from the query above, and the Estado filter keeps only the entry still in
        // force.
        var vigente = await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros
            .AsNoTracking().SingleAsync(m => m.ModuloOrigen == ModuloOrigen.IMPUESTO && m.Estado);
        Assert.Equal(1600m, vigente.MontoTotal);
    }

    [Fact]
    public async Task Enterar_retenciones_asienta_en_finanzas_el_pasivo_contra_el_banco()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IImpuestosService>();
        var periodo = new DateTime(2026, 12, 1);
        // A single invoice line with a base of 2500, a tax of 400 and 75% withheld gives the 300
        // that the entry must move.
        await servicio.CrearComprobanteRetencionAsync(new CrearComprobanteRetencionRequest(
            Empresa, TipoRetencionFiscal.IVA, TipoOperacionRetencion.Emitida, 1, "Proveedor", "J-2", periodo, periodo,
            [new(Guid.NewGuid(), "Factura", "FAC-1", "00-1", periodo, 2900m, 2500m, 16m, 400m, 75m)], 1));

        // Account 7 is expected on the debit side and account 2 on the credit side, each for 300.
        var idAsiento = await servicio.EnterarRetencionesAcumuladasAsync(new EnterarRetencionesAcumuladasRequest(Empresa, periodo, TipoRetencionFiscal.IVA, 7, 2, "TRF-1", 1));

        var asiento = await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros
            .Include(m => m.Detalles).SingleAsync(m => m.IdMovimiento == idAsiento);
        Assert.Equal(300m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.DEBE && d.IdCuentaFinanciera == 7).Monto);
        Assert.Equal(300m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.HABER && d.IdCuentaFinanciera == 2).Monto);
    }
}
