/*
 * Manages the inventory data of a store database: categories, products, product presentations,
 * product images and loss records, plus a bulk product import from an Excel workbook. Every write
 * goes through one private save helper that first calls the licence state's EnsureWritable, so any
 * change can be stopped there before it reaches the database. Reads use no-tracking queries, apart
 * from GetPerdidaByIdAsync, which returns tracked entities. The Excel import loads existing
 * categories, per-category product counts and used codes into memory first. It then reads rows,
 * creates missing categories as they appear, buffers products and saves them in batches, each
 * batch followed by a base presentation per product. Loss records change StockActual inside a
 * database transaction; voiding a loss puts the quantities back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Threading.Tasks;
using ClosedXML.Excel;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Abastecimiento;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.Desktop.Models.Inventario;
using Microsoft.EntityFrameworkCore;

namespace OBBETIX.Desktop.Services.Inventario
{
    /// <summary>
    /// Servicio de CRUD para el módulo de Inventario de OBBETIX.
    /// Expone operaciones para Categorías, Productos, Presentaciones, Imágenes y Pérdidas.
    /// </summary>
    public class InventarioCrudService : IInventarioCrudService
    {
        /// <summary>
        /// One context instance serves every method, so entities tracked by one call (for example
        /// the categories tracked during an import) stay in its change tracker for later calls on
        /// this service.
        /// </summary>
        private readonly StoreDbContext _dbContext;
        /// <summary>
        /// Consulted before every save; its EnsureWritable call is the only gate between the CRUD
        /// methods and the database write.
        /// </summary>
        private readonly ZenvaRa.Licensing.Servicios.ILicenciaStateService _licenciaState;

        public InventarioCrudService(
            StoreDbContext dbContext,
            ZenvaRa.Licensing.Servicios.ILicenciaStateService licenciaState)
        {
            _dbContext = dbContext;
            _licenciaState = licenciaState;
        }

        /// <summary>
        /// Guarda los cambios del contexto verificando antes el estado de la licencia.
        /// </summary>
        private async Task SaveChangesAsync()
        {
            // Runs before the context saves, so if the licence check throws, nothing is written
            // and the caller's pending changes stay in the tracker.
            _licenciaState.EnsureWritable();
            await _dbContext.SaveChangesAsync();
        }

        // ====================================================
        // CATEGORÍAS
        // ====================================================
        public async Task<List<Categoria>> GetCategoriasAsync()
        {
            // Sorted by Descripcion for display; AsNoTracking means editing the returned objects
            // has no effect unless they are passed back to UpsertCategoriaAsync.
            return await _dbContext.Categorias
                .AsNoTracking()
                .OrderBy(c => c.Descripcion)
                .ToListAsync();
        }

        /// <summary>
        /// Obtiene todas las categorías junto con la cantidad de productos asociados a cada una.
        /// </summary>
        public async Task<List<CategoriaResumenDto>> GetCategoriasConResumenAsync()
        {
            // The product count is part of the projection and is computed by the database query,
            // so no Productos collection is loaded into memory.
            return await _dbContext.Categorias
                .AsNoTracking()
                .OrderBy(c => c.Descripcion)
                .Select(c => new CategoriaResumenDto
                {
                    Categoria = c,
                    CantidadProductos = c.Productos.Count
                })
                .ToListAsync();
        }

        /// <summary>
        /// An IdCategoria of 0 means insert; any other value means update of the stored row. An id
        /// that matches no row makes the method return without saving and without reporting it.
        /// </summary>
        public async Task UpsertCategoriaAsync(Categoria categoria)
        {
            if (categoria.IdCategoria == 0)
            {
                // The registration date is set only on insert; on update only Descripcion and
                // Estado are copied onto the tracked entity.
                categoria.FechaRegistro = DateTime.Now;
                _dbContext.Categorias.Add(categoria);
            }
            else
            {
                var existente = await _dbContext.Categorias
                    .FirstOrDefaultAsync(c => c.IdCategoria == categoria.IdCategoria);
                
                if (existente == null) return;

                existente.Descripcion = categoria.Descripcion;
                existente.Estado = categoria.Estado;
                // FechaRegistro no se suele actualizar si se edita una existente
            }

            await SaveChangesAsync();
        }

        /// <summary>
        /// Returns false when no category has that id, and true once the removal has been saved.
        /// </summary>
        public async Task<bool> DeleteCategoriaAsync(int idCategoria)
        {
            var entidad = await _dbContext.Categorias
                .FirstOrDefaultAsync(c => c.IdCategoria == idCategoria);
            if (entidad == null) return false;

            _dbContext.Categorias.Remove(entidad);
            await SaveChangesAsync();
            return true;
        }

        // ====================================================
        // PRODUCTOS
        // ====================================================
        public async Task<List<Producto>> GetProductosAsync()
        {
            // Each product comes with its presentations and images loaded, so callers can show
            // them without further queries.
            return await _dbContext.Productos
                .Include(p => p.Presentaciones)
                .Include(p => p.Imagenes)
                .AsNoTracking()
                .OrderBy(p => p.NombreProducto)
                .ToListAsync();
        }

        /// <summary>
        /// Rejects a code or a name already used by another product, then inserts (IdProducto 0) or
        /// updates. Both checks compare trimmed, lower-cased text, so " abc " and "ABC" collide. A
        /// product with an empty code also collides with any other product whose code is blank. The
        /// values saved are the ones passed in.
        /// </summary>
        public async Task UpsertProductoAsync(Producto producto)
        {
            var codigoTrim = (producto.Codigo ?? string.Empty).Trim();
            var nombreTrim = (producto.NombreProducto ?? string.Empty).Trim();

            // Validar duplicados (Código único)
            var codigoDuplicado = await _dbContext.Productos
                .AnyAsync(p => p.IdProducto != producto.IdProducto && 
                               p.Codigo.Trim().ToLower() == codigoTrim.ToLower());
            // The throw comes before anything is added to the context, so a rejected product
            // leaves the tracker unchanged.
            if (codigoDuplicado)
            {
                throw new InvalidOperationException($"Ya existe un producto registrado con el código '{codigoTrim}'.");
            }

            // Validar nombre duplicado
            var nombreDuplicado = await _dbContext.Productos
                .AnyAsync(p => p.IdProducto != producto.IdProducto && 
                               p.NombreProducto.Trim().ToLower() == nombreTrim.ToLower());
            if (nombreDuplicado)
            {
                throw new InvalidOperationException($"Ya existe un producto registrado con el nombre '{nombreTrim}'.");
            }

            // Same insert/update split as categories. An unknown id returns silently. On update,
            // StockActual is overwritten with the value from the caller.
            if (producto.IdProducto == 0)
            {
                producto.FechaRegistro = DateTime.Now;
                _dbContext.Productos.Add(producto);
            }
            else
            {
                var existente = await _dbContext.Productos
                    .FirstOrDefaultAsync(p => p.IdProducto == producto.IdProducto);
                
                if (existente == null) return;

                existente.Codigo = producto.Codigo;
                existente.NombreProducto = producto.NombreProducto;
                existente.Descripcion = producto.Descripcion;
                existente.IdCategoria = producto.IdCategoria;
                existente.Estado = producto.Estado;
                existente.StockActual = producto.StockActual;
            }

            await SaveChangesAsync();
        }

        /// <summary>
        /// Returns false for an unknown id. Related rows are not touched here; whatever the
        /// database does with them decides the outcome of the save.
        /// </summary>
        public async Task<bool> DeleteProductoAsync(int idProducto)
        {
            var entidad = await _dbContext.Productos
                .FirstOrDefaultAsync(p => p.IdProducto == idProducto);
            if (entidad == null) return false;

            _dbContext.Productos.Remove(entidad);
            await SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Only purchase detail rows are checked, so a product that appears only in loss records
        /// reports false.
        /// </summary>
        public async Task<bool> TieneMovimientosProductoAsync(int idProducto)
        {
            // Verifica si existe al menos un detalle de compra registrado para este producto.
            return await _dbContext.DetallesCompra
                .AnyAsync(d => d.IdProducto == idProducto);
        }

        // ====================================================
        // IMPORTACION / EXPORTACION EXCEL
        // ====================================================
        public async Task<ProductoImportResult> ImportProductosDesdeExcelAsync(ProductoImportRequest request)
        {
            // File-level problems are reported as errors with RowNumber 0 and an otherwise empty
            // result. Row-level problems carry the sheet row number and do not stop the import.
            var result = new ProductoImportResult();

            if (request == null || string.IsNullOrWhiteSpace(request.FilePath) || !File.Exists(request.FilePath))
            {
                result.Errores.Add(new ProductoImportError
                {
                    RowNumber = 0,
                    Message = "No se encontró el archivo Excel seleccionado."
                });
                return result;
            }

            // A batch size of zero or less falls back to 250 products per save.
            var batchSize = request.BatchSize <= 0 ? 250 : request.BatchSize;
            var productosBatch = new List<Producto>(batchSize);

            // Categories are loaded tracked so that ones created later during the import can be
            // put in the same dictionary and used by id without reloading.
            var categorias = await _dbContext.Categorias
                .AsTracking()
                .ToListAsync();

            // Keys are accent-free upper-case names, so "Lácteos" and "lacteos" resolve to the
            // same category. When several stored categories normalize to the same key, the first
            // one returned by the query is kept.
            var categoriasPorNombre = categorias
                .Where(c => !string.IsNullOrWhiteSpace(c.Descripcion))
                .GroupBy(c => NormalizeText(c.Descripcion))
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // Current product count per category id. It seeds the sequence used for generated
            // codes, so a category with 12 products gets "XX-00013" as its first candidate.
            var conteoProductosPorCategoria = await _dbContext.Productos
                .GroupBy(p => p.IdCategoria)
                .Select(g => new { IdCategoria = g.Key, Total = g.Count() })
                .ToDictionaryAsync(x => x.IdCategoria, x => x.Total);

            // Existing codes are trimmed and upper-cased once here. The set grows as rows are
            // accepted, which is how duplicates inside the same file are caught as well as ones
            // already in the database.
            var codigosEnUso = new HashSet<string>(
                (await _dbContext.Productos
                    .Where(p => !string.IsNullOrWhiteSpace(p.Codigo))
                    .Select(p => p.Codigo)
                    .ToListAsync())
                    .Select(c => c.Trim().ToUpperInvariant()),
                StringComparer.OrdinalIgnoreCase);

            // Only the first worksheet is read; any other sheets in the workbook are ignored.
            using var workbook = new XLWorkbook(request.FilePath);
            var sheet = workbook.Worksheets.FirstOrDefault();
            if (sheet == null)
            {
                result.Errores.Add(new ProductoImportError
                {
                    RowNumber = 0,
                    Message = "El archivo Excel no contiene hojas válidas."
                });
                return result;
            }

            // The first used row is taken as the header row, whatever row number it is. Data
            // starts on the row after it.
            var firstRow = sheet.FirstRowUsed();
            var lastRow = sheet.LastRowUsed();
            if (firstRow == null || lastRow == null)
            {
                result.Errores.Add(new ProductoImportError
                {
                    RowNumber = 0,
                    Message = "El archivo Excel está vacío."
                });
                return result;
            }

            var headerRowNumber = firstRow.RowNumber();
            var headerCells = sheet.Row(headerRowNumber).CellsUsed().ToList();
            if (headerCells.Count == 0)
            {
                result.Errores.Add(new ProductoImportError
                {
                    RowNumber = 0,
                    Message = "No se encontraron encabezados en el archivo Excel."
                });
                return result;
            }

            // Headers are normalized by removing accents, turning underscores into spaces,
            // upper-casing and then removing spaces. "Nombre Producto" and "nombre_producto"
            // therefore both become "NOMBREPRODUCTO".
            var headerMap = headerCells
                .Select(cell => new
                {
                    Index = cell.Address.ColumnNumber,
                    Header = NormalizeHeader(cell.GetString())
                })
                .ToList();

            // Resolver columnas: "Código" es OPCIONAL; si falta o viene vacío el código se genera automáticamente.
            var productoColumn   = headerMap.FirstOrDefault(c => MatchHeader(c.Header, "CODIGO", "CODIGOPRODUCTO", "SKU"))?.Index;
            // When several headers match the same aliases, the left-most column wins. A missing
            // description or code column just yields empty values for every row.
            var nombreColumn     = headerMap.FirstOrDefault(c => MatchHeader(c.Header, "NOMBRE", "NOMBREPRODUCTO", "PRODUCTO"))?.Index;
            var descripcionColumn = headerMap.FirstOrDefault(c => MatchHeader(c.Header, "DESCRIPCION", "DETALLE"))?.Index;
            var categoriaColumn  = headerMap.FirstOrDefault(c => MatchHeader(c.Header, "CATEGORIA", "RUBRO"))?.Index;

            // Name and category are required columns; the error message lists the normalized
            // headers that were found, to help fix the file.
            if (nombreColumn == null || categoriaColumn == null)
            {
                var missing = new List<string>();
                if (nombreColumn == null) missing.Add("Nombre");
                if (categoriaColumn == null) missing.Add("Categoría");
                var detected = string.Join(", ", headerMap.Select(c => c.Header));
                result.Errores.Add(new ProductoImportError
                {
                    RowNumber = 0,
                    Message = $"Faltan columnas requeridas: {string.Join(" y ", missing)}. Encabezados detectados: [{detected}]."
                });
                return result;
            }

            var firstDataRow = headerRowNumber + 1;
            var lastDataRow = lastRow.RowNumber();
            // Each row is processed in its own try block, so an exception in one row is recorded
            // against that row and the loop moves on to the next.
            for (var rowNumber = firstDataRow; rowNumber <= lastDataRow; rowNumber++)
            {
                var row = sheet.Row(rowNumber);
                try
                {
                    var nombre = row.Cell(nombreColumn.Value).GetString().Trim();
                    var categoriaRaw = row.Cell(categoriaColumn.Value).GetString().Trim();
                    var descripcionRaw = descripcionColumn.HasValue
                        ? row.Cell(descripcionColumn.Value).GetString().Trim()
                        : string.Empty;
                    var codigoRaw = productoColumn.HasValue
                        ? row.Cell(productoColumn.Value).GetString().Trim()
                        : string.Empty;

                    // Rows with all four read cells blank are skipped without being counted or
                    // reported, which allows gaps inside the data range.
                    var filaVacia = string.IsNullOrWhiteSpace(nombre) &&
                                    string.IsNullOrWhiteSpace(categoriaRaw) &&
                                    string.IsNullOrWhiteSpace(descripcionRaw) &&
                                    string.IsNullOrWhiteSpace(codigoRaw);

                    if (filaVacia)
                    {
                        continue;
                    }

                    // Counts every non-blank row, including the ones later rejected, so
                    // TotalRowsRead minus the errors with a row number is the number of rows
                    // accepted.
                    result.TotalRowsRead++;

                    if (string.IsNullOrWhiteSpace(nombre))
                    {
                        result.Errores.Add(new ProductoImportError
                        {
                            RowNumber = rowNumber,
                            Message = "El campo 'Nombre' es obligatorio."
                        });
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(categoriaRaw))
                    {
                        result.Errores.Add(new ProductoImportError
                        {
                            RowNumber = rowNumber,
                            Message = "El campo 'Categoría' es obligatorio."
                        });
                        continue;
                    }

                    // Resolver o crear categoría por nombre normalizado
                    var categoriaNombreNormalizado = NormalizeText(categoriaRaw);
                    // A category not seen before is saved at once, on its own, so the database
                    // assigns its IdCategoria before products and generated codes refer to it. The
                    // stored Descripcion keeps the spelling from the file, while the dictionary
                    // key is the normalized form.
                    if (!categoriasPorNombre.TryGetValue(categoriaNombreNormalizado, out var categoriaEntity))
                    {
                        categoriaEntity = new Categoria
                        {
                            Descripcion = categoriaRaw,
                            Estado = true,
                            FechaRegistro = DateTime.Now
                        };
                        _dbContext.Categorias.Add(categoriaEntity);
                        await SaveChangesAsync();
                        categoriasPorNombre[categoriaNombreNormalizado] = categoriaEntity;
                        // A new category starts its code sequence at 1, so its first generated
                        // code ends in "-00001".
                        conteoProductosPorCategoria[categoriaEntity.IdCategoria] = 0;
                        result.CategoriasCreadas++;
                    }

                    // Código: si viene con valor en el Excel, se usa; si está vacío se genera automáticamente.
                    // También nos protege contra duplicados reales de la base de datos o dentro del mismo archivo.
                    var codigoFinal = codigoRaw;
                    // Codes are generated only when the cell is blank. A code written in the file
                    // is used as given and is only checked against the set of used codes.
                    if (string.IsNullOrWhiteSpace(codigoFinal))
                    {
                        codigoFinal = GenerarCodigoProducto(
                            categoriaEntity.Descripcion,
                            categoriaEntity.IdCategoria,
                            conteoProductosPorCategoria,
                            codigosEnUso);
                    }

                    var codigoNormalizado = codigoFinal.Trim().ToUpperInvariant();
                    // This catches codes already in the database, codes earlier in the file and,
                    // as a safeguard, generated codes too. The row is rejected and none of its
                    // values are kept.
                    if (codigosEnUso.Contains(codigoNormalizado))
                    {
                        result.Errores.Add(new ProductoImportError
                        {
                            RowNumber = rowNumber,
                            Message = $"El código '{codigoFinal}' ya existe (duplicado en BD o en el archivo)."
                        });
                        continue;
                    }

                    // Imported products always start with zero stock and active. A blank
                    // description is stored as null rather than as an empty string.
                    var producto = new Producto
                    {
                        Codigo = codigoFinal,
                        NombreProducto = nombre,
                        Descripcion = string.IsNullOrWhiteSpace(descripcionRaw) ? null : descripcionRaw,
                        IdCategoria = categoriaEntity.IdCategoria,
                        StockActual = 0,
                        Estado = true,
                        FechaRegistro = DateTime.Now
                    };

                    productosBatch.Add(producto);
                    // The code is marked as used when it is buffered, before the batch is saved,
                    // so a later row in the same batch cannot reuse it.
                    codigosEnUso.Add(codigoNormalizado);

                    if (!conteoProductosPorCategoria.TryGetValue(categoriaEntity.IdCategoria, out var conteoActual))
                    {
                        conteoActual = 0;
                    }
                    // Advances the per-category count so the next generated code for this category
                    // starts one number higher.
                    conteoProductosPorCategoria[categoriaEntity.IdCategoria] = conteoActual + 1;

                    // Once the buffer reaches the batch size it is written to the database. If
                    // that fails, the products still marked Added are detached from the context
                    // and the exception is passed on. The outer catch then records it against the
                    // row that filled the batch, and that batch's products are not counted.
                    if (productosBatch.Count >= batchSize)
                    {
                        try
                        {
                            var insertados = await GuardarLoteProductosConPresentacionBaseAsync(productosBatch);
                            result.ProductosInsertados += insertados;
                        }
                        catch
                        {
                            DescartarInsercionesPendientes();
                            throw;
                        }
                        finally
                        {
                            // Runs whether the save succeeds or fails, so each product is
                            // attempted once and the next rows start a new batch.
                            productosBatch.Clear();
                        }
                    }
                }
                catch (Exception ex)
                {
                    result.Errores.Add(new ProductoImportError
                    {
                        RowNumber = rowNumber,
                        Message = $"Error procesando fila: {ex.Message}"
                    });
                }
            }

            // The remaining partial batch is saved outside the row try block, so a failure here
            // reaches the caller as an exception instead of being added to result.Errores.
            if (productosBatch.Count > 0)
            {
                var insertados = await GuardarLoteProductosConPresentacionBaseAsync(productosBatch);
                result.ProductosInsertados += insertados;
            }

            return result;
        }

        /// <summary>
        /// Saves the products first so their generated IdProducto values can be used. It then adds
        /// one base presentation per product: "UND", one unit, all prices zero. The barcode is the
        /// trimmed code plus "-P1", so code "BE-00013" gets "BE-00013-P1". Returns the batch size.
        /// It does not return a count taken from the database.
        /// </summary>
        private async Task<int> GuardarLoteProductosConPresentacionBaseAsync(List<Producto> productosBatch)
        {
            if (productosBatch.Count == 0)
            {
                return 0;
            }

            await _dbContext.Productos.AddRangeAsync(productosBatch);
            await SaveChangesAsync();

            var presentacionesBase = productosBatch
                .Select(p => new PresentacionProducto
                {
                    IdProducto = p.IdProducto,
                    Descripcion = "UND",
                    CodigoBarras = $"{(p.Codigo ?? string.Empty).Trim()}-P1",
                    Unidades = 1,
                    PrecioCompra = 0m,
                    EsPrecioPorcentaje = false,
                    PorcentajeGanancia = 0m,
                    PrecioVentaFijo = 0m,
                    Estado = true
                })
                .ToList();

            // The second save is separate from the first, so if it fails the products of this
            // batch are already stored without their base presentation.
            await _dbContext.PresentacionesProductos.AddRangeAsync(presentacionesBase);
            await SaveChangesAsync();

            return productosBatch.Count;
        }

        /// <summary>
        /// Detaches every entity in the Added state, not only those of the current batch, so the
        /// failed inserts are not sent again by a later save in this context.
        /// </summary>
        private void DescartarInsercionesPendientes()
        {
            foreach (var entry in _dbContext.ChangeTracker.Entries().Where(e => e.State == EntityState.Added).ToList())
            {
                entry.State = EntityState.Detached;
            }
        }

        /// <summary>
        /// Builds "&lt;prefix&gt;-&lt;number&gt;", with the number padded to five digits and
        /// starting at the category's count plus one. For example, "Bebidas" with 12 products gives
        /// "BE-00013". If that code is already used it tries "BE-00014" and so on, until it finds a
        /// code not in the set. The set is only read here; the caller adds the chosen code.
        /// </summary>
        private static string GenerarCodigoProducto(
            string categoriaDescripcion,
            int idCategoria,
            Dictionary<int, int> conteoProductosPorCategoria,
            HashSet<string> codigosEnUso)
        {
            if (!conteoProductosPorCategoria.TryGetValue(idCategoria, out var conteoActual))
            {
                conteoActual = 0;
            }

            var letters = ObtenerPrefijoCategoria(categoriaDescripcion);
            var siguiente = conteoActual + 1;
            var candidato = $"{letters}-{siguiente:D5}";

            while (codigosEnUso.Contains(candidato.Trim().ToUpperInvariant()))
            {
                siguiente++;
                candidato = $"{letters}-{siguiente:D5}";
            }

            return candidato;
        }

        private static string ObtenerPrefijoCategoria(string descripcion)
        {
            // Keeps only letters, so digits, spaces and punctuation are dropped before the first
            // two are taken. "7 Up" gives "UP".
            var soloLetras = new string((descripcion ?? string.Empty)
                .Trim()
                .Where(char.IsLetter)
                .ToArray())
                .ToUpperInvariant();

            if (soloLetras.Length >= 2)
            {
                return soloLetras[..2];
            }

            // A single letter is padded with "X", so "A1" gives "AX". A description with no
            // letters at all gives "PR".
            if (soloLetras.Length == 1)
            {
                return soloLetras + "X";
            }

            return "PR";
        }

        /// <summary>
        /// Header matching needs spaces removed as well as the text normalization, because the
        /// aliases are single words such as "NOMBREPRODUCTO".
        /// </summary>
        private static string NormalizeHeader(string? value)
        {
            var normalized = NormalizeText(value);
            return normalized.Replace(" ", string.Empty, StringComparison.Ordinal);
        }

        private static string NormalizeText(string? value)
        {
            // Null, empty and whitespace-only input all normalize to an empty string.
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            // Canonical decomposition splits accented letters into a base letter plus combining
            // marks. Dropping the NonSpacingMark characters and recomposing turns
            // "Categoría_Principal" into "CATEGORIA PRINCIPAL" once the underscore is replaced and
            // the text is upper-cased.
            var decomposed = value.Trim().Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(decomposed.Length);
            foreach (var ch in decomposed)
            {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString().Normalize(NormalizationForm.FormC).Replace("_", " ", StringComparison.Ordinal).ToUpperInvariant();
        }

        private static bool MatchHeader(string header, params string[] aliases)
        {
            // The comparison ignores case, although the headers passed in are already upper-case.
            return aliases.Any(a => string.Equals(header, a, StringComparison.OrdinalIgnoreCase));
        }

        // ====================================================
        // PRESENTACIONES
        // ====================================================
        public async Task<List<PresentacionProducto>> GetPresentacionesAsync()
        {
            return await _dbContext.PresentacionesProductos
                .AsNoTracking()
                .OrderBy(p => p.Descripcion)
                .ToListAsync();
        }

        public async Task<List<PresentacionProducto>> GetPresentacionesByProductoAsync(int idProducto)
        {
            // Ordered by unit count first, so the single-unit base presentation comes before
            // larger packs of the same product.
            return await _dbContext.PresentacionesProductos
                .Where(p => p.IdProducto == idProducto)
                .AsNoTracking()
                .OrderBy(p => p.Unidades)
                .ThenBy(p => p.Descripcion)
                .ToListAsync();
        }

        /// <summary>
        /// An IdPresentacion of 0 inserts the object as given. Otherwise every editable field,
        /// including the owning product, is copied onto the stored row. An unknown id returns
        /// without saving.
        /// </summary>
        public async Task UpsertPresentacionAsync(PresentacionProducto presentacion)
        {
            if (presentacion.IdPresentacion == 0)
            {
                _dbContext.PresentacionesProductos.Add(presentacion);
            }
            else
            {
                var existente = await _dbContext.PresentacionesProductos
                    .FirstOrDefaultAsync(p => p.IdPresentacion == presentacion.IdPresentacion);
                
                if (existente == null) return;

                existente.IdProducto = presentacion.IdProducto;
                existente.Descripcion = presentacion.Descripcion;
                existente.CodigoBarras = presentacion.CodigoBarras;
                existente.Unidades = presentacion.Unidades;
                existente.PrecioCompra = presentacion.PrecioCompra;
                existente.EsPrecioPorcentaje = presentacion.EsPrecioPorcentaje;
                existente.PorcentajeGanancia = presentacion.PorcentajeGanancia;
                existente.PrecioVentaFijo = presentacion.PrecioVentaFijo;
                existente.Estado = presentacion.Estado;
            }

            await SaveChangesAsync();
        }

        /// <summary>
        /// Returns false when no presentation has that id, and true once the removal has been
        /// saved.
        /// </summary>
        public async Task<bool> DeletePresentacionAsync(int idPresentacion)
        {
            var entidad = await _dbContext.PresentacionesProductos
                .FirstOrDefaultAsync(p => p.IdPresentacion == idPresentacion);
            if (entidad == null) return false;

            _dbContext.PresentacionesProductos.Remove(entidad);
            await SaveChangesAsync();
            return true;
        }

        // ====================================================
        // IMÁGENES DE PRODUCTO
        // ====================================================
        public async Task<List<ImagenProducto>> GetImagenesByProductoAsync(int idProducto)
        {
            // Returns the images of one product in the order the database yields them; no sort is
            // applied.
            return await _dbContext.ImagenesProductos
                .Where(img => img.IdProducto == idProducto)
                .AsNoTracking()
                .ToListAsync();
        }

        /// <summary>
        /// Adds the image as given and saves it immediately.
        /// </summary>
        public async Task AddImagenAsync(ImagenProducto imagen)
        {
            _dbContext.ImagenesProductos.Add(imagen);
            await SaveChangesAsync();
        }

        /// <summary>
        /// Removes the image row only; nothing else is touched. Returns false for an unknown id.
        /// </summary>
        public async Task<bool> DeleteImagenAsync(int idImagen)
        {
            var entidad = await _dbContext.ImagenesProductos
                .FirstOrDefaultAsync(img => img.IdImagen == idImagen);
            if (entidad == null) return false;

            _dbContext.ImagenesProductos.Remove(entidad);
            await SaveChangesAsync();
            return true;
        }

        // ====================================================
        // PÉRDIDAS DE PRODUCTOS (MERMA / DAÑO)
        // ====================================================
        public async Task<List<PerdidaProducto>> GetPerdidasAsync()
        {
            // Newest first, with each loss's user and its detail lines with their products loaded;
            // presentations are not included here, unlike the single-record lookup.
            return await _dbContext.PerdidasProductos
                .Include(p => p.Usuario)
                .Include(p => p.Detalles)
                    .ThenInclude(d => d.Producto)
                .AsNoTracking()
                .OrderByDescending(p => p.FechaRegistro)
                .ToListAsync();
        }

        public async Task<PerdidaProducto?> GetPerdidaByIdAsync(int idPerdida)
        {
            // Returns tracked entities, so changes made to the result are saved by the next save
            // on this context. Returns null for an unknown id.
            return await _dbContext.PerdidasProductos
                .Include(p => p.Usuario)
                .Include(p => p.Detalles)
                    .ThenInclude(d => d.Producto)
                .Include(p => p.Detalles)
                    .ThenInclude(d => d.Presentacion)
                .FirstOrDefaultAsync(p => p.IdPerdida == idPerdida);
        }

        /// <summary>
        /// Requires at least one detail line. The header totals are summed from the detail lines,
        /// so lines of 3 and 2 units give TotalArticulosPerdidos 5. The cost total is the sum of
        /// the callers' SubtotalCosto values and is not recalculated here.
        /// </summary>
        public async Task<int> RegistrarPerdidaAsync(PerdidaProducto perdida, List<DetallePerdidaProducto> detalles)
        {
            if (detalles.Count == 0)
            {
                throw new InvalidOperationException("Debe agregar al menos un producto a la pérdida.");
            }

            // The transaction covers both saves, so the header, its lines and the stock changes
            // are committed together or rolled back together.
            using var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                perdida.FechaRegistro = DateTime.Now;
                perdida.Estado = "REGISTRADA";
                perdida.TotalArticulosPerdidos = detalles.Sum(d => d.Cantidad);
                perdida.CostoTotalEstimado = detalles.Sum(d => d.SubtotalCosto);
                
                _dbContext.PerdidasProductos.Add(perdida);
                // First save: it stores the header so its generated IdPerdida can be copied into
                // each detail line.
                await SaveChangesAsync();

                foreach (var detalle in detalles)
                {
                    detalle.IdPerdida = perdida.IdPerdida;
                    _dbContext.DetallesPerdidaProducto.Add(detalle);

                    // DESCUENTA EL STOCK DEFINITIVAMENTE
                    var producto = await _dbContext.Productos.FirstOrDefaultAsync(p => p.IdProducto == detalle.IdProducto);
                    if (producto != null)
                    {
                        producto.StockActual -= detalle.Cantidad;
                    }
                }

                await SaveChangesAsync();
                await transaction.CommitAsync();
                return perdida.IdPerdida;
            }
            catch
            {
                // Runs for any failure, including the licence check in the save helper, so a
                // partly written loss is never committed.
                await transaction.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// Returns false for an unknown id or a loss already voided. It throws when the loss was
        /// registered before today, so only same-day losses can be reversed.
        /// </summary>
        public async Task<bool> AnularPerdidaAsync(int idPerdida)
        {
            var perdida = await _dbContext.PerdidasProductos
                .Include(p => p.Detalles)
                .FirstOrDefaultAsync(p => p.IdPerdida == idPerdida);

            if (perdida == null || perdida.Estado == "ANULADA") return false;

            // Only the date parts are compared, so a loss registered at 23:59 yesterday is
            // rejected, while one from 00:01 today is accepted.
            if (perdida.FechaRegistro.Date < DateTime.Today)
            {
                throw new InvalidOperationException($"No se puede anular un registro de merma de una fecha anterior ({perdida.FechaRegistro:dd/MM/yyyy}). Los históricos de inventario de días pasados son inmutables.");
            }

            using var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                // The loss is marked ANULADA instead of being deleted, so the record and its
                // detail lines remain. The stock is then raised by each line's quantity, undoing
                // the decrease made when the loss was registered.
                perdida.Estado = "ANULADA";

                foreach (var detalle in perdida.Detalles)
                {
                    var producto = await _dbContext.Productos.FirstOrDefaultAsync(p => p.IdProducto == detalle.IdProducto);
                    if (producto != null)
                    {
                        producto.StockActual += detalle.Cantidad;
                    }
                }

                await SaveChangesAsync();
                await transaction.CommitAsync();
                return true;
            }
            catch
            {
                // Rolling back also undoes the status change and any stock already restored before
                // the failure.
                await transaction.RollbackAsync();
                throw;
            }
        }
    }
}
