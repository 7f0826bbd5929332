/*
 * Runs the point-of-sale flows (purchases, sales, payments, annulments, dashboard totals and
 * waiting sales) through the services that MauiProgram.CreateMauiApp builds, then checks stock,
 * payment state and finance movements. The constructor seeds one user, one client, one product
 * with a single 12-unit box priced 60, and a PEN currency at rate 4. Each test works through its
 * own DI scopes on that app. VenderAsync repeats the steps the POS takes for a sale: it creates
 * the sale with base-unit detail and, only when there are payments, records the finance movement
 * and recalculates the payment state. StockArroz reads the product's stock back through a fresh
 * scope after each step.
 */
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using MudBlazor;
using MudBlazor.Services;
using OBBETIX.Desktop;
using OBBETIX.Desktop.Components.Forms.Ventas;
using OBBETIX.Desktop.Services.Comercial;
using OBBETIX.Desktop.Services.Finanzas;
using OBBETIX.Desktop.Services.Reportes;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.StoreLogic.Services.Comercial;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Moneda.Data;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Tests.Obbetix;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Tests.ObbetixVentas;

/// <summary>MauiProgram lee LocalApplicationData del entorno: estas pruebas no corren en paralelo con otras.</summary>
[CollectionDefinition(nameof(VentasPosTests), DisableParallelization = true)]
public class VentasPosColeccion;

