/*
 * Tests the catalog and pricing services against an in-memory SQLite database that each test
 * instance creates and disposes. It covers saving products with cost history and validation, the
 * rule on deleting categories, Excel import with per-row errors, the two price formulas, and the
 * categories page listing inactive entries.
 */
using ClosedXML.Excel;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RENMETIA.Logic.Data;
using RENMETIA.Logic.DTOs;
using RENMETIA.Logic.Entities.Catalogo;
using RENMETIA.Logic.Enums;
using RENMETIA.Logic.Services.Catalogo;
using RENMETIA.Logic.Services.Precios;
using ZenvaRa.Tests.Caja;

namespace ZenvaRa.Tests.Renmetia;

public class CatalogoRenmetiaTests : IDisposable
{
    /// <summary>
    /// The in-memory database exists only while this connection is open, so it is opened in the
    /// constructor and disposed last.
    /// </summary>
    private readonly SqliteConnection _conexion = new("Data Source=:memory:");
    private readonly RenmetiaDbContext _db;

    public CatalogoRenmetiaTests()
    {
        _conexion.Open();
        _db = new RenmetiaDbContext(new DbContextOptionsBuilder<RenmetiaDbContext>().UseSqlite(_conexion).Options);
        // Builds the schema directly from the model, without migrations.
        _db.Database.EnsureCreated();
    }

    public void Dispose()
    {
        // The context is disposed before the connection it uses.
        _db.Dispose();
        _conexion.Dispose();
    }

    [Fact]
    public async Task Guardar_producto_registra_historial_cuando_cambia_el_costo_y_la_categoria_con_productos_no_se_elimina()
    {
        var servicio = new CatalogoCrudService(_db);
        var categoria = await servicio.GuardarCategoriaAsync(new Categoria { Nombre = "Ferreteria" });
        var producto = await servicio.GuardarProductoAsync(new Producto
        {
            Codigo = "F-1", Nombre = "Martillo", IdCategoria = categoria!.IdCategoria, PrecioCompra = 10m, Margen = 0.3m
        });

        // Changing the purchase cost from 10 to 12 and saving with a user name is what writes the
        // history entry.
        producto!.PrecioCompra = 12m;
        await servicio.GuardarProductoAsync(producto, "ana");

        var historial = await servicio.ObtenerHistorialCostosAsync(producto.IdProducto);
        var cambio = Assert.Single(historial);
        Assert.Equal((10m, 12m, "ana"), (cambio.PrecioCompraAnterior, cambio.PrecioCompraNuevo, cambio.Usuario));
        // The category still holds the product, so deletion returns false.
        Assert.False(await servicio.EliminarCategoriaAsync(categoria.IdCategoria));
        // The lookup trims the code, so " F-1 " finds F-1.
        Assert.Equal("F-1", (await servicio.BuscarPorCodigoAsync(" F-1 "))!.Codigo);
        // A blank name is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => servicio.GuardarProductoAsync(new Producto { Nombre = " ", IdCategoria = categoria.IdCategoria }));
    }

    [Fact]
    public async Task Importar_desde_excel_crea_categorias_y_reporta_filas_invalidas()
    {
        var ruta = Path.Combine(Path.GetTempPath(), $"renmetia_{Guid.NewGuid():N}.xlsx");
        using (var libro = new XLWorkbook())
        {
            var hoja = libro.AddWorksheet("Productos");
            // Row 1 holds the headers; rows 2 to 4 are data.
            hoja.Cell(1, 1).Value = "Nombre"; hoja.Cell(1, 2).Value = "Categoría"; hoja.Cell(1, 3).Value = "Código";
            hoja.Cell(1, 4).Value = "PrecioCompra"; hoja.Cell(1, 5).Value = "Margen";
            hoja.Cell(2, 1).Value = "Tornillo"; hoja.Cell(2, 2).Value = "Ferreteria"; hoja.Cell(2, 3).Value = "T-1";
            hoja.Cell(2, 4).Value = 2.5; hoja.Cell(2, 5).Value = 40;
            // Row 3 has an empty name and row 4 has a non-numeric price, so both are expected
            // among the errors.
            hoja.Cell(3, 1).Value = ""; hoja.Cell(3, 2).Value = "Ferreteria"; hoja.Cell(3, 3).Value = "T-2";
            hoja.Cell(4, 1).Value = "Clavo"; hoja.Cell(4, 2).Value = "ferreteria"; hoja.Cell(4, 4).Value = "caro";
            libro.SaveAs(ruta);
        }

        try
        {
            var resultado = await new CatalogoCrudService(_db).ImportarDesdeExcelAsync(new ProductoImportRequest { FilePath = ruta, BatchSize = 1 });

            // Three data rows are read, only the first is inserted, and one category is created
            // for it.
            Assert.Equal((3, 1, 1), (resultado.TotalRowsRead, resultado.ProductosInsertados, resultado.CategoriasCreadas));
            Assert.Equal(new[] { 3, 4 }, resultado.Errores.Select(e => e.RowNumber));
            var tornillo = await _db.Productos.SingleAsync();
            // The sheet's margin of 40 is stored as 0.4.
            Assert.Equal((2.5m, 0.4m), (tornillo.PrecioCompra, tornillo.Margen));
        }
        finally
        {
            // The temporary workbook is deleted whether or not the assertions pass.
            File.Delete(ruta);
        }
    }

    [Fact]
    public void Formulas_de_precio_markup_y_contable()
    {
        var calculadora = new CalculadoraPreciosService(_db, new ZenvaRa.Moneda.Shared.Services.ConversorMoneda(null!));

        // Normal adds the margin on cost: 80 × 1.20 = 96.
        Assert.Equal(96m, calculadora.CalcularPrecioVenta(80m, 0.20m, FormulaPrecioEnum.Normal));
        // Contabilidad divides by one minus the margin: 80 / 0.80 = 100, and 10 / 0.70 gives
        // 14.2857 to four decimals.
        Assert.Equal(100m, calculadora.CalcularPrecioVenta(80m, 0.20m, FormulaPrecioEnum.Contabilidad));
        Assert.Equal(14.2857m, calculadora.CalcularPrecioVenta(10m, 0.30m, FormulaPrecioEnum.Contabilidad));
        // A margin of 1 would mean dividing by zero, so it throws.
        Assert.Throws<ArgumentException>(() => calculadora.CalcularPrecioVenta(80m, 1m, FormulaPrecioEnum.Contabilidad));
        Assert.Equal(0m, calculadora.CalcularPrecioVenta(0m, 0.5m, FormulaPrecioEnum.Normal));
        // The profit is price minus cost: 100 − 80 = 20.
        Assert.Equal(20m, calculadora.SimularCalculo(80m, 0.20m, FormulaPrecioEnum.Contabilidad).Beneficio);
    }

    [Fact]
    public async Task Pagina_de_categorias_lista_tambien_las_inactivas()
    {
        var servicio = new CatalogoCrudService(_db);
        await servicio.GuardarCategoriaAsync(new Categoria { Nombre = "Ferreteria" });
        await servicio.GuardarCategoriaAsync(new Categoria { Nombre = "Descontinuada", Estado = false });
        var services = new ServiceCollection();
        // The page gets the same service instance, so it sees the categories saved above.
        services.AddSingleton<ICatalogoCrudService>(servicio);

        var html = await RenderPagina.RenderAsync<RENMETIA.Desktop.Components.Pages.CategoriasPage>(services);

        Assert.Contains("Ferreteria", html);
        // The inactive category is listed as well.
        Assert.Contains("Descontinuada", html);
    }
}
