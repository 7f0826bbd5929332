/*
 * Reads and writes categories and products through one shared RenmetiaDbContext, adds a
 * cost-history row whenever a product's purchase price or margin changes, and bulk-imports
 * products from an Excel workbook. Every write passes through GuardarCambiosAsync, which on a
 * rejected save reverts modified entities and empties the change tracker before rethrowing.
 * Categories are only deactivated, and only when they have no products; products can be
 * deactivated or deleted, with their history following by cascade. Entities returned by the
 * queries stay tracked by the shared context, so later saves also store edits made to them.
 */
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using RENMETIA.Logic.Data;
using RENMETIA.Logic.DTOs;
using RENMETIA.Logic.Entities.Catalogo;

namespace RENMETIA.Logic.Services.Catalogo;

public class CatalogoCrudService : ICatalogoCrudService
{
    /// <summary>
    /// Every query and save in the class uses this one context, so tracked entities carry over from
    /// one call to the next.
    /// </summary>
    private readonly RenmetiaDbContext _context;

    public CatalogoCrudService(RenmetiaDbContext context)
    {
        _context = context;
    }

    // ─────────────────────────────────────────────────────────────
    // CATEGORÍAS
    // ─────────────────────────────────────────────────────────────

    public async Task<List<Categoria>> ObtenerCategoriasAsync(bool soloActivas = true, CancellationToken ct = default)
    {
        // With soloActivas false, inactive categories come back too; Productos is loaded so
        // callers can count a category's products, inactive ones included.
        return await _context.Categorias
            .Include(c => c.Productos)
            .Where(c => !soloActivas || c.Estado)
            .OrderBy(c => c.Nombre)
            .ToListAsync(ct);
    }

    public async Task<Categoria?> ObtenerCategoriaPorIdAsync(int idCategoria, CancellationToken ct = default)
    {
        // Loads the products as well, so callers can see whether the category is still in use.
        return await _context.Categorias
            .Include(c => c.Productos)
            .FirstOrDefaultAsync(c => c.IdCategoria == idCategoria, ct);
    }

    public async Task<Categoria?> GuardarCategoriaAsync(Categoria categoria, CancellationToken ct = default)
    {
        // Validation runs before any tracking; a null Nombre also throws because
        // IsNullOrWhiteSpace treats null as blank.
        if (string.IsNullOrWhiteSpace(categoria.Nombre))
            throw new ArgumentException("El nombre de la categoría es obligatorio.");

        // Id 0 means a new category. A fresh entity is built rather than adding the argument, so
        // the caller's object is never attached and FechaRegistro is set to now.
        if (categoria.IdCategoria == 0)
        {
            var nueva = new Categoria
            {
                Nombre = categoria.Nombre.Trim(),
                Descripcion = categoria.Descripcion,
                MargenSugerido = categoria.MargenSugerido,
                Estado = categoria.Estado,
                FechaRegistro = DateTime.Now
            };
            _context.Categorias.Add(nueva);
            await GuardarCambiosAsync(ct);
            return nueva;
        }

        // FindAsync returns the already tracked instance when there is one, without a query; an
        // unknown id gives null rather than an exception.
        var existente = await _context.Categorias.FindAsync(new object[] { categoria.IdCategoria }, ct);
        if (existente == null) return null;

        existente.Nombre = categoria.Nombre.Trim();
        existente.Descripcion = categoria.Descripcion;
        existente.MargenSugerido = categoria.MargenSugerido;
        existente.Estado = categoria.Estado;
        await GuardarCambiosAsync(ct);
        return existente;
    }

    public async Task<bool> EliminarCategoriaAsync(int idCategoria, CancellationToken ct = default)
    {
        var categoria = await _context.Categorias
            .Include(c => c.Productos)
            .FirstOrDefaultAsync(c => c.IdCategoria == idCategoria, ct);
        // Returns false for an unknown id and for a category with any product, active or not;
        // otherwise it only clears Estado, so the row stays and the Restrict rule is never
        // reached.
        if (categoria == null || categoria.Productos.Count > 0) return false;

        categoria.Estado = false;
        await GuardarCambiosAsync(ct);
        return true;
    }

    // ─────────────────────────────────────────────────────────────
    // PRODUCTOS
    // ─────────────────────────────────────────────────────────────

    public async Task<List<Producto>> ObtenerProductosAsync(bool soloActivos = true, CancellationToken ct = default)
    {
        // With soloActivos true only active products are returned, sorted by name, each with its
        // category loaded.
        return await _context.Productos
            .Include(p => p.Categoria)
            .Where(p => !soloActivos || p.Estado)
            .OrderBy(p => p.Nombre)
            .ToListAsync(ct);
    }

