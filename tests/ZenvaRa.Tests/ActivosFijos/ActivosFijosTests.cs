/*
 * These tests run the fixed-asset module on the Finanzas base fixture and check its monthly
 * depreciation close: the amount per asset, one close per period, the mid-month start rule,
 * rounding of the last instalment, and the journal entry posted to Finanzas. Each test takes a
 * scope from the shared provider, registers an asset through RegistrarAsync and drives the service
 * or the batch depreciation page. The last test renders that page with bUnit, resolving module
 * services from the same scope.
 */
using Bunit;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using ZenvaRa.ActivosFijos.Data;
using ZenvaRa.ActivosFijos.Data.Data;
using ZenvaRa.ActivosFijos.Shared;
using ZenvaRa.ActivosFijos.Shared.DTOs;
using ZenvaRa.ActivosFijos.Shared.Enums;
using ZenvaRa.ActivosFijos.Shared.Ports;
using ZenvaRa.ActivosFijos.UI.Pages;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Tests.Finanzas;

namespace ZenvaRa.Tests.ActivosFijos;

public class ActivosFijosTests : ModuloSobreFinanzas<ActivosFijosDbContext>
{
    /// <summary>
    /// The module keeps its own migrations history table, so its migrations are tracked apart from
    /// the other tables migrated on the same shared connection.
    /// </summary>
    protected override void RegistrarModulo(IServiceCollection services, SqliteConnection conexion)
    {
        services.AddActivosFijosData(o => o.UseSqlite(conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_ActivosFijos")));
        services.AddActivosFijos();
    }

    // Seeded Finanzas accounts: 1 Caja POS, 3 Activo Fijo, 9 Gastos.
    private static async Task<ActivoFijoDto> RegistrarAsync(IActivosFijosService servicio, DateTime fecha, decimal costo, decimal residual, int meses)
    {
        // Each call creates a new straight-line "Equipos" category whose useful life is the given
        // number of months, so every registered asset gets its own category.
        var categoria = await servicio.CrearCategoriaAsync(new CrearCategoriaActivoDto(null, "Equipos", MetodoDepreciacion.LineaRecta, meses, 0m, 3, 9, 3, 9, 8, 9));
        return await servicio.RegistrarActivoAsync(new RegistrarActivoFijoRequest(
            null, "PL-" + fecha.Day, "Laptop", "Marca X", categoria.IdCategoria, fecha, costo, residual, "USD", null, CondicionCompra.Contado, 1));
    }

    /// <summary>
    /// 1200 over 12 months with no residual gives 100 a month. The second close is dated 5 January,
    /// inside the period already closed, so it processes no asset and the balances stay at 100
    /// accumulated and 1100 net.
    /// </summary>
    [Fact]
    public async Task Cierre_mensual_deprecia_el_activo_y_asienta_una_sola_vez()
    {
        using var scope = _proveedor.CreateScope();
        var sp = scope.ServiceProvider;
        var servicio = sp.GetRequiredService<IActivosFijosService>();
        var activo = await RegistrarAsync(servicio, new DateTime(2026, 1, 10), 1200m, 0m, 12);

        var cierre = await servicio.EjecutarCierreDepreciacionPeriodoAsync(new EjecutarCierreDepreciacionRequest(new DateTime(2026, 1, 31)));
        var repetido = await servicio.EjecutarCierreDepreciacionPeriodoAsync(new EjecutarCierreDepreciacionRequest(new DateTime(2026, 1, 5)));

        Assert.Equal(1, cierre.TotalActivosProcesados);
        Assert.Equal(100m, cierre.MontoTotalDepreciado);
        Assert.Equal(0, repetido.TotalActivosProcesados);
        var despues = await servicio.ObtenerActivoPorIdAsync(activo.IdActivo);
        Assert.Equal(100m, despues.DepreciacionAcumulada);
        Assert.Equal(1100m, despues.ValorNetoEnLibros);

        // The entry posted by the close debits 100 to account 9 and credits 100 to account 3.
        var asiento = await sp.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros
            .Include(m => m.Detalles).SingleAsync(m => m.IdMovimiento == cierre.IdMovimientoFinanzasAsiento);
        Assert.Equal(ModuloOrigen.ACTIVO_FIJO, asiento.ModuloOrigen);
        Assert.Equal(100m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.DEBE && d.IdCuentaFinanciera == 9).Monto);
        Assert.Equal(100m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.HABER && d.IdCuentaFinanciera == 3).Monto);
    }

