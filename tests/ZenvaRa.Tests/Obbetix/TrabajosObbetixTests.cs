/*
 * Integration tests that build the whole desktop app with MauiProgram.CreateMauiApp, seed its
 * store database with one administrator and two products, and then drive product import, purchases
 * with extra costs, payments, returns, cancellations, admin expenses and ticket printing through
 * the services the app registers. Each test opens its own DI scope, so the scoped StoreDbContext
 * and services resolved in one test share state with each other. Dialog tests render MudBlazor
 * dialogs with bUnit and fall back to that scope's provider, so the components reach the same
 * services the assertions query. Shared helpers register a purchase, log the single seeded user in
 * with chosen permissions, link "Transferencia" to a new bank account and record an admin expense.
 */
using Bunit;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using MudBlazor;
using MudBlazor.Services;
using OBBETIX.Desktop;
using OBBETIX.Desktop.Components.Pages.Compras;
using OBBETIX.Desktop.Models.Finanzas;
using OBBETIX.Desktop.Models.Inventario;
using OBBETIX.Desktop.Services.Export;
using OBBETIX.Desktop.Services.Finanzas;
using OBBETIX.Desktop.Services.Inventario;
using OBBETIX.Desktop.Services.Printing;
using OBBETIX.Desktop.Services.State;
using OBBETIX.Desktop.Services.Seguridad;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.DTOs.Abastecimiento;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.StoreLogic.Services.Abastecimiento;
using ZenvaRa.Compras.Shared.Enums;
using ZenvaRa.Compras.Shared.Ports;
using ZenvaRa.Compras.Shared.Services;
using ZenvaRa.Compras.UI.Components;
using ZenvaRa.Catalogo.Shared.DTOs;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.UI.Shared.Components.Finanzas;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Ports;
using Modulo = ZenvaRa.Compras.Shared.DTOs;

namespace ZenvaRa.Tests.Obbetix;

/// <summary>
/// Importación de productos, compra con costos adicionales pagada después, su listado en Compras
/// (pagos y devolución) y gastos de administración, por los servicios que registra MauiProgram, con las
/// llamadas que hacen ProductoImportDialog, NuevaCompra, VerCompras y sus diálogos, y GastosAdminPage.
/// </summary>
[Collection(nameof(ArranqueObbetixTests))]
public class TrabajosObbetixTests
{
    /// <summary>
    /// xUnit creates a new class instance for every test, so each test gets its own temporary
    /// folder and its own MauiApp built from it; the export and printing assertions check that
    /// files land under this folder.
    /// </summary>
    private readonly string _carpeta = Directory.CreateTempSubdirectory("obbetix-trabajos-").FullName;
    private readonly MauiApp _app;

    /// <summary>
    /// The environment variables are process-wide, so they are set before CreateMauiApp builds the
    /// app that the tests then use.
    /// </summary>
    public TrabajosObbetixTests()
    {
        // Points the data location at the temporary folder; the Excel export test expects the
        // generated file path to start with _carpeta.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _carpeta);
        // Two printer names separated by ';'; the ticket test expects the first one, "Tickets", to
        // be used when the request names no printer.
        Environment.SetEnvironmentVariable("IMPRESORAS", "Tickets;Etiquetas");
        // The ticket test later counts the files in impresiones/Tickets, so printed output is
        // expected in a subfolder named after the printer.
        Environment.SetEnvironmentVariable("IMPRESORAS_CARPETA", Path.Combine(_carpeta, "impresiones"));
        _app = MauiProgram.CreateMauiApp();

        // Seeding uses a scope of its own that is disposed when the constructor ends; tests read
        // the data back through fresh scopes.
        using var scope = _app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<StoreDbContext>();
        // The only user in the database; the tests pass Usuario_Id = 1 for it, and
        // EnSesionConPermisosAsync loads it with SingleAsync, so adding another user would break
        // that helper.
        db.Usuarios.Add(new Usuario { Documento = "1", NombreCompleto = "Admin", Contrasena = "x", Estado = true, Rol = new Rol { Descripcion = "Administrador" } });
        // Martillo (code F-001, one "UND" presentation of 1 unit) is the product whose stock the
        // purchase tests check; their assertions assume its stock starts at 0, since receiving 10
        // units gives 10.
        db.Productos.Add(new Producto
        {
            Codigo = "F-001", NombreProducto = "Martillo", Estado = true, FechaRegistro = DateTime.Now,
            Categoria = new Categoria { Descripcion = "Ferreteria", Estado = true },
            Presentaciones = { new PresentacionProducto { Descripcion = "UND", Unidades = 1, Estado = true } }
        });
        // Pintura is inserted second, so ordering by IdProducto puts it at index 1 in the credit
        // purchase test.
        db.Productos.Add(new Producto
        {
            Codigo = "P-001", NombreProducto = "Pintura", Estado = true, FechaRegistro = DateTime.Now,
            Categoria = new Categoria { Descripcion = "Pinturas", Estado = true },
            Presentaciones = { new PresentacionProducto { Descripcion = "UND", Unidades = 1, Estado = true } }
        });
        // One SaveChanges inserts each product together with its new category and presentation.
        db.SaveChanges();
    }

