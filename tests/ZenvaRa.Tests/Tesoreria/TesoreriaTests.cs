/*
 * Tests the treasury module on a shared SQLite connection with the finance module, covering the
 * service and one Blazor page rendered with bUnit. A helper creates a cash account linked to
 * financial account 1 and a bank account linked to account 2. It funds the cash account by writing
 * an income movement straight through the repository, which, as the empty-ledger checks show,
 * leaves no journal entry behind. The tests then run transfers, annulments, statement
 * reconciliation and the UI flow, checking computed balances and the journal entries in
 * FinanzasDbContext.
 */
using System.Globalization;
using Bunit;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Tesoreria.Data;
using ZenvaRa.Tesoreria.Data.Data;
using ZenvaRa.Tesoreria.Shared;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Ports;
using ZenvaRa.Tesoreria.UI.Pages;
using ZenvaRa.Tests.Finanzas;

namespace ZenvaRa.Tests.Tesoreria;

public class TesoreriaTests : ModuloSobreFinanzas<TesoreriaDbContext>
{
    protected override void RegistrarModulo(IServiceCollection services, SqliteConnection conexion)
    {
        services.AddTesoreriaData(o => o.UseSqlite(conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Tesoreria")));
        services.AddTesoreria();
    }

    /// <summary>
    /// Returns the ids of the two accounts created here; only the cash account is given an opening
    /// balance, equal to saldoCaja.
    /// </summary>
    private static async Task<(long Caja, long Banco)> CrearCuentasConSaldoAsync(IServiceProvider sp, decimal saldoCaja)
    {
        var servicio = sp.GetRequiredService<ITesoreriaService>();
        var caja = await servicio.CrearCuentaAsync(new CrearCuentaBancariaDto(null, "Caja General", TipoCuentaBancaria.FondoFijo, "EF-1", "Empresa", "USD", false, 0m, 1));
        var banco = await servicio.CrearCuentaAsync(new CrearCuentaBancariaDto(null, "Banco Uno", TipoCuentaBancaria.Corriente, "0102-1", "Empresa", "USD", false, 0m, 2));
        // Going through the repository instead of the service records the opening movement without
        // posting to finance, so later tests can assert that the ledger holds only what the
        // transfer produced.
        await sp.GetRequiredService<ITesoreriaRepository>().RegistrarMovimientoAsync(new MovimientoTesoreria
        {
            IdCuenta = caja.IdCuenta, Tipo = TipoMovimientoTesoreria.Ingreso, Monto = saldoCaja, MontoBase = saldoCaja, Concepto = "Apertura"
        });
        return (caja.IdCuenta, banco.IdCuenta);
    }

    [Fact]
    public async Task Transferir_mueve_el_dinero_entre_cuentas_y_asienta_la_comision()
    {
        using var scope = _proveedor.CreateScope();
        var sp = scope.ServiceProvider;
        var (caja, banco) = await CrearCuentasConSaldoAsync(sp, 500m);
        var servicio = sp.GetRequiredService<ITesoreriaService>();

        // The transfer returns its outgoing and incoming legs; both share one journal entry,
        // reached here through the incoming leg.
        var (origen, destino) = await servicio.TransferirFondosAsync(new TransferenciaFondosDto(caja, banco, 200m, ComisionBancaria: 5m));

        Assert.Equal(TipoMovimientoTesoreria.Egreso, origen.Tipo);
        // The cash account drops by the 200 sent plus the 5 commission: 500 − 205 = 295. The bank
        // receives only the 200.
        Assert.Equal(295m, await servicio.ObtenerSaldoCalculadoAsync(caja));
        Assert.Equal(200m, await servicio.ObtenerSaldoCalculadoAsync(banco));

        var asiento = await sp.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros
            .Include(m => m.Detalles).SingleAsync(m => m.IdMovimiento == destino.IdMovimientoFinanzasRef);
        Assert.Equal(ModuloOrigen.TRANSFERENCIA_INTERNA, asiento.ModuloOrigen);
        // The journal entry credits cash (account 1) with 205 and debits bank (account 2) with 200
        // and account 9 with the 5 commission, so the entry balances at 205.
        Assert.Equal(205m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.HABER && d.IdCuentaFinanciera == 1).Monto);
        Assert.Equal(200m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.DEBE && d.IdCuentaFinanciera == 2).Monto);
        Assert.Equal(5m, asiento.Detalles.Single(d => d.TipoLinea == TipoLineaContable.DEBE && d.IdCuentaFinanciera == 9).Monto);

        // Anular la pata de entrada anula el asiento y la pata de salida.
        Assert.True(await servicio.AnularMovimientoAsync(destino.IdMovimientoTesoreria, "error"));
        Assert.Equal((500m, 0m), (await servicio.ObtenerSaldoCalculadoAsync(caja), await servicio.ObtenerSaldoCalculadoAsync(banco)));
        Assert.False((await sp.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros.AsNoTracking().SingleAsync(m => m.IdMovimiento == asiento.IdMovimiento)).Estado);
    }

