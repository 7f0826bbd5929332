/*
 * Runs RENMETIA work through the services MauiProgram registers. It covers pricing in two
 * currencies with Excel and PDF export, label printing to a folder-backed printer, and product
 * saving and Excel import. All tests share one app and one data folder, and the app is built
 * lazily on first use after the environment variables are set. The collection turns off parallel
 * runs so the tests never start it at the same time. Because the database is shared, each test
 * uses its own category names and product codes.
 */
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using RENMETIA.Desktop.Models.Printing;
using RENMETIA.Desktop.Services.Export;
using RENMETIA.Desktop.Services.Printing;
using RENMETIA.Logic.DTOs;
using RENMETIA.Logic.Entities.Catalogo;
using RENMETIA.Logic.Entities.Configuracion;
using RENMETIA.Logic.Services.Catalogo;
using RENMETIA.Logic.Services.Precios;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Moneda.Shared.Services;
using ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

namespace ZenvaRa.Tests.Renmetia;

[CollectionDefinition(nameof(RenmetiaInicioTests), DisableParallelization = true)]
public class RenmetiaInicioColeccion;

/// <summary>Los trabajos de RENMETIA con los servicios tal como MauiProgram los registra, sobre una carpeta de datos vacia.</summary>
[Collection(nameof(RenmetiaInicioTests))]
public class RenmetiaInicioTests
{
    /// <summary>
    /// Static, so every test of the class writes to the same folder, which starts empty.
    /// </summary>
    private static readonly string Carpeta = Directory.CreateTempSubdirectory("renmetia-").FullName;
    private static readonly Lazy<MauiApp> App = new(() =>
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Carpeta);
        Environment.SetEnvironmentVariable("IMPRESORAS", "Etiquetas");
        Environment.SetEnvironmentVariable("IMPRESORAS_CARPETA", Path.Combine(Carpeta, "impresiones"));
        var app = RENMETIA.Desktop.MauiProgram.CreateMauiApp();
        // MauiProgram fija es-VE para todo el proceso; las demas pruebas no la esperan.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = null;
        return app;
    });

    [Fact]
    public async Task Inicio_deja_moneda_base_y_los_precios_se_proyectan_en_dos_monedas_y_se_exportan()
    {
        using var scope = App.Value.Services.CreateScope();
        var sp = scope.ServiceProvider;
        // Startup alone leaves USD as the base currency.
        Assert.Equal("USD", (await sp.GetRequiredService<IConversorMoneda>().ObtenerMonedaBaseAsync()).Codigo);

        await sp.GetRequiredService<IMonedaCrudService>().CrearAsync(new CrearMonedaDto { Codigo = "VES", Nombre = "Bolivar", Simbolo = "Bs", TasaCambio = 36.5m });
        var catalogo = sp.GetRequiredService<ICatalogoCrudService>();
        var categoria = await catalogo.GuardarCategoriaAsync(new Categoria { Nombre = "Ferreteria" });
        // A cost of 10 with a margin of 0.3 gives a USD price of 10 × 1.3 = 13.
        await catalogo.GuardarProductoAsync(new Producto { Codigo = "F-1", Nombre = "Martillo", IdCategoria = categoria!.IdCategoria, PrecioCompra = 10m, Margen = 0.3m });

        var lista = await sp.GetRequiredService<ICalculadoraPreciosService>()
            .ProyectarListaPreciosMultimonedaAsync(await catalogo.ObtenerProductosAsync());
        var precios = lista.Single(p => p.Codigo == "F-1").Monedas.ToDictionary(m => m.CodigoMoneda, m => m.PrecioVenta);
        Assert.Equal(13m, precios["USD"]);
        // The VES price is 13 × 36.5 = 474.5.
        Assert.Equal(474.5m, precios["VES"]);

        var exportar = sp.GetRequiredService<IRenmetiaExportService>();
        var xlsx = await exportar.ExportarExcelAsync(lista, new ConfiguracionRenmetia(), detallado: false, Path.Combine(Carpeta, "lista.xlsx"));
        using (var libro = new XLWorkbook(xlsx))
            Assert.Contains(libro.Worksheet(1).CellsUsed(), c => c.GetString().Contains("474"));

        var cotizacion = new CotizacionTemporal
        {
            ItemsSeleccionados = { new LineaCotizacion { Item = new ItemCotizable { Id = "1", Codigo = "F-1", Descripcion = "Martillo", PrecioUnitario = 13m }, Cantidad = 2 } }
        };
        var pdf = await exportar.ExportarCotizacionPdfAsync(cotizacion, new ConfiguracionRenmetia(), "$", "USD", Path.Combine(Carpeta, "cotizacion.pdf"));
        // A PDF file begins with the %PDF header.
        Assert.StartsWith("%PDF", File.ReadAllText(pdf));
    }

    [Fact]
    public async Task Etiqueta_llega_a_la_impresora_como_trabajo_ESC_POS_con_el_codigo()
    {
        var impresion = App.Value.Services.GetRequiredService<IBarcodePrintingService>();
        // Only the printer named in IMPRESORAS is listed.
        Assert.Equal(new[] { "Etiquetas" }, impresion.GetInstalledPrinters());

        Assert.True(await impresion.PrintLabelAsync(new BarcodePrintTicketRequest
        {
            NombreImpresora = "Etiquetas", Titulo = "Martillo", Codigo = "F-1", Precio = 13m, CantidadCopias = 2
        }));
        // A printer that is not in the list gets false.
        Assert.False(await impresion.PrintLabelAsync(new BarcodePrintTicketRequest { NombreImpresora = "Otra", Codigo = "F-1" }));

        // Single requires exactly one job file in the Etiquetas folder, so the rejected request
        // must not have written one there.
        var trabajo = File.ReadAllBytes(Directory.GetFiles(Path.Combine(Carpeta, "impresiones", "Etiquetas")).Single());
        // Latin-1 maps each byte to one char, so the raw command bytes can be searched as text.
        var texto = System.Text.Encoding.Latin1.GetString(trabajo);
        // Two copies: splitting on the code sequence gives three pieces, so 3 − 1 = 2 occurrences.
        Assert.Equal(2, texto.Split("{BF-1").Length - 1);
        // The job opens with ESC @, the ESC/POS initialize command.
        Assert.StartsWith("\u001b@", texto);
        Assert.StartsWith("data:image/svg+xml;base64,", impresion.GenerateCodePreviewDataUri("F-1", isQrCode: true));
    }

    [Fact]
    public async Task Productos_sin_codigo_se_guardan_y_un_codigo_repetido_se_rechaza_sin_trabar_los_guardados_siguientes()
    {
        using var scope = App.Value.Services.CreateScope();
        var catalogo = scope.ServiceProvider.GetRequiredService<ICatalogoCrudService>();
        var categoria = await catalogo.GuardarCategoriaAsync(new Categoria { Nombre = "Libreria" });
        // Both a missing code and a whitespace code are accepted, so blank codes do not collide
        // with one another.
        await catalogo.GuardarProductoAsync(new Producto { Nombre = "Lapiz", IdCategoria = categoria!.IdCategoria });
        await catalogo.GuardarProductoAsync(new Producto { Codigo = " ", Nombre = "Borrador", IdCategoria = categoria.IdCategoria });
        await catalogo.GuardarProductoAsync(new Producto { Codigo = "L-1", Nombre = "Cuaderno", IdCategoria = categoria.IdCategoria });
        // A second product with code L-1 is rejected by the database.
        await Assert.ThrowsAsync<DbUpdateException>(() => catalogo.GuardarProductoAsync(new Producto { Codigo = "L-1", Nombre = "Regla", IdCategoria = categoria.IdCategoria }));
        // Saving an unrelated category right after the failure shows the failed insert leaves
        // nothing behind to break the next save.
        await catalogo.GuardarCategoriaAsync(new Categoria { Nombre = "Papeleria" });
        var lapiz = (await catalogo.ObtenerProductosAsync()).Single(p => p.Nombre == "Lapiz");
        // Changing Lapiz's code to one already taken also fails, and the product read earlier
        // keeps its empty code.
        await Assert.ThrowsAsync<DbUpdateException>(() => catalogo.GuardarProductoAsync(new Producto { IdProducto = lapiz.IdProducto, Codigo = "L-1", Nombre = "Lapiz", IdCategoria = categoria.IdCategoria }));
        Assert.Equal("", lapiz.Codigo);
        // Saving Lapiz with its empty code and a price still succeeds.
        await catalogo.GuardarProductoAsync(new Producto { IdProducto = lapiz.IdProducto, Codigo = lapiz.Codigo, Nombre = "Lapiz", IdCategoria = categoria.IdCategoria, PrecioCompra = 2m });

        var ruta = Path.Combine(Carpeta, "productos.xlsx");
        // Row 1 is the header. Tijera has no code, Goma repeats L-1 and Compas brings the new code
        // L-2.
        using (var libro = new XLWorkbook())
        {
            var hoja = libro.AddWorksheet("Productos");
            hoja.Cell(1, 1).Value = "Nombre"; hoja.Cell(1, 2).Value = "Categoría"; hoja.Cell(1, 3).Value = "Código";
            hoja.Cell(2, 1).Value = "Tijera"; hoja.Cell(2, 2).Value = "Libreria";
            hoja.Cell(3, 1).Value = "Goma"; hoja.Cell(3, 2).Value = "Libreria"; hoja.Cell(3, 3).Value = "L-1";
            hoja.Cell(4, 1).Value = "Compas"; hoja.Cell(4, 2).Value = "Libreria"; hoja.Cell(4, 3).Value = "L-2";
            libro.SaveAs(ruta);
        }
        var resultado = await catalogo.ImportarDesdeExcelAsync(new ProductoImportRequest { FilePath = ruta, BatchSize = 250 });

        // 3 rows are read and 2 inserted, and the only error is on sheet row 3, Goma's duplicate
        // code.
        Assert.Equal((3, 2, 3), (resultado.TotalRowsRead, resultado.ProductosInsertados, Assert.Single(resultado.Errores).RowNumber));
        using var otra = App.Value.Services.CreateScope();
        var nuevo = otra.ServiceProvider.GetRequiredService<ICatalogoCrudService>();
        // Regla and Goma are absent, and the remaining products come back in name order.
        Assert.Equal(new[] { "Borrador", "Compas", "Cuaderno", "Lapiz", "Tijera" },
            (await nuevo.ObtenerProductosAsync()).Where(p => p.IdCategoria == categoria.IdCategoria).Select(p => p.Nombre));
        Assert.Contains(await nuevo.ObtenerCategoriasAsync(), c => c.Nombre == "Papeleria");
    }
}