    [Fact]
    public async Task Importar_productos_desde_Excel_inserta_crea_categorias_y_reporta_las_filas_malas()
    {
        // The workbook lives in the per-test folder, so it cannot clash with files from other
        // tests.
        var archivo = Path.Combine(_carpeta, "productos.xlsx");
        using (var libro = new XLWorkbook())
        {
            var hoja = libro.AddWorksheet("P");
            // InsertData writes the header in sheet row 1 and data in rows 2 to 5: row 2 names the
            // existing category in lower case and leaves the code empty, row 3 brings a new
            // category, row 4 has no name and row 5 reuses the seeded code F-001.
            hoja.Cell(1, 1).InsertData(new[]
            {
                new[] { "Nombre", "Categoría", "Código", "Descripción" },
                new[] { "Destornillador", "ferreteria", "", "Plano" },
                new[] { "Serrucho", "Herramientas", "H-001", "" },
                new[] { "", "Herramientas", "H-002", "sin nombre" },
                new[] { "Martillo grande", "Ferreteria", "F-001", "código ya usado" }
            });
            libro.SaveAs(archivo);
        }

        using var scope = _app.Services.CreateScope();
        // A batch size of 250 is larger than the four data rows, so the whole sheet fits in one
        // batch.
        var resultado = await scope.ServiceProvider.GetRequiredService<IInventarioCrudService>()
            .ImportProductosDesdeExcelAsync(new ProductoImportRequest { FilePath = archivo, BatchSize = 250 });

        // Four rows are read: the header row is not counted.
        Assert.Equal(4, resultado.TotalRowsRead);
        // Only rows 2 and 3 are inserted; the nameless row and the duplicate code are rejected.
        Assert.Equal(2, resultado.ProductosInsertados);
        // "ferreteria" es la categoría existente; solo "Herramientas" es nueva.
        Assert.Equal(1, resultado.CategoriasCreadas);
        // Error row numbers are sheet rows, counting the header as row 1, so the bad data rows are
        // reported as 4 and 5.
        Assert.Equal(new[] { 4, 5 }, resultado.Errores.Select(e => e.RowNumber));
        // Errores[1] is row 5, whose message is expected to quote the duplicated code.
        Assert.Contains("'F-001'", resultado.Errores[1].Message);

        var db = scope.ServiceProvider.GetRequiredService<StoreDbContext>();
        var destornillador = await db.Productos.Include(p => p.Categoria).Include(p => p.Presentaciones).AsNoTracking().SingleAsync(p => p.NombreProducto == "Destornillador");
        // The lower-case "ferreteria" was matched to the existing category, so the product carries
        // the seeded spelling rather than a new category.
        Assert.Equal("Ferreteria", destornillador.Categoria!.Descripcion);
        // Código generado por categoría: la segunda de Ferreteria.
        Assert.Equal("FE-00002", destornillador.Codigo);
        // The importer gives the new product exactly one presentation.
        Assert.Single(destornillador.Presentaciones);
    }

    [Fact]
    public async Task Compra_a_credito_reparte_el_costo_adicional_por_valor_y_se_paga_despues()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var db = sp.GetRequiredService<StoreDbContext>();
        // The supplier is saved first so its generated IdProveedor can go into the purchase DTO.
        var proveedor = new Proveedor { Documento = "20123456789", RazonSocial = "Ferretera Sur" };
        db.Proveedores.Add(proveedor);
        await db.SaveChangesAsync();
        // Ordering by IdProducto makes productos[0] the Martillo and productos[1] the Pintura, as
        // seeded.
        var productos = await db.Productos.Include(p => p.Presentaciones).AsNoTracking().OrderBy(p => p.IdProducto).ToListAsync();
        // The first active payment form of the finance catalog; the test only needs one that is
        // enabled.
        var efectivo = (await sp.GetRequiredService<IFinanzasCrudService>().GetFormasPagoAsync()).First(f => f.Estado);
        var compras = sp.GetRequiredService<ICompraService>();

        // 10 x 8 + 5 x 20 = 180; el flete de 30 se reparte por valor: 13.33 y 16.67.
        var idCompra = await compras.RegistrarCompraAsync(new RegistrarCompraDTO
        {
            Proveedor_Id = proveedor.IdProveedor, Usuario_Id = 1, TipoDocumento = "Factura", NumeroFactura = "F001-101",
            FechaEmision = DateTime.Now, MontoTotalFactura = 180m, EstadoOrden = "RECIBIDA", MetodoProrrateo = "VALOR",
            Detalles =
            {
                new() { Producto_Id = productos[0].IdProducto, Presentacion_Id = productos[0].Presentaciones.Single().IdPresentacion, CantidadPresentacion = 10, Cantidad = 10, CostoUnitario = 8m },
                new() { Producto_Id = productos[1].IdProducto, Presentacion_Id = productos[1].Presentaciones.Single().IdPresentacion, CantidadPresentacion = 5, Cantidad = 5, CostoUnitario = 20m }
            },
            CostosAdicionales = { new() { Concepto = "Flete Proveedor", CategoriaCosto = "ORIGEN", Monto = 30m } }
        });

        var detalle = await compras.ObtenerDetalleProductosAsync(idCompra);
        // Landed unit costs follow from the cent-rounded freight shares: (80 + 13.33) / 10 = 9.333
        // and (100 + 16.67) / 5 = 23.334.
        Assert.Equal(new decimal?[] { 9.333m, 23.334m }, detalle.Select(d => d.CostoUnitarioRealLanded));
        // The freight is stored as the purchase's additional costs, still adding up to 30.
        Assert.Equal(30m, (await compras.ObtenerCostosCompraAsync(idCompra)).Sum(c => c.Monto));

