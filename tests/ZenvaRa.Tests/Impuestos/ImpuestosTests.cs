/*
 * Tests the Impuestos module on its own, on a private in-memory SQLite database. The constructor
 * opens the connection, registers and migrates the module, and resolves the service from one scope
 * that stays alive for the whole test. Dispose then releases the scope, the provider and the
 * connection in that order. xUnit builds a new instance for each test, so each test starts on an
 * empty, freshly migrated database.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Impuestos.Data;
using ZenvaRa.Impuestos.Shared;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Impuestos.Shared.Ports;

namespace ZenvaRa.Tests.Impuestos;

public class ImpuestosTests : IDisposable
{
    private static readonly Guid Empresa = Guid.Parse("11111111-1111-1111-1111-111111111111");
    /// <summary>
    /// An in-memory SQLite database exists only while its connection is open, so the connection is
    /// opened in the constructor and held until Dispose.
    /// </summary>
    private readonly SqliteConnection _conexion = new("Data Source=:memory:");
    private readonly ServiceProvider _proveedor;
    private readonly IServiceScope _scope;
    private readonly IImpuestosService _servicio;

    public ImpuestosTests()
    {
        _conexion.Open();
        var services = new ServiceCollection();
        services.AddImpuestosData(o => o.UseSqlite(_conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Impuestos")));
        services.AddImpuestos();
        _proveedor = services.BuildServiceProvider();
        _scope = _proveedor.CreateScope();
        // The schema has to be migrated before the service is resolved or used.
        _scope.ServiceProvider.GetRequiredService<ImpuestosDbContext>().Database.Migrate();
        _servicio = _scope.ServiceProvider.GetRequiredService<IImpuestosService>();
    }

    public void Dispose()
    {
        _scope.Dispose();
        _proveedor.Dispose();
        // Closing the last connection discards the in-memory database along with all its data.
        _conexion.Dispose();
    }

    [Fact]
    public async Task Calcula_el_desglose_con_la_tasa_del_catalogo_y_la_retencion_configurada()
    {
        await _servicio.CrearTasaAsync(new CrearTasaImpositivaRequest(Empresa, "iva_gen_16", "IVA General", 16m, TipoTasaImpositiva.IVA, false, 201, 105, 1));
        // The code " IVA_GEN_16 " clashes with "iva_gen_16" once surrounding spaces and case are
        // ignored, so the second rate is expected to be rejected.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _servicio.CrearTasaAsync(new CrearTasaImpositivaRequest(Empresa, " IVA_GEN_16 ", "Otra", 8m, TipoTasaImpositiva.IVA, false, 201, 105, 1)));
        // Sets 75% as the VAT withholding rate, which the calculation below applies.
        await _servicio.GuardarConfiguracionFiscalAsync(new GuardarConfiguracionFiscalRequest(Empresa, TipoContribuyente.Especial, true, 75m, CalendarioRetenciones.Quincenal, "J-1", "Empresa", "Dir", 1));

        // The two taxable lines group under one code despite the different case: 600 + 400 = 1000
        // base, 16% of that is 160, and 75% of 160 is 120 withheld. Exempt 200 stays apart, so the
        // gross is 1000 + 160 + 200 = 1360 and the net is 1360 − 120 = 1240.
        var resultado = await _servicio.CalcularImpuestosDocumentoAsync(new CalculoImpuestoRequest(Empresa,
            [new("IVA_GEN_16", 600m), new("iva_gen_16", 400m), new("IVA_GEN_16", 200m, EsExento: true)],
            AplicarRetencionIva: true));

        var linea = Assert.Single(resultado.Desglose);
        Assert.Equal((1000m, 160m, 120m, 201), (linea.BaseImponible, linea.MontoImpuesto, linea.MontoRetencion, linea.IdCuentaFinancieraPasivo));
        Assert.Equal((200m, 1360m, 1240m), (resultado.TotalExento, resultado.TotalBruto, resultado.TotalNetoConRetenciones));
    }

    [Fact]
    public async Task Comprobante_se_numera_por_periodo_y_no_se_anula_una_vez_enterado()
    {
        var periodo = new DateTime(2026, 3, 17);
        // Builds an invoice line with a 1000 base, 16% rate and 75% withholding; only the tax
        // amount changes between calls.
        ItemDetalleRetencionRequest Factura(decimal impuesto) => new(Guid.NewGuid(), "Factura", "FAC-1", "00-1", periodo, 0m, 1000m, 16m, impuesto, 75m);

        // Withholding is rounded line by line: 160.05 × 0.75 = 120.0375 becomes 120.04 and 0.10 ×
        // 0.75 = 0.075 becomes 0.08, for 120.12. Rounding the 160.15 total in one step would give
        // 120.11 instead.
        var primero = await _servicio.CrearComprobanteRetencionAsync(new CrearComprobanteRetencionRequest(
            Empresa, TipoRetencionFiscal.IVA, TipoOperacionRetencion.Emitida, 7, "Proveedor", "J-2", periodo, periodo, [Factura(160.05m), Factura(0.10m)], 1));
        var segundo = await _servicio.CrearComprobanteRetencionAsync(new CrearComprobanteRetencionRequest(
            Empresa, TipoRetencionFiscal.IVA, TipoOperacionRetencion.Emitida, 7, "Proveedor", "J-2", periodo, periodo, [Factura(80m)], 1));

        // The number is the period's year and month, 202603, followed by an eight-digit sequence
        // that counts up within that period.
        Assert.Equal("20260300000001", primero.NumeroComprobanteFiscal);
        Assert.Equal("20260300000002", segundo.NumeroComprobanteFiscal);
        Assert.Equal(120.04m + 0.08m, primero.MontoTotalRetenido);

        // Paying the period's withholdings moves its vouchers to Declarado, and after that a
        // voucher can no longer be annulled.
        await _servicio.EnterarRetencionesAcumuladasAsync(new EnterarRetencionesAcumuladasRequest(Empresa, periodo, TipoRetencionFiscal.IVA, 201, 101, "REF", 1));

        var comprobantes = await _servicio.ObtenerComprobantesAsync(Empresa, periodo, TipoOperacionRetencion.Emitida);
        Assert.All(comprobantes, c => Assert.Equal(EstadoComprobanteRetencion.Declarado, c.Estado));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _servicio.AnularComprobanteRetencionAsync(primero.IdComprobanteRetencion));
    }

    [Fact]
    public async Task Liquidar_periodo_con_credito_mayor_deja_saldo_a_favor()
    {
        // Taking 400 from 600 + 100 + 50 leaves 350 carried to the next period and nothing to pay.
        // The date of 20 March is stored as the first day of the month.
        var declaracion = await _servicio.LiquidarPeriodoFiscalAsync(new LiquidarPeriodoFiscalRequest(
            Empresa, new DateTime(2026, 3, 20), TipoImpuestoDeclaracion.IVA, null, 400m, 600m, 100m, 50m, "CERT-1", 1, 2, 3, 4, 5, 6, 1));

        Assert.Equal(new DateTime(2026, 3, 1), declaracion!.PeriodoFecha);
        Assert.Equal((0m, 350m, EstadoDeclaracionFiscal.SaldoAFavor), (declaracion.SaldoAPagar, declaracion.SaldoAFavorSiguientePeriodo, declaracion.Estado));
        // The year filter has to find exactly the one declaration just settled.
        Assert.Single(await _servicio.ObtenerDeclaracionesAsync(Empresa, 2026));
    }
}