    [Fact]
    public async Task Transferir_sin_fondos_suficientes_se_rechaza_sin_registrar_nada()
    {
        using var scope = _proveedor.CreateScope();
        var sp = scope.ServiceProvider;
        var (caja, banco) = await CrearCuentasConSaldoAsync(sp, 100m);
        var servicio = sp.GetRequiredService<ITesoreriaService>();

        // 98 + 5 commission = 103, which is more than the 100 available, so the whole transfer is
        // refused even though the principal alone would fit.
        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.TransferirFondosAsync(new TransferenciaFondosDto(caja, banco, 98m, ComisionBancaria: 5m)));

        Assert.Equal(100m, await servicio.ObtenerSaldoCalculadoAsync(caja));
        // Checks that the rejected transfer wrote no treasury movement and no journal entry;
        // without this a partial write would go unnoticed.
        Assert.False(await sp.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros.AnyAsync());
    }

    [Fact]
    public async Task Transferir_con_una_moneda_sin_tasa_se_rechaza_en_vez_de_asentar_a_tasa_uno()
    {
        using var scope = _proveedor.CreateScope();
        var sp = scope.ServiceProvider;
        var (caja, banco) = await CrearCuentasConSaldoAsync(sp, 500m);
        var servicio = sp.GetRequiredService<ITesoreriaService>();
        // An EUR account funded with 300 has no exchange rate available, so converting to the base
        // currency has no valid figure to use.
        var euros = await servicio.CrearCuentaAsync(new CrearCuentaBancariaDto(null, "Banco Euro", TipoCuentaBancaria.Corriente, "ES-1", "Empresa", "EUR", false, 0m, 2));
        await sp.GetRequiredService<ITesoreriaRepository>().RegistrarMovimientoAsync(new MovimientoTesoreria
        {
            IdCuenta = euros.IdCuenta, Tipo = TipoMovimientoTesoreria.Ingreso, Monto = 300m, MontoBase = 300m, Moneda = "EUR", Concepto = "Apertura"
        });

        // Both directions are refused, with EUR as origin and with EUR as destination, rather than
        // being posted at an implied rate of one.
        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.TransferirFondosAsync(new TransferenciaFondosDto(euros.IdCuenta, banco, 100m)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.TransferirFondosAsync(new TransferenciaFondosDto(caja, euros.IdCuenta, 100m)));

        Assert.Equal(500m, await servicio.ObtenerSaldoCalculadoAsync(caja));
        Assert.False(await sp.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros.AnyAsync());
    }

    [Fact]
    public async Task Auto_conciliar_enlaza_la_linea_del_extracto_con_el_movimiento_de_igual_referencia_y_monto()
    {
        using var scope = _proveedor.CreateScope();
        var sp = scope.ServiceProvider;
        var (caja, banco) = await CrearCuentasConSaldoAsync(sp, 500m);
        var tesoreria = sp.GetRequiredService<ITesoreriaService>();
        // The reference TRF-9 set on the transfer is what the statement line must match.
        var (origen, _) = await tesoreria.TransferirFondosAsync(new TransferenciaFondosDto(caja, banco, 200m, Referencia: "TRF-9"));
        var conciliacion = sp.GetRequiredService<IConciliacionBancariaService>();
        // The first statement line's reference has a leading space and lowercase letters but the
        // same amount and date, and it is still expected to match. The second line, 20 days
        // earlier with an unknown reference and amount, has nothing to match.
        var extracto = await conciliacion.ImportarExtractoAsync(new ImportarExtractoRequest(caja, "caja.csv",
            [new(origen.FechaOperacion, "Transferencia", " trf-9", 200m, false), new(origen.FechaOperacion.AddDays(-20), "Comisión", "COM-1", 12m, false)]));

        var resultado = await conciliacion.AutoConciliarPorReferenciaYMontoAsync(extracto.IdExtracto);

        // Two lines in total: one reconciled automatically and one left pending.
        Assert.Equal((2, 1, 1), (resultado.TotalLineas, resultado.LineasConciliadasAutomaticamente, resultado.LineasPendientes));
        Assert.True((await tesoreria.ObtenerMovimientosAsync(caja)).Single(m => m.IdMovimientoTesoreria == origen.IdMovimientoTesoreria).EstaConciliado);
        Assert.Single(await conciliacion.ObtenerLineasExtractoAsync(extracto.IdExtracto, soloPendientes: true));
    }

    [Fact]
    public async Task Pantalla_de_cuentas_enlaza_la_cuenta_nueva_al_Banco_y_transfiere_el_monto_tecleado_con_coma_decimal()
    {
        using var scope = _proveedor.CreateScope();
        var sp = scope.ServiceProvider;
        var (caja, banco) = await CrearCuentasConSaldoAsync(sp, 500m);
        var servicio = sp.GetRequiredService<ITesoreriaService>();
        // The page resolves its services from the test scope through the fallback provider, so
        // what it does is visible to the service calls below.
        await using var ctx = new BunitContext();
        ctx.Services.AddFallbackServiceProvider(sp);
        var pagina = ctx.Render<CuentasBancariasBs5Page>();
        // Clicks the first button whose text contains the given fragment, inside the renderer's
        // dispatcher as bUnit event handlers need.
        Task Boton(string texto) => pagina.InvokeAsync(() => pagina.FindAll("button").First(b => b.TextContent.Contains(texto)).ClickAsync(new()));

        // Editar la caja (cuenta contable 1) y luego registrar una cuenta nueva.
        await pagina.InvokeAsync(() => pagina.FindAll("button[title='Editar cuenta']").Single(b => b.Closest(".card")!.TextContent.Contains("Caja General")).ClickAsync(new()));
        // Opening the cash account's edit form and cancelling before creating a new account means
        // the expected 2 below, rather than the cash account's 1, also shows that no leftover edit
        // state reaches the new-account form.
        await Boton("Cancelar");
        await Boton("Registrar Cuenta");
        await pagina.InvokeAsync(() => pagina.Find("input[placeholder^='Ej. Banesco']").ChangeAsync(new() { Value = "Banco Dos" }));
        await pagina.InvokeAsync(() => pagina.Find("input[placeholder^='Ej. 0134']").ChangeAsync(new() { Value = "0102-2" }));
        await Boton("Crear Cuenta");
        // The new account is expected to be linked to financial account 2.
        Assert.Equal(2, (await servicio.ObtenerCuentasAsync()).Single(c => c.Banco == "Banco Dos").IdCuentaFinanciera);

        var cultura = CultureInfo.CurrentCulture;
        // es-ES uses a comma as the decimal separator; the number input still receives "12.5", so
        // parsing that depends on culture would give the wrong amount.
        CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        try
        {
            await Boton("Transferir Fondos");
            // The last two selects on the page are taken as the transfer's origin and destination.
            await pagina.InvokeAsync(() => pagina.FindAll("select.form-select")[^2].ChangeAsync(new() { Value = caja.ToString() }));
            await pagina.InvokeAsync(() => pagina.FindAll("select.form-select")[^1].ChangeAsync(new() { Value = banco.ToString() }));
            await pagina.InvokeAsync(() => pagina.Find("input[type=number]").InputAsync(new() { Value = "12.5" }));
            await Boton("Confirmar Transferencia");
        }
        finally
        {
            // CurrentCulture is restored in finally so that a failing step does not leave es-ES in
            // place for code that runs afterwards.
            CultureInfo.CurrentCulture = cultura;
        }
        // Only 12.5, not 125 or 0, proves the typed amount was read with an invariant decimal
        // point.
        Assert.Equal(12.5m, await servicio.ObtenerSaldoCalculadoAsync(banco));
    }
}