        // Each call records one payment and reloads the purchase with AsNoTracking, so the figures
        // come from the database and not from an entity tracked earlier; the "0.##" format drops
        // trailing zeros, so 100.00 prints as "100".
        async Task<string> PagarAsync(decimal monto)
        {
            await compras.RegistrarPagoCompraAsync(idCompra, new RegistrarPagoCompraDTO
            {
                Usuario_Id = 1, Descripcion = "Pago compra F001-101", MontoTotal = monto,
                Detalles = { new() { FormaPago_Id = efectivo.IdFormaPago, Monto = monto } }
            });
            var compra = await db.Compras.AsNoTracking().SingleAsync(c => c.IdCompra == idCompra);
            return $"{compra.EstadoPago} {compra.MontoPagado:0.##} {compra.MontoPendiente:0.##}";
        }

        // 100 of 180 leaves 80 pending and the state Parcial; the next 80 settles the purchase.
        Assert.Equal("Parcial 100 80", await PagarAsync(100m));
        Assert.Equal("Pagado 180 0", await PagarAsync(80m));
        // Each call is stored as its own payment record.
        Assert.Equal(2, (await compras.ObtenerPagosCompraAsync(idCompra)).Count);

        // Un pago inicial sin formas de pago se rechaza sin guardar una orden marcada como pagada.
        var ordenes = await db.Compras.CountAsync();
        // The initial payment declares 80 but carries no payment lines, which is expected to throw
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => compras.RegistrarCompraAsync(new RegistrarCompraDTO
        {
            Proveedor_Id = proveedor.IdProveedor, Usuario_Id = 1, NumeroFactura = "F001-102", MontoTotalFactura = 80m,
            Detalles = { new() { Producto_Id = productos[0].IdProducto, Presentacion_Id = productos[0].Presentaciones.Single().IdPresentacion, CantidadPresentacion = 10, Cantidad = 10, CostoUnitario = 8m } },
            PagoInicial = new RegistrarPagoCompraDTO { Usuario_Id = 1, MontoTotal = 80m }
        }));
        // The purchase count is unchanged, so the rejected purchase was not saved at all.
        Assert.Equal(ordenes, await db.Compras.CountAsync());
    }

    /// <summary>
    /// Registers 10 Martillos at 10 (100) plus 20 of freight, 120 landed, from a new supplier;
    /// "RECIBIDA" adds the 10 units to stock at once, "PENDIENTE" leaves stock at 0 until
    /// reception.
    /// </summary>
    private async Task<int> RegistrarCompraAsync(IServiceProvider sp, string estadoOrden)
    {
        var db = sp.GetRequiredService<StoreDbContext>();
        var proveedor = new Proveedor { Documento = "20999999999", RazonSocial = "Ferretera Norte" };
        db.Proveedores.Add(proveedor);
        await db.SaveChangesAsync();
        // The Martillo is found by its seeded code F-001 and has a single presentation.
        var martillo = await db.Productos.Include(p => p.Presentaciones).AsNoTracking().SingleAsync(p => p.Codigo == "F-001");
        return await sp.GetRequiredService<ICompraService>().RegistrarCompraAsync(new RegistrarCompraDTO
        {
            Proveedor_Id = proveedor.IdProveedor, Usuario_Id = 1, TipoDocumento = "Factura", NumeroFactura = "F002-7",
            FechaEmision = DateTime.Now, MontoTotalFactura = 100m, EstadoOrden = estadoOrden,
            Detalles = { new() { Producto_Id = martillo.IdProducto, Presentacion_Id = martillo.Presentaciones.Single().IdPresentacion, CantidadPresentacion = 10, Cantidad = 10, CostoUnitario = 10m } },
            CostosAdicionales = { new() { Concepto = "Flete Proveedor", CategoriaCosto = "ORIGEN", Monto = 20m } }
        });
    }

    /// <summary>
    /// AsNoTracking makes every call query the database, so the stock changed by other services is
    /// read rather than a stale tracked entity.
    /// </summary>
    private static async Task<int> StockMartilloAsync(IServiceProvider sp) =>
        (await sp.GetRequiredService<StoreDbContext>().Productos.AsNoTracking().SingleAsync(p => p.Codigo == "F-001")).StockActual;

    [Fact]
    public async Task Compra_del_store_se_lista_en_Compras_se_paga_en_dos_partes_y_una_devolucion_parcial_baja_el_stock()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        // Goes through the store-level ICompraService, while the rest of the test uses the Compras
        // module's IComprasService and IComprasRepository on the same purchase.
        var idCompra = await RegistrarCompraAsync(sp, "RECIBIDA");
        var efectivo = (await sp.GetRequiredService<IFinanzasCrudService>().GetFormasPagoAsync()).First(f => f.Estado);
        var compras = sp.GetRequiredService<IComprasService>();
        var repositorio = sp.GetRequiredService<IComprasRepository>();

        async Task<string> PagarAsync(decimal monto)
        {
            // Lo que ModalPagarCompra envía por cada forma de pago capturada.
            await compras.RegistrarPagoCompraAsync(idCompra, new Modulo.RegistrarPagoCompraDTO { IdCuentaFinanciera = 1, FormaPago = efectivo.Nombre, Monto = monto, Moneda = "USD" });
            // Assert.Single relies on this test's database holding only the purchase registered
            // above.
            var compra = Assert.Single((await compras.BuscarComprasAsync(new Modulo.FiltroComprasDTO())).Items);
            return $"{compra.EstadoPago} {compra.GranTotalLanded:0.##} {compra.MontoPagado:0.##} {compra.MontoPendiente:0.##}";
        }

        // GranTotalLanded is 100 + 20 freight = 120; paying 40 leaves 60 and PARCIAL, and 60 more
        // gives PAGADO with 0 pending (the module reports the state in upper case).
        Assert.Equal("PARCIAL 120 40 60", await PagarAsync(40m));
        Assert.Equal("PAGADO 120 100 0", await PagarAsync(60m));
        // The repository returns the two payments in the order they were made.
        Assert.Equal(new[] { 40m, 60m }, (await repositorio.ObtenerPagosCompraAsync(idCompra)).Select(p => p.Monto));
        // Un asiento por pago: el servicio del módulo no los asienta otra vez.
        Assert.Equal(2, await sp.GetRequiredService<FinanzasDbContext>().MovimientosFinancieros.CountAsync(m => m.ReferenciaId == idCompra));
        // The single freight cost of the helper purchase is reported as 20.
        Assert.Equal(20m, Assert.Single(await repositorio.ObtenerCostosCompraAsync(idCompra)).Monto);

        // The purchase has one detail line, whose id the return refers to.
        var linea = Assert.Single(await repositorio.ObtenerDetalleProductosAsync(idCompra));
        await compras.RegistrarDevolucionAsync(new Modulo.RegistrarDevolucionCompraDTO
        {
            IdCompra = idCompra, NumeroNotaCreditoProveedor = "NC-01", Motivo = "Mangos rotos",
            ItemsADevolver = { new() { IdDetalleCompraOriginal = linea.IdDetalleCompra, CantidadADevolver = 3 } }
        });

        // 3 returned units are reversed at the invoice cost of 10 each, 30, not at the landed 12,
        // which would give 36.
        Assert.Equal(30m, Assert.Single(await repositorio.ObtenerDevolucionesCompraAsync(idCompra)).MontoTotalReversado);
        // Stock falls from 10 received to 10 − 3 = 7.
        Assert.Equal(7, await StockMartilloAsync(sp));
    }

    [Fact]
    public async Task Compra_pendiente_se_recibe_desde_Compras_y_anular_sin_permiso_se_rechaza()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        // A pending purchase leaves stock at 0 until it is marked as received.
        var idCompra = await RegistrarCompraAsync(sp, "PENDIENTE");
        var compras = sp.GetRequiredService<IComprasService>();
        var repositorio = sp.GetRequiredService<IComprasRepository>();
        // The listing flags the purchase as waiting for reception.
        Assert.True(Assert.Single((await compras.BuscarComprasAsync(new Modulo.FiltroComprasDTO())).Items).PendienteDeRecepcion);

        // Lo que hace "Marcar recibida" en VerCompras.
        var compra = (await repositorio.ObtenerCompraPorIdAsync(idCompra))!;
        // Setting FechaRecepcion and saving through the repository is what receives the goods: the
        // stock reaches 10 and the purchase shows COMPLETA afterwards.
        compra.FechaRecepcion = DateTime.Now;
        await repositorio.ActualizarCompraAsync(compra);

        Assert.Equal(10, await StockMartilloAsync(sp));
        Assert.Equal("COMPLETA", Assert.Single((await compras.BuscarComprasAsync(new Modulo.FiltroComprasDTO())).Items).EstadoCompra);
        // Sin sesión no hay permiso Compras.Ordenes.Anular.
        await Assert.ThrowsAsync<InvalidOperationException>(() => compras.AnularCompraAsync(idCompra, "Error de carga"));
        // The failed cancellation left the order in RECIBIDA.
        Assert.Equal(EstadoFacturaCompra.RECIBIDA, Assert.Single((await compras.BuscarComprasAsync(new Modulo.FiltroComprasDTO())).Items).EstadoOrden);
    }

    /// <summary>Abre un diálogo de Compras como lo abren sus páginas, con los servicios de MauiProgram.</summary>
    private static async Task<IRenderedComponent<IComponent>> AbrirDialogoAsync<TDialogo>(BunitContext ctx, IServiceProvider sp, DialogParameters parametros) where TDialogo : IComponent
    {
        // Loose mode makes MudBlazor's JavaScript calls return defaults instead of failing the
        // render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Registers the MudBlazor services, among them the IDialogService used below.
        ctx.Services.AddMudServices();
        // Anything not registered in the bUnit container is resolved from the app scope, so a test
        // that registers its own IComprasService first replaces only that service.
        ctx.Services.AddFallbackServiceProvider(sp);
        // Dialogs render inside MudDialogProvider and menus of selects and autocompletes inside
        // MudPopoverProvider, so the host holds both and the dialog's markup is found in the host.
        var host = ctx.Render(b => { b.OpenComponent<MudPopoverProvider>(0); b.CloseComponent(); b.OpenComponent<MudDialogProvider>(1); b.CloseComponent(); });
        // ShowAsync runs on the renderer's dispatcher; the dialog needs no title for these tests.
        await host.InvokeAsync(() => ctx.Services.GetRequiredService<IDialogService>().ShowAsync<TDialogo>("", parametros));
        return host;
    }

    [Fact]
    public async Task Pagar_compra_con_la_linea_de_pago_en_cero_no_deja_confirmar_la_captura_anterior()
    {
        using var scope = _app.Services.CreateScope();
        await using var ctx = new BunitContext();
        // No purchase needs to exist for id 1: the dialog only captures the payment, and the
        // confirm button is what the test checks.
        var host = await AbrirDialogoAsync<ModalPagarCompra>(ctx, scope.ServiceProvider, new DialogParameters { { "IdCompra", 1L }, { "SaldoPendiente", 15m }, { "MonedaCodigo", "USD" } });
        // The button is looked up on each call because MudBlazor re-renders replace the elements.
        var confirmar = () => host.FindAll("button").Single(b => b.TextContent.Contains("Confirmar Pago"));
        // With a pending balance of 15, the dialog starts ready to confirm.
        host.WaitForAssertion(() => Assert.False(confirmar().HasAttribute("disabled")), TimeSpan.FromSeconds(10));

        // Puts 0 into the amount field of the payment line inside MovimientoFinancieroComponent.
        await host.InvokeAsync(() => host.FindComponent<MovimientoFinancieroComponent>().FindComponent<MudNumericField<decimal>>().Find("input").ChangeAsync(new() { Value = "0" }));

        // After the amount becomes 0 the button has to turn disabled, so the earlier valid capture
        // cannot be confirmed.
        host.WaitForAssertion(() => Assert.True(confirmar().HasAttribute("disabled")), TimeSpan.FromSeconds(10));
    }

    /// <summary>Servicio de Compras que anota los pagos pedidos; el segundo pago falla.</summary>
    private sealed class ComprasAnotadas : IComprasService
    {
        /// <summary>
        /// Payments that succeeded, in the order the dialog sent them.
        /// </summary>
        public List<Modulo.RegistrarPagoCompraDTO> Pagos { get; } = new();
        /// <summary>
        /// Counts every call, including the failing one, so the third call succeeds again.
        /// </summary>
        private int _llamadasPago;

        public Task RegistrarPagoCompraAsync(long idCompra, Modulo.RegistrarPagoCompraDTO dto, CancellationToken ct = default)
        {
            // The second call throws before recording, so only payments that went through appear
            // in Pagos.
            if (++_llamadasPago == 2) throw new InvalidOperationException("Banco sin conexión");
            Pagos.Add(dto);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The members the payment dialog does not use throw NotSupportedException, which makes the
        /// test fail if the dialog calls any of them.
        /// </summary>
        public Task<long> RegistrarDevolucionAsync(Modulo.RegistrarDevolucionCompraDTO dto, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<long> RegistrarCompraAsync(Modulo.RegistrarCompraDTO dto, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<long> CrearOrdenCompraAsync(Modulo.RegistrarOrdenCompraDTO dto, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<long> ConvertirOrdenACompraAsync(long idOrden, Modulo.RegistrarCompraDTO datosFactura, CancellationToken ct = default) => throw new NotSupportedException();
        public Task AnularCompraAsync(long idCompra, string motivo, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<Modulo.ResultadoPaginadoComprasDTO> BuscarComprasAsync(Modulo.FiltroComprasDTO filtro, CancellationToken ct = default) => throw new NotSupportedException();
    }

    [Fact]
    public async Task Pagar_compra_en_dos_formas_con_la_segunda_fallida_y_corregida_no_repite_la_primera_ni_la_retencion()
    {
        using var scope = _app.Services.CreateScope();
        await using var ctx = new BunitContext();
        var compras = new ComprasAnotadas();
        // Registered before the dialog opens, so it takes precedence over the app's
        // IComprasService from the fallback provider.
        ctx.Services.AddSingleton<IComprasService>(compras);
        var host = await AbrirDialogoAsync<ModalPagarCompra>(ctx, scope.ServiceProvider, new DialogParameters { { "IdCompra", 1L }, { "SaldoPendiente", 100m }, { "MonedaCodigo", "USD" } });
        // Both helpers find the element inside InvokeAsync, right before its event, because the
        // dialog re-renders in between.
        Task Boton(string texto) => host.InvokeAsync(() => host.FindAll("button").Single(b => b.TextContent.Contains(texto)).ClickAsync(new()));
        Task Campo(int i, string valor) => host.InvokeAsync(() => host.FindComponents<MudNumericField<decimal>>()[i].Find("input").ChangeAsync(new() { Value = valor }));
        // Waits until the total, retention and first payment line fields have rendered.
        host.WaitForAssertion(() => Assert.Equal(3, host.FindComponents<MudNumericField<decimal>>().Count), TimeSpan.FromSeconds(10));

        // Total, retención y la línea de pago; la segunda línea propone los 60 que faltan.
        await Campo(1, "5");
        // Field 2 is the first payment line: 40 of the 100 due.
        await Campo(2, "40");
        await Boton("Agregar forma de pago");
        // The first payment goes through (call 1) and the second fails with the simulated bank
        // error (call 2).
        await Boton("Confirmar Pago");
        // El usuario cambia la forma de pago de la línea que falló y vuelve a confirmar.
        var otra = (await scope.ServiceProvider.GetRequiredService<ZenvaRa.Finanzas.Shared.Services.IFormaPagoService>().ObtenerTodasAsync())
            .First(f => f.Estado && f.Nombre != compras.Pagos[0].FormaPago);
        // The second MudSelect<int> is the payment form of the second line; raising ValueChanged
        // changes it as a user choice would.
        await host.InvokeAsync(() => host.FindComponents<MudSelect<int>>()[1].Instance.ValueChanged.InvokeAsync(otra.IdFormaPago));
        // Call 3 succeeds, so only the corrected line may be sent this time.
        await Boton("Confirmar Pago");

        // Exactly two payments are recorded: 40 with the retention of 5, and 60 with no retention,
        // so neither the first line nor the retention was sent twice.
        Assert.Equal(new[] { (40m, 5m), (60m, 0m) }, compras.Pagos.Select(p => (p.Monto, p.MontoRetencionFiscal)));
        Assert.Equal(otra.Nombre, compras.Pagos[1].FormaPago);
    }

    [Fact]
    public async Task Compra_por_cajas_de_doce_lleva_el_costo_por_unidad_y_la_caja_a_su_precio()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var db = sp.GetRequiredService<StoreDbContext>();
        var proveedor = new Proveedor { Documento = "20555555555", RazonSocial = "Ferretera Este" };
        var martillo = await db.Productos.AsNoTracking().SingleAsync(p => p.Codigo == "F-001");
        // A 12-unit box presentation of the Martillo, saved with the supplier so both get their
        // ids.
        var caja = new PresentacionProducto { IdProducto = martillo.IdProducto, Descripcion = "CAJA 12", Unidades = 12, Estado = true };
        db.AddRange(proveedor, caja);
        await db.SaveChangesAsync();
        var compras = sp.GetRequiredService<ICompraService>();

        // 2 cajas de 12 a 120 = 240; el flete de 48 son 2 por unidad: 10 + 2 = 12 la unidad y 144 la caja.
        var idCompra = await compras.RegistrarCompraAsync(new RegistrarCompraDTO
        {
            Proveedor_Id = proveedor.IdProveedor, Usuario_Id = 1, TipoDocumento = "Factura", NumeroFactura = "F003-1",
            FechaEmision = DateTime.Now, MontoTotalFactura = 240m, EstadoOrden = "RECIBIDA",
            Detalles = { new() { Producto_Id = martillo.IdProducto, Presentacion_Id = caja.IdPresentacion, CantidadPresentacion = 2, Cantidad = 24, CostoUnitario = 120m } },
            CostosAdicionales = { new() { Concepto = "Flete", CategoriaCosto = "LOGISTICA_INTERNACIONAL", Monto = 48m } }
        });

        // (240 + 48) / 24 units = 12 per unit.
        Assert.Equal(12m, Assert.Single(await compras.ObtenerDetalleProductosAsync(idCompra)).CostoUnitarioRealLanded);
        // The box's purchase price is updated to 12 × 12 = 144.
        Assert.Equal(144m, (await db.PresentacionesProductos.AsNoTracking().SingleAsync(p => p.IdPresentacion == caja.IdPresentacion)).PrecioCompra);
    }

    [Fact]
    public async Task Orden_con_dos_productos_del_catalogo_se_recibe_en_Nueva_compra_con_sus_lineas()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var db = sp.GetRequiredService<StoreDbContext>();
        var proveedor = new Proveedor { Documento = "20999999999", RazonSocial = "Ferretera Norte" };
        db.Proveedores.Add(proveedor);
        await db.SaveChangesAsync();
        await using var ctx = new BunitContext();
        // The new-order dialog opens with no parameters, as it does from its page.
        var host = await AbrirDialogoAsync<ModalNuevaOrdenCompra>(ctx, sp, new DialogParameters());

        // Cada elemento se busca en el despachador justo antes de su evento: MudBlazor vuelve a pintar el diálogo en segundo plano.
        Task Boton(string texto) => host.InvokeAsync(() => host.FindAll("button").Single(b => b.TextContent.Contains(texto)).ClickAsync(new()));
        // The index i counts only the numeric fields of type T, so int and decimal fields are
        // numbered separately.
        Task Campo<T>(int i, string valor) => host.InvokeAsync(() => host.FindComponents<MudNumericField<T>>()[i].Find("input").ChangeAsync(new() { Value = valor }));
        // Chooses the supplier by its id, cast to long to match the select's value type.
        await host.InvokeAsync(() => host.FindComponent<MudSelect<long>>().Instance.SelectOption((long)proveedor.IdProveedor));
        await Boton("Agregar ítem");
        // Each tuple holds the search text, the quantity and the unit cost; the Martillo is found
        // by its name in lower case and the Pintura by its code.
        var lineas = new[] { ("martillo", "4", "15"), ("P-001", "2", "30") };
        for (var i = 0; i < lineas.Length; i++)
        {
            var producto = host.FindComponents<MudAutocomplete<ProductoDto>>()[i];
            // Calls the autocomplete's search directly and expects exactly one product for each
            // text.
            var elegido = Assert.Single(await producto.Instance.SearchFunc!(lineas[i].Item1, default));
            await host.InvokeAsync(() => producto.Instance.SelectOptionAsync(elegido));
            // Int field i is the quantity of line i.
            await Campo<int>(i, lineas[i].Item2);
            // El primer campo decimal es la tasa de la orden.
            await Campo<decimal>(i + 1, lineas[i].Item3);
        }
        // Creating the order saves it; the assertion after it expects exactly one order from
        // ObtenerOrdenesAsync(1).
        await Boton("Crear Orden");
        var orden = Assert.Single(await sp.GetRequiredService<IComprasRepository>().ObtenerOrdenesAsync(1));

        // The query string makes NuevaCompra load that order when it renders.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo($"/compras/nueva?idOrden={orden.IdOrdenCompra}");
        // The cart is read from IAppStateStore resolved in the test scope, so the page and the
        // test must get the same instance; each line keeps its product code, the UND presentation,
        // its quantity and its cost.
        ctx.Render<NuevaCompra>().WaitForAssertion(() => Assert.Equal(new[] { ("F-001", "UND", 4, 15m), ("P-001", "UND", 2, 30m) },
            sp.GetRequiredService<IAppStateStore>().Compras.CartLines.Select(l => (l.Producto.Codigo, l.Presentacion.Descripcion, l.CantidadPresentacion, l.CostoUnitario))), TimeSpan.FromSeconds(10));
    }

    /// <summary>El usuario de la prueba queda en sesión con su rol limitado a los permisos dados.</summary>
    private static async Task EnSesionConPermisosAsync(IServiceProvider sp, params string[] permisos)
    {
        // SingleAsync relies on the constructor having seeded exactly one user.
        var usuario = await sp.GetRequiredService<StoreDbContext>().Usuarios.Include(u => u.Rol).SingleAsync();
        var autorizacion = sp.GetRequiredService<IAuthorizationPermissionService>();
        // Replaces the permissions of the user's role with exactly the given list.
        await autorizacion.GuardarPermisosRolAsync(usuario.IdRol, permisos);
        await sp.GetRequiredService<IUserSessionService>().SetCurrentUserAsync(usuario);
        // Permissions are saved and the user set before this reload, so the active session picks
        // up the new list.
        await autorizacion.RecargarPermisosSesionActivaAsync();
    }

    [Fact]
    public async Task Compra_pagada_en_parte_por_transferencia_se_anula_desde_Compras_el_banco_vuelve_y_deja_de_deberse()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var idCompra = await RegistrarCompraAsync(sp, "RECIBIDA");
        // Only the bank id is needed here; the helper also links "Transferencia" to that bank.
        var (_, idBanco) = await TransferenciaConBancoAsync(sp);
        var tesoreria = sp.GetRequiredService<ITesoreriaService>();
        var efectivo = (await sp.GetRequiredService<IFinanzasCrudService>().GetFormasPagoAsync()).First(f => f.Estado);
        var compras = sp.GetRequiredService<IComprasService>();
        // 40 is paid in cash and 30 by transfer, so only the 30 leaves the bank account.
        foreach (var (forma, monto) in new[] { (efectivo.Nombre, 40m), ("Transferencia", 30m) })
            await compras.RegistrarPagoCompraAsync(idCompra, new Modulo.RegistrarPagoCompraDTO { IdCuentaFinanciera = 1, FormaPago = forma, Monto = monto, Moneda = "USD" });
        // The computed bank balance shows the outgoing 30.
        Assert.Equal(-30m, await tesoreria.ObtenerSaldoCalculadoAsync(idBanco));

        // Lo que hace "Anular" en VerCompras.
        await EnSesionConPermisosAsync(sp, "Compras.Ordenes.Anular");
        // The user now holds Compras.Ordenes.Anular, so the cancellation goes through.
        await compras.AnularCompraAsync(idCompra, "Anulada desde el listado de compras");

        // Cancelling reverses the transfer, bringing the bank balance back to 0.
        Assert.Equal(0m, await tesoreria.ObtenerSaldoCalculadoAsync(idBanco));
        // The 10 received units are taken out again.
        Assert.Equal(0, await StockMartilloAsync(sp));
        // Once cancelled, the purchase is listed neither as pending payment nor as having a
        // balance.
        Assert.Empty((await compras.BuscarComprasAsync(new Modulo.FiltroComprasDTO { EstadoPago = EstadoPagoCompra.PENDIENTE })).Items);
        Assert.Empty((await compras.BuscarComprasAsync(new Modulo.FiltroComprasDTO { SoloConSaldoPendiente = true })).Items);
    }

    /// <summary>"Transferencia" enlazada a una cuenta bancaria nueva, como en Finanzas › Formas de pago.</summary>
    internal static async Task<(FormaPago Transferencia, long IdBanco)> TransferenciaConBancoAsync(IServiceProvider sp)
    {
        // Creates the bank account the transfer payment form will point to.
        var banco = await sp.GetRequiredService<ITesoreriaService>().CrearCuentaAsync(new CrearCuentaBancariaDto(null, "Banco Uno", TipoCuentaBancaria.Corriente, "0102-1", "Empresa", "USD", true, 1000m, 2));
        var finanzas = sp.GetRequiredService<IFinanzasCrudService>();
        // Single expects the finance catalog to hold exactly one payment form named
        // "Transferencia".
        var transferencia = (await finanzas.GetFormasPagoAsync()).Single(f => f.Nombre == "Transferencia");
        transferencia.IdCuentaBancaria = banco.IdCuenta;
        // Saving the link is what makes later transfer payments move this bank's balance.
        await finanzas.UpsertFormaPagoAsync(transferencia);
        return (transferencia, banco.IdCuenta);
    }

    [Fact]
    public async Task Anular_desde_Compras_una_compra_sin_recibir_no_toca_el_stock()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        // The purchase is never received, so its stock stays at 0.
        var idCompra = await RegistrarCompraAsync(sp, "PENDIENTE");
        await EnSesionConPermisosAsync(sp, "Compras.Ordenes.Anular");

        await sp.GetRequiredService<IComprasService>().AnularCompraAsync(idCompra, "Anulada desde el listado de compras");

        // The purchase is listed as ANULADA.
        Assert.Equal(EstadoFacturaCompra.ANULADA, Assert.Single((await sp.GetRequiredService<IComprasService>().BuscarComprasAsync(new Modulo.FiltroComprasDTO())).Items).EstadoOrden);
        // Stock stays at 0: nothing was received, so nothing is taken out.
        Assert.Equal(0, await StockMartilloAsync(sp));
    }

    [Fact]
    public async Task Anular_desde_Compras_una_compra_de_un_dia_anterior_se_rechaza_con_su_motivo()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var idCompra = await RegistrarCompraAsync(sp, "RECIBIDA");
        // The purchase is backdated to yesterday and saved, which puts it before the current day.
        var db = sp.GetRequiredService<StoreDbContext>();
        (await db.Compras.SingleAsync(c => c.IdCompra == idCompra)).FechaRegistro = DateTime.Today.AddDays(-1);
        await db.SaveChangesAsync();
        await EnSesionConPermisosAsync(sp, "Compras.Ordenes.Anular");

        // Even with the permission, cancelling a purchase registered on an earlier day is
        // rejected.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => sp.GetRequiredService<IComprasService>().AnularCompraAsync(idCompra, "Anulada desde el listado de compras"));
        // The message gives the reason, a date earlier than today.
        Assert.Contains("fecha anterior", error.Message);
        // The rejection leaves the 10 received units in stock.
        Assert.Equal(10, await StockMartilloAsync(sp));
    }

    /// <summary>Lo que guarda GastosAdminPage: un gasto pagado con una sola forma de pago.</summary>
    internal static Task<int> RegistrarGastoAdminAsync(IServiceProvider sp, int idCategoria, string concepto, decimal monto, FormaPago forma) =>
        sp.GetRequiredService<IGastosAdminService>().RegistrarGastoAdminAsync(
            new Gasto { IdUsuario = 1, IdCategoria = idCategoria, Descripcion = concepto, FechaRegistro = DateTime.Now, Estado = true },
            new List<MovimientoPagoItem> { new() { IdFormaPago = forma.IdFormaPago, FormaPagoNombre = forma.Nombre, Monto = monto } },
            monto, forma.Nombre, "-", "USD", 1m);

    [Fact]
    public async Task Gasto_admin_con_su_categoria_se_registra_se_anula_y_el_listado_se_exporta()
    {
        using var scope = _app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        // The true flag of the new category shows up later as EsGastoFijo in the listing.
        var categoria = await sp.GetRequiredService<ICategoriaGastoService>().CrearCategoriaAsync("Servicios básicos", true);
        var efectivo = (await sp.GetRequiredService<IFinanzasCrudService>().GetFormasPagoAsync()).First(f => f.Estado);
        var (transferencia, idBanco) = await TransferenciaConBancoAsync(sp);
        var gastos = sp.GetRequiredService<IGastosAdminService>();

        // 45 paid in cash does not touch the bank account.
        await RegistrarGastoAdminAsync(sp, categoria.IdCategoria, "Internet diciembre", 45m, efectivo);
        // 120 paid by transfer is drawn from the linked bank; its id is kept for the cancellation.
        var idReparacion = await RegistrarGastoAdminAsync(sp, categoria.IdCategoria, "Reparación de vitrina", 120m, transferencia);
        // 45 + 120 = 165 before any cancellation.
        Assert.Equal(165m, (await gastos.ObtenerGastosAsync()).Sum(g => g.MontoBase));
        // Only the transfer expense shows in the bank balance: −120.
        Assert.Equal(-120m, await sp.GetRequiredService<ITesoreriaService>().ObtenerSaldoCalculadoAsync(idBanco));

        // Cancelling reports success and returns the 120 to the bank.
        Assert.True(await gastos.AnularGastoAdminAsync(idReparacion));
        Assert.Equal(0m, await sp.GetRequiredService<ITesoreriaService>().ObtenerSaldoCalculadoAsync(idBanco));
        var listado = await gastos.ObtenerGastosAsync();
        // The cancelled expense no longer appears, leaving only the internet expense with its
        // category name.
        var gasto = Assert.Single(listado);
        Assert.Equal(("Internet diciembre", "Servicios básicos", true, 45m), (gasto.Concepto, gasto.Categoria, gasto.EsGastoFijo, gasto.MontoBase));

        // Exports the listing with two columns under the given file name and sheet name, as the
        // expenses page does.
        var ruta = await sp.GetRequiredService<IExcelExportService>().ExportAsync(listado,
            new List<ExcelExportColumn<GastoListadoDto>> { new("Concepto", g => g.Concepto), new("Monto Base ($)", g => g.MontoBase) },
            "Gastos_Administrativos", "Administración");
        using var libro = new XLWorkbook(ruta);
        // The export lands under the per-test data folder set through XDG_DATA_HOME.
        Assert.StartsWith(_carpeta, ruta);
        // Row 1 holds the headers, so row 2, column 2 is the amount of the only expense.
        Assert.Equal(45m, libro.Worksheet(1).Cell(2, 2).GetValue<decimal>());
    }

    [Fact]
    public async Task Ticket_sin_impresora_configurada_nombra_la_impresora_a_la_que_se_envio()
    {
        // The ticket service is taken from the root provider, without a scope.
        var tickets = _app.Services.GetRequiredService<ISaleTicketService>();
        // An empty printer name leaves the choice to the configured printers.
        var request = tickets.BuildRequest(new Venta { NumeroComprobante = "FAC-000001", TotalFinal = 15m }, printerName: "");

        Assert.True(await tickets.PrintSaleTicketAsync(request));
        // After printing, the request names the printer used, the first one from IMPRESORAS.
        Assert.Equal("Tickets", request.NombreImpresora);
        // Exactly one ticket file was written to that printer's folder.
        Assert.Single(Directory.GetFiles(Path.Combine(_carpeta, "impresiones", "Tickets")));
    }
}