    /// <summary>
    /// Bought on 16 March, so March has nothing to depreciate. April is the first month: 600 / 6 =
    /// 100.
    /// </summary>
    [Fact]
    public async Task Compra_despues_del_dia_15_empieza_a_depreciar_el_mes_siguiente()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IActivosFijosService>();
        await RegistrarAsync(servicio, new DateTime(2026, 3, 16), 600m, 0m, 6);

        Assert.Equal(0, (await servicio.PrevisualizarCierreDepreciacionAsync(new DateTime(2026, 3, 1))).TotalActivosADepreciar);
        Assert.Equal(100m, (await servicio.PrevisualizarCierreDepreciacionAsync(new DateTime(2026, 4, 1))).TotalMontoDepreciacion);
    }

    /// <summary>
    /// 100 / 6 = 16.666…, which rounds to 16.67. Five instalments make 83.35, so the sixth is
    /// trimmed to 100 − 83.35 = 16.65 to reach the zero residual. The seventh month adds 0, and the
    /// asset ends fully depreciated.
    /// </summary>
    [Fact]
    public async Task Ultima_cuota_se_recorta_al_valor_residual_y_marca_el_activo_totalmente_depreciado()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IActivosFijosService>();
        var activo = await RegistrarAsync(servicio, new DateTime(2026, 1, 1), 100m, 0m, 6);

        var montos = new List<decimal>();
        for (var mes = 1; mes <= 7; mes++)
            montos.Add((await servicio.EjecutarCierreDepreciacionPeriodoAsync(new EjecutarCierreDepreciacionRequest(new DateTime(2026, mes, 1)))).MontoTotalDepreciado);

        Assert.Equal(new[] { 16.67m, 16.67m, 16.67m, 16.67m, 16.67m, 16.65m, 0m }, montos);
        Assert.Equal(EstadoActivoFijo.TotalmenteDepreciado, (await servicio.ObtenerActivoPorIdAsync(activo.IdActivo)).Estado);
    }

    [Fact]
    public async Task Cambiar_el_mes_tras_previsualizar_retira_el_boton_de_cierre()
    {
        using var scope = _proveedor.CreateScope();
        await RegistrarAsync(scope.ServiceProvider.GetRequiredService<IActivosFijosService>(), new DateTime(2026, 1, 10), 1200m, 0m, 12);
        await using var ctx = new BunitContext();
        // Loose mode answers MudBlazor's JS calls with defaults instead of failing on unplanned
        // calls.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddMudServices();
        // The page's module services come from the test scope, so it sees the asset registered
        // above.
        ctx.Services.AddFallbackServiceProvider(scope.ServiceProvider);
        var pagina = ctx.Render<DepreciacionesLotePage>();
        // The month is changed through the date picker's DateChanged callback, the same path a
        // user's pick takes.
        Task Mes(int mes) => pagina.InvokeAsync(() => pagina.FindComponent<MudDatePicker>().Instance.DateChanged.InvokeAsync(new DateTime(2026, mes, 1)));
        bool HayCierre() => pagina.FindAll("button").Any(b => b.TextContent.Contains("Ejecutar Asiento de Cierre"));

        await Mes(2);
        await pagina.InvokeAsync(() => pagina.FindAll("button").Single(b => b.TextContent.Contains("Previsualizar Lote")).ClickAsync(new()));
        pagina.WaitForAssertion(() => Assert.True(HayCierre()), TimeSpan.FromSeconds(10));

        // Sin volver a previsualizar, el cierre no puede asentarse para un mes que no se revisó.
        await Mes(3);
        pagina.WaitForAssertion(() => Assert.False(HayCierre()), TimeSpan.FromSeconds(10));
    }
}