    public async Task<Producto?> ObtenerProductoPorIdAsync(int idProducto, CancellationToken ct = default)
    {
        // Loads the category and the full cost history; here the history has no ordering, while
        // ObtenerHistorialCostosAsync returns it newest first.
        return await _context.Productos
            .Include(p => p.Categoria)
            .Include(p => p.HistoricoCostos)
            .FirstOrDefaultAsync(p => p.IdProducto == idProducto, ct);
    }

    public async Task<Producto?> BuscarPorCodigoAsync(string codigo, CancellationToken ct = default)
    {
        // A blank or null code returns null without querying, so an empty code never matches the
        // products stored with an empty Codigo.
        if (string.IsNullOrWhiteSpace(codigo)) return null;
        var buscado = codigo.Trim();
        // Exact match on the trimmed code; because non-empty codes are unique, at most one row can
        // match.
        return await _context.Productos
            .Include(p => p.Categoria)
            .FirstOrDefaultAsync(p => p.Codigo == buscado, ct);
    }

    public async Task<List<Producto>> BuscarPorTerminoAsync(string termino, CancellationToken ct = default)
    {
        // A blank term returns every active product, the same list as ObtenerProductosAsync(true).
        if (string.IsNullOrWhiteSpace(termino)) return await ObtenerProductosAsync(true, ct);
        // Lowercasing both sides makes the match ignore case: "ABC" becomes "abc" and matches a
        // name "Cable abc-1". Only active products are searched, over code, name and a non-null
        // description.
        var t = termino.Trim().ToLower();
        return await _context.Productos
            .Include(p => p.Categoria)
            .Where(p => p.Estado && (p.Codigo.ToLower().Contains(t)
                                     || p.Nombre.ToLower().Contains(t)
                                     || (p.Descripcion != null && p.Descripcion.ToLower().Contains(t))))
            .OrderBy(p => p.Nombre)
            .ToListAsync(ct);
    }

    public async Task<Producto?> GuardarProductoAsync(Producto producto, string usuario = "Sistema", CancellationToken ct = default)
    {
        // Both checks throw before anything is tracked, so bad input leaves nothing pending;
        // IdCategoria only has to be positive, and whether it exists is left to the database.
        if (string.IsNullOrWhiteSpace(producto.Nombre))
            throw new ArgumentException("El nombre del producto es obligatorio.");
        if (producto.IdCategoria <= 0)
            throw new ArgumentException("Debe seleccionar una categoría.");

        // A new product is copied into a fresh entity; a null Codigo becomes the empty string,
        // which the filtered unique index allows to repeat.
        if (producto.IdProducto == 0)
        {
            var nuevo = new Producto
            {
                Codigo = producto.Codigo?.Trim() ?? string.Empty,
                Nombre = producto.Nombre.Trim(),
                Descripcion = producto.Descripcion,
                IdCategoria = producto.IdCategoria,
                PrecioCompra = producto.PrecioCompra,
                Margen = producto.Margen,
                Estado = producto.Estado,
                FechaRegistro = DateTime.Now
            };
            _context.Productos.Add(nuevo);
            await GuardarCambiosAsync(ct);
            return nuevo;
        }

        // An unknown id returns null before any history or field change is made.
        var existente = await _context.Productos.FindAsync(new object[] { producto.IdProducto }, ct);
        if (existente == null) return null;

        // Los valores guardados se leen de la base: el producto editado puede ser la misma instancia rastreada.
        var guardado = await _context.Productos.AsNoTracking()
            .Where(p => p.IdProducto == producto.IdProducto)
            .Select(p => new { p.PrecioCompra, p.Margen })
            .FirstAsync(ct);
        // History is written only when price or margin differs from the stored row. Stored 10.00
        // and 0.30 with incoming 12.00 and 0.30 adds one row, 10.00 to 12.00 with margin 0.30 on
        // both sides; edits to the name, code or state alone add none.
        if (guardado.PrecioCompra != producto.PrecioCompra || guardado.Margen != producto.Margen)
        {
            // The history row joins the same SaveChanges as the product update, so both are stored
            // together or neither is.
            _context.HistoricoCostos.Add(new HistoricoCostoProducto
            {
                IdProducto = existente.IdProducto,
                FechaCambio = DateTime.Now,
                PrecioCompraAnterior = guardado.PrecioCompra,
                PrecioCompraNuevo = producto.PrecioCompra,
                MargenAnterior = guardado.Margen,
                MargenNuevo = producto.Margen,
                Usuario = usuario
            });
        }

        // Every editable field, Estado included, is overwritten from the argument, so the caller
        // must pass the whole product; FechaRegistro keeps its stored value.
        existente.Codigo = producto.Codigo?.Trim() ?? string.Empty;
        existente.Nombre = producto.Nombre.Trim();
        existente.Descripcion = producto.Descripcion;
        existente.IdCategoria = producto.IdCategoria;
        existente.PrecioCompra = producto.PrecioCompra;
        existente.Margen = producto.Margen;
        existente.Estado = producto.Estado;
        await GuardarCambiosAsync(ct);
        return existente;
    }