/// <summary>
/// Los trabajos de /ventas/nueva y /ventas/historial por los servicios que registra MauiProgram, con las
/// mismas llamadas que hacen NuevaVenta (finalizar), AbonoVentaDialog y ModalConfirmarAnularVenta.
/// </summary>
[Collection(nameof(VentasPosTests))]
public class VentasPosTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own app, temporary
    /// folder and seed.
    /// </summary>
    private readonly MauiApp _app;

    public VentasPosTests()
    {
        // A new temporary folder per test becomes XDG_DATA_HOME, which .NET uses for
        // LocalApplicationData on Linux. These environment writes affect the whole process, which
        // is why the collection disables parallel runs.
        var carpeta = Directory.CreateTempSubdirectory("obbetix-ventas-").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", carpeta);
        Environment.SetEnvironmentVariable("IMPRESORAS", "Tickets");
        // The print output folder sits inside the same temporary folder.
        Environment.SetEnvironmentVariable("IMPRESORAS_CARPETA", Path.Combine(carpeta, "impresiones"));
        // This must come after the environment variables are set, because building the app reads
        // them.
        _app = MauiProgram.CreateMauiApp();

        using var scope = _app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<StoreDbContext>();
        // Later code passes IdUsuario = 1, which relies on this being the first user stored.
        db.Usuarios.Add(new Usuario { Documento = "1", NombreCompleto = "Cajero", Contrasena = "x", Estado = true, Rol = new Rol { Descripcion = "Administrador" } });
        // This is the client the credit-sale test refers to as idCliente 1.
        db.Clientes.Add(new Cliente { Documento = "45678912", NombreCompleto = "Rosa Quispe", Estado = true, FechaRegistro = DateTime.Now });
        // 50 unidades base; la caja trae 12.
        db.Productos.Add(new Producto
        {
            Codigo = "ARZ", NombreProducto = "Arroz", StockActual = 50, Estado = true, FechaRegistro = DateTime.Now,
            Categoria = new Categoria { Descripcion = "Abarrotes", Estado = true },
            Presentaciones = { new PresentacionProducto { Descripcion = "Caja x12", CodigoBarras = "775001", Unidades = 12, PrecioVentaFijo = 60m, Estado = true } }
        });
        db.SaveChanges();
        var moneda = scope.ServiceProvider.GetRequiredService<MonedaDbContext>();
        // With rate 4, the two-currency test's 80 PEN payment counts as 20 in base currency.
        moneda.Monedas.Add(new Divisa { Codigo = "PEN", Nombre = "Sol", Simbolo = "S/", TasaCambio = 4m, Estado = true, OrdenVisual = 2 });
        moneda.SaveChanges();
    }

    /// <summary>Como ProcesarVentaAsync: la venta con sus detalles en unidades base y, si hay pagos, el movimiento y el recálculo.</summary>
    private static async Task<int> VenderAsync(IServiceProvider sp, int cajas, decimal total, int? idCliente, params (int forma, decimal monto, string moneda, decimal tasa)[] pagos)
    {
        var comercial = sp.GetRequiredService<IComercialCrudService>();
        var conversor = sp.GetRequiredService<IConversorMoneda>();
        // Single over products relies on the seed holding exactly one product; a second product
        // would make this throw.
        var producto = await sp.GetRequiredService<StoreDbContext>().Productos.Include(p => p.Presentaciones).AsNoTracking().SingleAsync();
        var pres = producto.Presentaciones.Single();
        // Each payment tuple becomes a detail whose MontoBase comes from ConvertirConTasa, so 80
        // at rate 4 gives the 20 that the two-currency test asserts.
        var detalles = pagos.Select(p => new DetalleMovimiento { IdFormaPago = p.forma, Monto = p.monto, Moneda = p.moneda, TasaCambio = p.tasa, MontoBase = conversor.ConvertirConTasa(p.monto, p.tasa) }).ToList();
        var pagado = detalles.Sum(d => d.MontoBase);

        // Pending is the total minus the amount paid, clamped at zero, so an overpayment never
        // gives a negative balance. The detail records the boxes and also the base quantity (cajas
        // × 12), and stock moves by that base quantity.
        var idVenta = await comercial.CrearVentaAsync(
            new Venta { IdCliente = idCliente, IdUsuario = 1, TipoDocumento = "TICKET", NumeroComprobante = await comercial.GenerarConsecutivoComprobanteAsync("TICKET"), FechaVenta = DateTime.Today, Subtotal = total, TotalFinal = total, MontoPagado = pagado, MontoPendiente = Math.Max(0m, total - pagado) },
            new List<DetalleVenta> { new() { IdProducto = producto.IdProducto, IdPresentacion = pres.IdPresentacion, DescripcionPresentacion = pres.Descripcion, CantidadPresentacion = cajas, Cantidad = cajas * pres.Unidades, PrecioUnitario = pres.PrecioVentaFinal, Subtotal = cajas * pres.PrecioVentaFinal } });
        // A credit sale with no payments skips both the movement and the recalculation. Its state
        // stays as it was set at creation, which the credit test reads as PENDIENTE.
        if (detalles.Count > 0)
        {
            await sp.GetRequiredService<IFinanzasCrudService>().RegistrarMovimientoAsync(
                new MovimientoFinanciero { IdUsuario = 1, TipoMovimiento = "INGRESO", ModuloOrigen = "VENTA", ReferenciaId = idVenta, Descripcion = "Venta POS", MontoTotal = pagado, MontoRecibido = pagado, MonedaVuelto = "USD", TasaVuelto = 1m },
                detalles);
            // Recalculation runs after the movement is stored, so the amount paid comes from the
            // recorded income.
            await comercial.RecalcularEstadoPagoVentaAsync(idVenta);
        }
        return idVenta;
    }

    /// <summary>
    /// A new scope and an untracked query make the stock value come from the saved data, not from
    /// an entity cached by another context.
    /// </summary>
    private int StockArroz()
    {
        using var scope = _app.Services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<StoreDbContext>().Productos.AsNoTracking().Single().StockActual;
    }

    [Fact]
    public async Task Compra_registrada_como_recibida_sube_el_stock_en_unidades_base()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var db = sp.GetRequiredService<StoreDbContext>();
        var proveedor = new OBBETIX.StoreLogic.Entities.Comercial.Proveedor { Documento = "20123", RazonSocial = "Molino SAC" };
        db.Proveedores.Add(proveedor);
        await db.SaveChangesAsync();
        var producto = await db.Productos.Include(p => p.Presentaciones).AsNoTracking().SingleAsync();

        await sp.GetRequiredService<OBBETIX.StoreLogic.Services.Abastecimiento.ICompraService>().RegistrarCompraAsync(
            new OBBETIX.StoreLogic.DTOs.Abastecimiento.RegistrarCompraDTO
            {
                Proveedor_Id = proveedor.IdProveedor, NumeroFactura = "F001-1", MontoTotalFactura = 90m, EstadoOrden = "RECIBIDA",
                Detalles = { new() { Producto_Id = producto.IdProducto, Presentacion_Id = producto.Presentaciones.Single().IdPresentacion, CantidadPresentacion = 2, CostoUnitario = 45m } }
            });

        // Two boxes of 12 add 24 base units: 50 + 24 = 74.
        Assert.Equal(50 + 24, (await db.Productos.AsNoTracking().SingleAsync()).StockActual);
    }

    [Fact]
    public async Task VentaContado_EnDosMonedas_BajaStockEnUnidadesBaseYAsientaElCobro()
    {
        int idVenta;
        using (var scope = _app.Services.CreateScope())
            // 2 cajas = 120 USD: 100 USD en efectivo y 80 PEN (20 USD) por transferencia.
            idVenta = await VenderAsync(scope.ServiceProvider, 2, 120m, null, (1, 100m, "USD", 1m), (2, 80m, "PEN", 4m));

        // Two boxes take 24 units: 50 − 24 = 26.
        Assert.Equal(26, StockArroz());
        using (var scope = _app.Services.CreateScope())
        {
            var sp = scope.ServiceProvider;
            var venta = await sp.GetRequiredService<IComercialCrudService>().GetVentaByIdAsync(idVenta);
            // Paying 100 + 20 = 120 covers the total, so the state becomes PAGADO with nothing
            // pending.
            Assert.Equal("PAGADO", venta!.EstadoPago);
            Assert.Equal(0m, venta.MontoPendiente);

            var cobros = await sp.GetRequiredService<IVentaService>().ObtenerCobrosVentaAsync(idVenta);
            // The amounts are sorted so the check does not depend on the order in which the
            // service returns the two payments.
            Assert.Equal(new[] { 20m, 100m }, cobros.Select(c => c.MontoBase).OrderBy(m => m));
            // SingleAsync also checks that the sale produced exactly one movement; its total is
            // 100 + 20 = 120.
            var asiento = await sp.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros.AsNoTracking()
                .SingleAsync(m => m.ModuloOrigen == ZenvaRa.Finanzas.Shared.Enums.ModuloOrigen.VENTA && m.ReferenciaId == idVenta);
            Assert.Equal(120m, asiento.MontoTotal);
        }
    }

    [Fact]
    public async Task VentaCredito_ConAbonos_PasaDePendienteAParcialYPagado()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var comercial = sp.GetRequiredService<IComercialCrudService>();
        // A credit sale for one client with no payments leaves all 60 pending.
        var idVenta = await VenderAsync(sp, 1, 60m, 1);
        Assert.Equal("PENDIENTE", (await comercial.GetVentaByIdAsync(idVenta))!.EstadoPago);

        // This local helper captures sp and idVenta and returns the sale reread without tracking,
        // so each call sees the saved result.
        async Task<Venta> AbonarAsync(decimal monto)
        {
            // Como AbonoVentaDialog: un movimiento INGRESO/VENTA y el recálculo del saldo.
            await sp.GetRequiredService<IFinanzasCrudService>().RegistrarMovimientoAsync(
                new MovimientoFinanciero { IdUsuario = 1, TipoMovimiento = "INGRESO", ModuloOrigen = "VENTA", ReferenciaId = idVenta, Descripcion = "Abono", MontoTotal = monto, MontoRecibido = monto },
                new List<DetalleMovimiento> { new() { IdFormaPago = 1, Monto = monto, Moneda = "USD", TasaCambio = 1m, MontoBase = monto } });
            await comercial.RecalcularEstadoPagoVentaAsync(idVenta);
            var db = sp.GetRequiredService<StoreDbContext>();
            return await db.Ventas.AsNoTracking().SingleAsync(v => v.IdVenta == idVenta);
        }

        var parcial = await AbonarAsync(25m);
        // Paying 25 of 60 leaves 35, so the state is PARCIAL.
        Assert.Equal(("PARCIAL", 25m, 35m), (parcial.EstadoPago, parcial.MontoPagado, parcial.MontoPendiente));
        var pagada = await AbonarAsync(35m);
        // The second payment of 35 brings the amount paid to 60.
        Assert.Equal(("PAGADO", 0m), (pagada.EstadoPago, pagada.MontoPendiente));
    }

    [Fact]
    public async Task AnularVentaDelPos_DevuelveElStockYAnulaSuCobroConSuFilaDelBanco()
    {
        int idVenta, idOtra;
        long idBanco;
        using (var scope = _app.Services.CreateScope())
        {
            (var transferencia, idBanco) = await TrabajosObbetixTests.TransferenciaConBancoAsync(scope.ServiceProvider);
            // Three boxes take 36 units and one box takes 12, leaving 50 − 48 = 2.
            idVenta = await VenderAsync(scope.ServiceProvider, 3, 180m, null, (transferencia.IdFormaPago, 180m, "USD", 1m));
            idOtra = await VenderAsync(scope.ServiceProvider, 1, 60m, null, (transferencia.IdFormaPago, 60m, "USD", 1m));
        }
        Assert.Equal(2, StockArroz());

        // The annulment runs in its own scope, so the checks below read through fresh contexts.
        using (var scope = _app.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<IVentaService>().AnularVentaAsync(idVenta, "Devolución");

        // Annulling returns the 36 units: 2 + 36 = 38.
        Assert.Equal(38, StockArroz());
        using (var scope = _app.Services.CreateScope())
        {
            var sp = scope.ServiceProvider;
            Assert.Equal("ANULADA", (await sp.GetRequiredService<IComercialCrudService>().GetVentaByIdAsync(idVenta))!.Estado);
            // Only the other sale's movement stays active.
            Assert.Equal(new[] { idOtra }, await sp.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros.Where(m => m.Estado).Select(m => m.ReferenciaId).ToListAsync());
            // The bank balance keeps only the 60 of the remaining sale; the 180 of the annulled
            // one no longer counts.
            Assert.Equal(60m, await sp.GetRequiredService<ITesoreriaService>().ObtenerSaldoCalculadoAsync(idBanco));
        }
    }

    [Fact]
    public async Task Inicio_cuenta_una_vez_cada_venta_y_cada_gasto()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        // Takes the first active payment method as cash.
        var efectivo = (await sp.GetRequiredService<IFinanzasCrudService>().GetFormasPagoAsync()).First(f => f.Estado);
        await VenderAsync(sp, 1, 60m, null, (efectivo.IdFormaPago, 60m, "USD", 1m));
        var categoria = await sp.GetRequiredService<ICategoriaGastoService>().CrearCategoriaAsync("Servicios básicos", true);
        // After the loop this holds the id of the last expense, the one for 12.
        var idGasto = 0;
        foreach (var monto in new[] { 18.5m, 12m })
            idGasto = await TrabajosObbetixTests.RegistrarGastoAdminAsync(sp, categoria.IdCategoria, "Luz", monto, efectivo);
        // Un flete ligado a un gasto ya cuenta por el movimiento de ese gasto.
        var db = sp.GetRequiredService<StoreDbContext>();
        // The 12 freight is linked to that expense; counting it again would give 42.5 in outflows
        // instead of 30.5.
        db.CostosAdicionales.Add(new OBBETIX.StoreLogic.Entities.Abastecimiento.CostoAdicional { ModuloOrigen = "COMPRA", Concepto = "Flete", CategoriaCosto = "Fletes", Monto = 12m, IdGasto = idGasto });
        await db.SaveChangesAsync();

        // Lo que carga /inicio para el día de hoy.
        var flujo = await sp.GetRequiredService<IDashboardService>().ObtenerFlujoCajaAsync(DateTime.Today, DateTime.Today);

        // Inflows are the single sale of 60; outflows are 18.5 + 12 = 30.5, without the linked
        // freight.
        Assert.Equal((60m, 30.5m), (flujo.TotalIngresos, flujo.TotalEgresos));
        // Both dates are today, so the daily series has one point carrying the same totals.
        Assert.Equal((60m, 30.5m), (flujo.SerieDiaria.Single().Ingresos, flujo.SerieDiaria.Single().Egresos));
    }

    [Fact]
    public async Task VentasEnEspera_al_borrar_el_rango_de_fechas_vuelve_a_listar_todas()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var db = sp.GetRequiredService<StoreDbContext>();
        // A waiting sale dated 40 days ago falls outside any range limited to today.
        db.CotizacionesVenta.Add(new CotizacionVenta { IdUsuario = 1, NumeroComprobante = "ESP-001", TipoDocumento = "TICKET", FechaCotizacion = DateTime.Today.AddDays(-40), TotalFinal = 60m });
        await db.SaveChangesAsync();
        await using var ctx = new BunitContext();
        // Loose mode lets MudBlazor's JavaScript calls return defaults instead of failing.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddMudServices();
        // Services not registered in the test context come from the app scope, so the dialog uses
        // the real services and database.
        ctx.Services.AddFallbackServiceProvider(sp);
        // The popover and dialog providers must be rendered so that ShowAsync has a place to draw
        // the dialog.
        var host = ctx.Render(b => { b.OpenComponent<MudPopoverProvider>(0); b.CloseComponent(); b.OpenComponent<MudDialogProvider>(1); b.CloseComponent(); });
        // The call goes through InvokeAsync so the dialog opens on the renderer's dispatcher.
        await host.InvokeAsync(() => ctx.Services.GetRequiredService<IDialogService>().ShowAsync<VerVentasEnEsperaDialog>("Ventas en Espera"));
        // The test waits because the dialog loads its list asynchronously; with no range set, the
        // old entry is listed.
        host.WaitForAssertion(() => Assert.Contains("ESP-001", host.Markup), TimeSpan.FromSeconds(10));

        // El usuario elige solo hoy y luego borra el rango con la X del selector (que envía null).
        var selector = host.FindComponent<MudDateRangePicker>().Instance;
        // Raising DateRangeChanged directly acts like the user picking only today, which hides the
        // 40-day-old entry.
        await host.InvokeAsync(() => selector.DateRangeChanged.InvokeAsync(new DateRange(DateTime.Today, DateTime.Today)));
        host.WaitForAssertion(() => Assert.DoesNotContain("ESP-001", host.Markup), TimeSpan.FromSeconds(10));
        // ClearAsync sends a null range, and the entry must reappear, showing that null means no
        // date filter.
        await host.InvokeAsync(() => selector.ClearAsync());

        host.WaitForAssertion(() => Assert.Contains("ESP-001", host.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task VentaConSaldoPendienteSinCliente_SeRechazaSinTocarElStock()
    {
        using var scope = _app.Services.CreateScope();
        // Paying 20 of 60 leaves 40 pending on a sale with no client, which the service rejects.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => VenderAsync(scope.ServiceProvider, 1, 60m, null, (1, 20m, "USD", 1m)));

        Assert.Contains("requieren un cliente registrado", error.Message);
        // Stock stays at 50, so the rejection happens before any units are taken.
        Assert.Equal(50, StockArroz());
    }
}
