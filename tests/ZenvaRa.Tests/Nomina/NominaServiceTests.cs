/*
 * Tests payroll and severance settlements over Finanzas on the SQLite connection shared through
 * ModuloSobreFinanzas. Each test opens a scope, creates employees through the Empleado helper,
 * runs a period or a settlement, and checks the receipts, the period state and the entries in
 * FinanzasDbContext. Most employees are hired on 6 January 2025 with a monthly salary in USD,
 * which is the basis for the amounts expected below.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Nomina.Data;
using ZenvaRa.Nomina.Shared;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Tests.Finanzas;

namespace ZenvaRa.Tests.Nomina;

public class NominaServiceTests : ModuloSobreFinanzas<NominaDbContext>
{
    protected override void RegistrarModulo(IServiceCollection services, SqliteConnection conexion)
    {
        // Nomina keeps its applied migrations in its own history table, apart from the other
        // modules on the same connection.
        services.AddNominaData(o => o.UseSqlite(conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Nomina")));
        services.AddNomina();
    }

    /// <summary>
    /// Creates an indefinite-term employee paid monthly in USD and hired on 6 January 2025; only
    /// the document number and the salary change between tests.
    /// </summary>
    private static async Task<EmpleadoDto> Empleado(INominaService servicio, string documento, decimal salario) =>
        await servicio.CrearEmpleadoAsync(new RegistrarEmpleadoRequest(documento, "Ana Pérez " + documento, "Cajera", "Tienda",
            new DateTime(2025, 1, 6), null, null, TipoContrato.Indefinido, FrecuenciaPago.Mensual, salario, "USD", null));

    /// <summary>
    /// Covers all of March 2026; only the pay frequency varies.
    /// </summary>
    private static CrearPeriodoRequest Periodo(FrecuenciaPago frecuencia) =>
        new("2026-03", new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), frecuencia);

    [Fact]
    public async Task Liquida_el_mes_del_empleado_con_sus_novedades_y_paga_su_recibo()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<INominaService>();
        var empleado = await Empleado(servicio, "V-100", 1000m);
        // Overtime of 10 hours adds 150 to earnings, and the discount below takes 50 off.
        await servicio.RegistrarNovedadAsync(new RegistrarNovedadRequest(empleado.IdEmpleado, null, TipoNovedadNomina.HorasExtraDiurnas, 10m, 150m, "Inventario"));
        await servicio.RegistrarNovedadAsync(new RegistrarNovedadRequest(empleado.IdEmpleado, null, TipoNovedadNomina.DescuentoGeneral, 1m, 50m, "Faltante de caja"));

        // Opening the month also calculates it: 1000 salary + 150 overtime = 1150 earned, less 50
        // deducted = 1100 net. It also posts the accrual entry that is checked next.
        var periodo = await servicio.AbrirNominaMesAsync(2026, 3);

        Assert.Equal(EstadoPeriodoNomina.Calculado, periodo.Estado);
        Assert.Equal(1100m, periodo.SnapshotTotalNetoPagar);
        Assert.True(periodo.IdMovimientoFinanzasDevengo > 0);
        var recibo = Assert.Single(await servicio.ObtenerRecibosPorPeriodoAsync(periodo.IdPeriodo));
        Assert.Equal(empleado.IdEmpleado, recibo.IdEmpleado);
        Assert.Equal(1150m, recibo.TotalAsignaciones);
        Assert.Equal(50m, recibo.TotalDeducciones);
        Assert.Equal(1100m, recibo.NetoCobrar);

        // Paying the single receipt in full, 1100, marks both the receipt and the period as paid,
        // and adds a second NOMINA entry in Finanzas next to the accrual.
        var pagado = await servicio.PagarReciboEmpleadoAsync(new PagarReciboEmpleadoRequest(recibo.IdRecibo, 1100m, 0));

        Assert.Equal(EstadoPagoRecibo.Pagado, pagado.EstadoPago);
        Assert.Equal(EstadoPeriodoNomina.Pagado, (await servicio.ObtenerPeriodoPorIdAsync(periodo.IdPeriodo))!.Estado);
        var db = scope.ServiceProvider.GetRequiredService<FinanzasDbContext>();
        Assert.Equal(2, await db.MovimientosFinancieros.CountAsync(m => m.ModuloOrigen == ModuloOrigen.NOMINA));
    }

    [Fact]
    public async Task Periodo_quincenal_paga_medio_sueldo_y_las_deducciones_no_superan_lo_devengado()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<INominaService>();
        var empleado = await Empleado(servicio, "V-200", 900m);
        // A loan instalment of 700 is larger than anything this employee earns in the period.
        await servicio.RegistrarNovedadAsync(new RegistrarNovedadRequest(empleado.IdEmpleado, null, TipoNovedadNomina.PrestamoEmpleado, 0m, 700m, "Cuota"));

        // A fortnightly period pays half the 900 monthly salary, 450. The 700 deduction is then
        // capped at 450, so the net is 0.
        var periodo = await servicio.GenerarPeriodoNominaAsync(Periodo(FrecuenciaPago.Quincenal));

        var recibo = Assert.Single(await servicio.ObtenerRecibosPorPeriodoAsync(periodo.IdPeriodo));
        Assert.Equal(450m, recibo.TotalAsignaciones);
        Assert.Equal(450m, recibo.TotalDeducciones);
        Assert.Equal(0m, recibo.NetoCobrar);
    }

    [Fact]
    public async Task Un_periodo_cerrado_no_se_recalcula()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<INominaService>();
        await Empleado(servicio, "V-300", 800m);
        var periodo = await servicio.AbrirNominaMesAsync(2026, 4);

        var cerrado = await servicio.CerrarPeriodoNominaAsync(new CierrePeriodoRequest(periodo.IdPeriodo));

        Assert.Equal(EstadoPeriodoNomina.Cerrado, cerrado.Estado);
        // Once a period is closed it can no longer be recalculated.
        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.RecalcularPeriodoAsync(periodo.IdPeriodo));

        // Anular el período anula su devengo, no el abono del recibo que lleva el mismo número como referencia.
        var recibo = Assert.Single(await servicio.ObtenerRecibosPorPeriodoAsync(periodo.IdPeriodo));
        // In this run the receipt and the period have the same id, so annulling the period has to
        // find its accrual entry by more than that number.
        Assert.Equal(periodo.IdPeriodo, recibo.IdRecibo);
        await servicio.PagarReciboEmpleadoAsync(new PagarReciboEmpleadoRequest(recibo.IdRecibo, 100m, 0));
        await servicio.AnularPeriodoAsync(periodo.IdPeriodo);
        var asientos = await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros.AsNoTracking().ToListAsync();
        // Exactly two entries exist: the accrual of the annulled period, now inactive, and the 100
        // receipt payment, which stays active.
        Assert.Equal((false, true), (asientos.Single(m => m.IdMovimiento == periodo.IdMovimientoFinanzasDevengo).Estado,
            asientos.Single(m => m.IdMovimiento != periodo.IdMovimientoFinanzasDevengo).Estado));
    }

    [Fact]
    public async Task La_vista_del_mes_cuenta_las_horas_extra_en_lo_pendiente()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<INominaService>();
        var empleado = await Empleado(servicio, "V-500", 1000m);
        await servicio.RegistrarNovedadAsync(new RegistrarNovedadRequest(empleado.IdEmpleado, null, TipoNovedadNomina.HorasExtraDiurnas, 10m, 150m, "Inventario"));
        await servicio.AbrirNominaMesAsync(2026, 5);

        // The monthly view shows the 1000 base salary but 1150 pending, because the overtime is
        // counted in what is owed.
        var fila = Assert.Single(await servicio.ObtenerNominaMensualAsync(2026, 5));

        Assert.Equal((1000m, 1150m), (fila.SueldoBase, fila.MontoPendiente));
    }

    [Fact]
    public async Task Recalcular_anula_el_devengo_asentado_y_la_vista_del_mes_asienta_los_nuevos_totales()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<INominaService>();
        var empleado = await Empleado(servicio, "V-600", 1000m);
        var periodo = await servicio.AbrirNominaMesAsync(2026, 6);
        // This overtime is tied to a period that is already open, so it only counts once that
        // period is recalculated.
        await servicio.RegistrarNovedadAsync(new RegistrarNovedadRequest(empleado.IdEmpleado, periodo.IdPeriodo, TipoNovedadNomina.HorasExtraDiurnas, 10m, 150m, "Inventario"));

        await servicio.RecalcularPeriodoAsync(periodo.IdPeriodo);
        await servicio.ObtenerNominaMensualAsync(2026, 6);

        var db = scope.ServiceProvider.GetRequiredService<FinanzasDbContext>();
        // The period is read again because recalculation gives it a new accrual entry id. The id
        // held in periodo still points to the old entry.
        var idDevengo = (await servicio.ObtenerPeriodoPorIdAsync(periodo.IdPeriodo))!.IdMovimientoFinanzasDevengo;
        Assert.False((await db.MovimientosFinancieros.SingleAsync(m => m.IdMovimiento == periodo.IdMovimientoFinanzasDevengo)).Estado);
        // The entry in force carries the new total, 1000 + 150 = 1150.
        Assert.Equal(1150m, (await db.MovimientosFinancieros.SingleAsync(m => m.IdMovimiento == idDevengo && m.Estado)).MontoTotal);
    }

    [Fact]
    public async Task Causar_provisiones_asienta_el_20_83_por_ciento_de_la_masa_salarial()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<INominaService>();
        await Empleado(servicio, "V-400", 1000m);
        await Empleado(servicio, "V-401", 2000m);

        // The month-end provision for a 3000 payroll (1000 + 2000) is 20.83% of 3000 = 624.90,
        // dated on the last day of March.
        var idAsiento = await scope.ServiceProvider.GetRequiredService<ILiquidacionesService>()
            .CausarProvisionesMensualesAsync(new CausarProvisionesMensualesRequest(2026, 3, 9, 6));

        var db = scope.ServiceProvider.GetRequiredService<FinanzasDbContext>();
        var asiento = await db.MovimientosFinancieros.SingleAsync(m => m.IdMovimiento == idAsiento);
        Assert.Equal(624.90m, asiento.MontoTotal);
        Assert.Equal(new DateTime(2026, 3, 31), asiento.Fecha);
    }

    [Fact]
    public async Task Finiquito_por_despido_suma_cesantias_indemnizacion_y_vacaciones_y_su_pago_da_de_baja_al_empleado()
    {
        using var scope = _proveedor.CreateScope();
        var nomina = scope.ServiceProvider.GetRequiredService<INominaService>();
        var liquidaciones = scope.ServiceProvider.GetRequiredService<ILiquidacionesService>();
        var empleado = await Empleado(nomina, "V-400", 1000m);

        // The exit date is exactly one year after hire. The expected net of 2099.32 is 100 more
        // than the two asserted totals, 999.32 + 1000.
        var liquidacion = await liquidaciones.CalcularLiquidacionEmpleadoAsync(new CalcularLiquidacionRequest(
            empleado.IdEmpleado, new DateTime(2026, 1, 6), MotivoSalidaEmpleado.DespidoInjustificado, 120m, 20m, "Acta 3"));

        Assert.Equal((999.32m, 1000m, 2099.32m), (liquidacion.TotalPrestacionesAcumuladas, liquidacion.TotalIndemnizacionDespido, liquidacion.NetoLiquidacion));

        // Paying the settlement posts its full net to Finanzas and takes the employee off the list
        // that ObtenerEmpleadosAsync(true) returns.
        var pagada = await liquidaciones.PagarLiquidacionAsync(new PagarLiquidacionRequest(liquidacion.IdLiquidacion, 2, 6));

        Assert.Equal(EstadoLiquidacion.Pagada, pagada.Estado);
        Assert.Empty(await nomina.ObtenerEmpleadosAsync(true));
        var asiento = await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros.SingleAsync(m => m.IdMovimiento == pagada.IdMovimientoFinanzas);
        Assert.Equal(2099.32m, asiento.MontoTotal);
    }
}