    public async Task<bool> CambiarEstadoProductoAsync(int idProducto, bool activo, CancellationToken ct = default)
    {
        // Only Estado changes; an unknown id returns false.
        var producto = await _context.Productos.FindAsync(new object[] { idProducto }, ct);
        if (producto == null) return false;
        producto.Estado = activo;
        await GuardarCambiosAsync(ct);
        return true;
    }

    public async Task<bool> EliminarProductoAsync(int idProducto, CancellationToken ct = default)
    {
        var producto = await _context.Productos.FindAsync(new object[] { idProducto }, ct);
        if (producto == null) return false;
        // Physical delete; the product's cost history is removed with it by the cascade rule.
        _context.Productos.Remove(producto);
        await GuardarCambiosAsync(ct);
        return true;
    }

    // ─────────────────────────────────────────────────────────────
    // HISTORIAL DE COSTOS
    // ─────────────────────────────────────────────────────────────

    public async Task<List<HistoricoCostoProducto>> ObtenerHistorialCostosAsync(int idProducto, CancellationToken ct = default)
    {
        // Newest change first; an unknown product id gives an empty list.
        return await _context.HistoricoCostos
            .Where(h => h.IdProducto == idProducto)
            .OrderByDescending(h => h.FechaCambio)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Lee la primera hoja: la fila 1 trae los encabezados (Nombre, Categoría, Código, Descripción,
    /// PrecioCompra, Margen en %). Crea las categorías que falten y guarda por lotes.
    /// </summary>
    public async Task<ProductoImportResult> ImportarDesdeExcelAsync(ProductoImportRequest request, CancellationToken ct = default)
    {
        var resultado = new ProductoImportResult();
        // The workbook is opened from the request's file path and disposed when the method ends;
        // only the first worksheet is read.
        using var libro = new XLWorkbook(request.FilePath);
        var hoja = libro.Worksheets.First();
        // Header text is normalized, so "Precio Compra" and "PrecioCompra" both map to
        // "preciocompra" and "Categoría" to "categoria"; two headers that normalize to the same
        // key make ToDictionary throw.
        var encabezados = hoja.Row(1).CellsUsed()
            .ToDictionary(c => Normalizar(c.GetString()), c => c.Address.ColumnNumber);

        // A missing header maps to column 0, which stands for "absent" because worksheet columns
        // start at 1.
        int Columna(string nombre) => encabezados.TryGetValue(nombre, out var n) ? n : 0;
        int colNombre = Columna("nombre"), colCategoria = Columna("categoria"), colCodigo = Columna("codigo"),
            colDescripcion = Columna("descripcion"), colPrecio = Columna("preciocompra"), colMargen = Columna("margen");
        // Without both a name and a category column no data row is read, and one error on row 1 is
        // returned.
        if (colNombre == 0 || colCategoria == 0)
        {
            resultado.Errores.Add(new ProductoImportError { RowNumber = 1, Message = "Faltan las columnas Nombre y Categoría." });
            return resultado;
        }

        // All categories, active or not, and all existing codes are loaded once; the code set
        // grows as rows are accepted, so a code repeated within the sheet is rejected on its
        // second occurrence.
        var categorias = await _context.Categorias.ToListAsync(ct);
        var codigos = (await _context.Productos.Select(p => p.Codigo).ToListAsync(ct)).ToHashSet();
        int pendientes = 0;
        // RowsUsed skips rows with no content, so TotalRowsRead counts only non-blank rows below
        // the header.
        foreach (var fila in hoja.RowsUsed().Where(f => f.RowNumber() > 1))
        {
            resultado.TotalRowsRead++;
            // Trimmed text of a cell, or empty when the column is absent.
            string Texto(int col) => col == 0 ? string.Empty : fila.Cell(col).GetString().Trim();

            var nombre = Texto(colNombre);
            var nombreCategoria = Texto(colCategoria);
            if (string.IsNullOrWhiteSpace(nombre) || string.IsNullOrWhiteSpace(nombreCategoria))
            {
                resultado.Errores.Add(new ProductoImportError { RowNumber = fila.RowNumber(), Message = "Nombre y Categoría son obligatorios." });
                continue;
            }

            decimal precio = 0m, margen = 0m;
            // An empty price or margin cell keeps 0, and a cell that is not a number rejects the
            // row; "abc" under PrecioCompra adds an error for that row and the next rows still
            // import.
            if ((colPrecio != 0 && !fila.Cell(colPrecio).IsEmpty() && !fila.Cell(colPrecio).TryGetValue(out precio))
                || (colMargen != 0 && !fila.Cell(colMargen).IsEmpty() && !fila.Cell(colMargen).TryGetValue(out margen)))
            {
                resultado.Errores.Add(new ProductoImportError { RowNumber = fila.RowNumber(), Message = "PrecioCompra o Margen no es un número." });
                continue;
            }

            var codigo = Texto(colCodigo);
            // HashSet.Add returns false for a code already in the database or earlier in the
            // sheet, and adding it here reserves the code; empty codes skip the check, as the
            // index lets them repeat.
            if (codigo.Length > 0 && !codigos.Add(codigo))
            {
                resultado.Errores.Add(new ProductoImportError { RowNumber = fila.RowNumber(), Message = $"El código {codigo} ya existe." });
                continue;
            }

            // The category match ignores case, so "bebidas" reuses "Bebidas"; an unknown name
            // creates one category, and later rows reuse it because it is also added to the local
            // list.
            var categoria = categorias.FirstOrDefault(c => string.Equals(c.Nombre, nombreCategoria, StringComparison.OrdinalIgnoreCase));
            if (categoria == null)
            {
                categoria = new Categoria { Nombre = nombreCategoria, Estado = true, FechaRegistro = DateTime.Now };
                _context.Categorias.Add(categoria);
                categorias.Add(categoria);
                resultado.CategoriasCreadas++;
            }

            // The product is linked through the Categoria navigation, not the id, so a category
            // created in this run gets its key when saved. Margen is divided by 100: a sheet value
            // of 30 is stored as 0.30.
            _context.Productos.Add(new Producto
            {
                Codigo = codigo,
                Nombre = nombre,
                Descripcion = colDescripcion == 0 ? null : Texto(colDescripcion),
                Categoria = categoria,
                PrecioCompra = precio,
                Margen = margen / 100m,
                Estado = true,
                FechaRegistro = DateTime.Now
            });
            resultado.ProductosInsertados++;

            // Saves after every BatchSize products, with 0 or less treated as 1; with BatchSize
            // 100 and 250 rows, saves follow rows 100 and 200 and the final save stores the last
            // 50.
            if (++pendientes >= Math.Max(1, request.BatchSize))
            {
                await GuardarCambiosAsync(ct);
                pendientes = 0;
            }
        }

        // Stores any remaining batch; if a save throws, earlier batches stay stored and resultado
        // is not returned.
        await GuardarCambiosAsync(ct);
        return resultado;
    }

    // Un guardado rechazado no deja sus cambios pendientes en el contexto, que es el mismo para toda la ventana,
    // y devuelve a los objetos que la ventana muestra los valores guardados.
    private async Task GuardarCambiosAsync(CancellationToken ct)
    {
        try
        {
            await _context.SaveChangesAsync(ct);
        }
        catch (DbUpdateException)
        {
            // Only Modified entries are reverted; Added ones, such as a new product, are not and
            // are simply detached by Clear.
            foreach (var entrada in _context.ChangeTracker.Entries().Where(e => e.State == EntityState.Modified))
                entrada.CurrentValues.SetValues(entrada.OriginalValues);
            // Afterwards nothing is tracked, so the next FindAsync queries again, and objects a
            // caller still holds are no longer tracked. Only DbUpdateException is handled this
            // way; a cancellation or other error leaves the pending changes in the context.
            _context.ChangeTracker.Clear();
            throw;
        }
    }

    /// <summary>
    /// Trims, lowercases with invariant rules, strips the accents of á, é, í, ó and ú, and removes
    /// spaces; " Precio Compra " becomes "preciocompra", while ü or ñ stay as they are.
    /// </summary>
    private static string Normalizar(string texto) =>
        texto.Trim().ToLowerInvariant()
            .Replace("á", "a").Replace("é", "e").Replace("í", "i").Replace("ó", "o").Replace("ú", "u")
            .Replace(" ", "");
}
