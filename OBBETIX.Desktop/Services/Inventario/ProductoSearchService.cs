/*
 * Searches products for the point of sale through the shared StoreDbContext, loading
 * presentations, images and category with no change tracking. BuscarAsync applies the active,
 * stock and category filters and first tries an exact code match through
 * BuscarCoincidenciaExactaInternalAsync. It then runs a case-insensitive substring search, merges
 * both result sets by product id and ranks them with CalcularRelevancia. BuscarPorTextoAsync only
 * wraps BuscarAsync, and BuscarCoincidenciaExactaAsync reuses just the exact step. Exact matching
 * tries three forms of the code: literal, apostrophe turned into hyphen, and letters and digits
 * only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using OBBETIX.Desktop.Models.Inventario;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Inventario;

namespace OBBETIX.Desktop.Services.Inventario
{
    /// <summary>
    /// Servicio de búsqueda de productos para el POS.
    /// </summary>
    public class ProductoSearchService : IProductoSearchService
    {
        /// <summary>
        /// The only state the class holds; every query in this class goes through it.
        /// </summary>
        private readonly StoreDbContext _dbContext;

        public ProductoSearchService(StoreDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Busca productos por filtro. Si filtro.Query está vacío, retorna los primeros productos ordenados por nombre.
        /// </summary>
        public async Task<List<ProductoSearchResult>> BuscarAsync(ProductoSearchFilter filtro)
        {
            // A null Query becomes empty, and trimming first sends a spaces-only query into the
            // no-term branch below.
            var term = filtro.Query?.Trim() ?? string.Empty;
            var termLower = term.ToLower();
            
            // Sanitizar el código de búsqueda: reemplazando el apóstrofo por guion medio
            var termSanitized = termLower.Replace('\'', '-'); 
            
            // Presentaciones must be included because ranking and the choice of presentation read
            // them after the query has run in memory.
            var queryable = _dbContext.Productos
                .Include(p => p.Presentaciones)
                .Include(p => p.Imagenes)
                .Include(p => p.Categoria)
                .AsNoTracking();

            // Filtrado base en DB
            if (filtro.SoloActivos)
            {
                queryable = queryable.Where(p => p.Estado);
            }
            if (filtro.SoloConStock)
            {
                queryable = queryable.Where(p => p.StockActual > 0);
            }
            // A category id of zero or less counts as no category filter.
            if (filtro.IdCategoria.HasValue && filtro.IdCategoria.Value > 0)
            {
                queryable = queryable.Where(p => p.IdCategoria == filtro.IdCategoria.Value);
            }

            // Si no hay término de búsqueda, retornar los primeros productos por nombre
            if (string.IsNullOrWhiteSpace(term))
            {
                // Sorting and Take run in the database, so only MaxResultados rows load;
                // PresentacionCoincidente is the first active presentation, or null if there is
                // none.
                return (await queryable
                    .OrderBy(p => p.NombreProducto)
                    .Take(filtro.MaxResultados)
                    .ToListAsync())
                    .Select(p => new ProductoSearchResult
                    {
                        Producto = p,
                        PresentacionCoincidente = p.Presentaciones.FirstOrDefault(pr => pr.Estado),
                        EsCoincidenciaExacta = false,
                        Relevancia = 0
                    }).ToList();
            }

            // 1. Buscar coincidencia exacta en código de producto o código de barras
            var exactMatch = await BuscarCoincidenciaExactaInternalAsync(queryable, term);

            // 2. Buscar coincidencias parciales por Código, Nombre, Descripción o Presentaciones
            var partialMatches = await queryable
                .Where(p => p.Codigo.ToLower().Contains(termLower) || 
                            p.Codigo.ToLower().Contains(termSanitized) ||
                            p.NombreProducto.ToLower().Contains(termLower) || 
                            (p.Descripcion != null && p.Descripcion.ToLower().Contains(termLower)) ||
                            p.Presentaciones.Any(pr => pr.Descripcion.ToLower().Contains(termLower) || 
                                                       (pr.CodigoBarras != null && (pr.CodigoBarras.ToLower().Contains(termLower) || pr.CodigoBarras.ToLower().Contains(termSanitized)))))
                .ToListAsync();

            // Unir resultados removiendo duplicados (priorizar coincidencia exacta)
            var dict = new Dictionary<int, ProductoSearchResult>();

            // The exact match goes in first, so the loop skips that product and keeps its exact
            // flag and relevance of 100. The partial query has no limit, so every match loads, and
            // the results are cut to MaxResultados only after sorting in memory.
            if (exactMatch != null)
            {
                dict[exactMatch.Producto.IdProducto] = exactMatch;
            }

            foreach (var p in partialMatches)
            {
                if (!dict.ContainsKey(p.IdProducto))
                {
                    // Relevance uses termLower only. A product found through the sanitized form,
                    // such as code "ab-12" for the term "ab'12", matches none of the tiers and can
                    // drop to 10.
                    var relevancia = CalcularRelevancia(p, termLower);
                    // Takes the first presentation whose barcode or description contains the term,
                    // whether active or not. Otherwise it takes the first active one; the result
                    // may still be null.
                    var presMatch = p.Presentaciones.FirstOrDefault(pr => 
                        (pr.CodigoBarras != null && pr.CodigoBarras.ToLower().Contains(termLower)) || pr.Descripcion.ToLower().Contains(termLower))
                        ?? p.Presentaciones.FirstOrDefault(pr => pr.Estado);

                    dict[p.IdProducto] = new ProductoSearchResult
                    {
                        Producto = p,
                        PresentacionCoincidente = presMatch,
                        EsCoincidenciaExacta = false,
                        Relevancia = relevancia
                    };
                }
            }

            // Ordenar: coincidencias exactas primero, luego por relevancia, luego por nombre
            return dict.Values
                .OrderByDescending(r => r.EsCoincidenciaExacta)
                .ThenByDescending(r => r.Relevancia)
                .ThenBy(r => r.Producto.NombreProducto)
                .Take(filtro.MaxResultados)
                .ToList();
        }

        /// <summary>
        /// Busca productos por texto libre. Wrapper conveniente.
        /// </summary>
        public async Task<List<ProductoSearchResult>> BuscarPorTextoAsync(string query, bool soloActivos = true, bool soloConStock = false)
        {
            var filtro = new ProductoSearchFilter
            {
                Query = query,
                SoloActivos = soloActivos,
                SoloConStock = soloConStock
            };
            // MaxResultados and IdCategoria keep whatever defaults ProductoSearchFilter gives
            // them.
            return await BuscarAsync(filtro);
        }

        /// <summary>
        /// Busca exclusivamente un producto o presentación exacta por algún código.
        /// </summary>
        public async Task<ProductoSearchResult?> BuscarCoincidenciaExactaAsync(string codigo, bool soloActivos = true)
        {
            // A blank code returns null without touching the database.
            if (string.IsNullOrWhiteSpace(codigo)) return null;

            var queryable = _dbContext.Productos
                .Include(p => p.Presentaciones)
                .Include(p => p.Imagenes)
                .Include(p => p.Categoria)
                .AsNoTracking();

            // Unlike BuscarAsync, this does not filter by stock or category.
            if (soloActivos)
            {
                queryable = queryable.Where(p => p.Estado);
            }

            return await BuscarCoincidenciaExactaInternalAsync(queryable, codigo.Trim());
        }

        /// <summary>
        /// Tries steps in order, and the first hit wins: product code (literal or sanitized) in the
        /// database, then normalized product code in memory, then the same two checks against
        /// presentation barcodes. A product code match therefore beats a barcode match, and both
        /// report relevance 100.
        /// </summary>
        private static async Task<ProductoSearchResult?> BuscarCoincidenciaExactaInternalAsync(IQueryable<Producto> queryable, string codeClean)
        {
            var termLower = codeClean.ToLower();
            var termSanitized = termLower.Replace('\'', '-');
            // For example, "AB-12 3" normalizes to "ab123", which matches a stored "ab'123" or "AB
            // 123". A term with no letters or digits, such as "--", normalizes to empty and skips
            // both in-memory passes.
            var termNormalized = NormalizarCodigo(termLower);

            // 1. Coincidencia exacta de Código (Tanto código literal como sanitizado)
            var productoExacto = await queryable
                .FirstOrDefaultAsync(p => p.Codigo.ToLower() == termLower || p.Codigo.ToLower() == termSanitized);

            // NormalizarCodigo runs in C#, so this loads the whole filtered product set, with its
            // includes, and takes the first product that matches in the order returned.
            if (productoExacto == null && !string.IsNullOrEmpty(termNormalized))
            {
                // Consultamos en memoria filtrando con la comparación normalizada para ambos sentidos
                productoExacto = (await queryable.ToListAsync())
                    .FirstOrDefault(p => NormalizarCodigo(p.Codigo) == termNormalized);
            }

            if (productoExacto != null)
            {
                return new ProductoSearchResult
                {
                    Producto = productoExacto,
                    PresentacionCoincidente = productoExacto.Presentaciones.FirstOrDefault(pr => pr.Estado),
                    EsCoincidenciaExacta = true,
                    Relevancia = 100
                };
            }

            // 2. Coincidencia exacta en código de barras de presentaciones (Literal o Sanitizado)
            var productoConPresentacionExacta = await queryable
                .FirstOrDefaultAsync(p => p.Presentaciones.Any(pr => pr.CodigoBarras != null && 
                                                                    (pr.CodigoBarras.ToLower() == termLower || 
                                                                     pr.CodigoBarras.ToLower() == termSanitized)));

            // The same full in-memory load, done again for barcodes when the database comparison
            // finds nothing.
            if (productoConPresentacionExacta == null && !string.IsNullOrEmpty(termNormalized))
            {
                productoConPresentacionExacta = (await queryable.ToListAsync())
                    .FirstOrDefault(p => p.Presentaciones.Any(pr => pr.CodigoBarras != null && 
                                                                   NormalizarCodigo(pr.CodigoBarras) == termNormalized));
            }

            if (productoConPresentacionExacta != null)
            {
                // Searches again for the presentation that caused the match, accepting any of the
                // three forms. If none is found, it falls back to the first active presentation.
                var presMatch = productoConPresentacionExacta.Presentaciones
                    .FirstOrDefault(pr => pr.CodigoBarras != null && 
                                         (pr.CodigoBarras.ToLower() == termLower || 
                                          pr.CodigoBarras.ToLower() == termSanitized ||
                                          NormalizarCodigo(pr.CodigoBarras) == termNormalized));

                return new ProductoSearchResult
                {
                    Producto = productoConPresentacionExacta,
                    PresentacionCoincidente = presMatch ?? productoConPresentacionExacta.Presentaciones.FirstOrDefault(pr => pr.Estado),
                    EsCoincidenciaExacta = true,
                    Relevancia = 100
                };
            }

            return null;
        }

        /// <summary>
        /// Normaliza términos de código removiendo guiones, apóstrofos, espacios y convirtiendo a minúsculas
        /// para comparar códigos escaneados vs manuales con distintos caracteres de separación.
        /// </summary>
        private static string NormalizarCodigo(string input)
        {
            // Null, empty or whitespace input gives an empty string, which the callers read as
            // having no normalized form.
            if (string.IsNullOrWhiteSpace(input)) return string.Empty;
            var sb = new System.Text.StringBuilder(input.Length);
            foreach (char c in input)
            {
                // IsLetterOrDigit also keeps Unicode letters such as accented ones, and drops
                // hyphens, apostrophes, spaces and all other symbols.
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(char.ToLowerInvariant(c));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Ranked tiers where the first match wins: exact code 100, name prefix 90, code prefix 85,
        /// name contains 75, code contains 65, description 50, presentation barcode or description
        /// 40, else 10. For example, the term "coca" with name "Coca Cola 600" and code "CC600"
        /// scores 90.
        /// </summary>
        private static int CalcularRelevancia(Producto p, string termLower)
        {
            var nombreLower = p.NombreProducto.ToLower();
            var codigoLower = p.Codigo.ToLower();

            if (codigoLower == termLower) return 100;
            if (nombreLower.StartsWith(termLower)) return 90;
            if (codigoLower.StartsWith(termLower)) return 85;
            if (nombreLower.Contains(termLower)) return 75;
            if (codigoLower.Contains(termLower)) return 65;
            if (p.Descripcion != null && p.Descripcion.ToLower().Contains(termLower)) return 50;

            if (p.Presentaciones.Any(pr => pr.CodigoBarras != null && pr.CodigoBarras.ToLower().Contains(termLower)) || 
                p.Presentaciones.Any(pr => pr.Descripcion.ToLower().Contains(termLower)))
                return 40;

            // Reached when none of the checks matches with termLower, such as a match through the
            // sanitized term alone.
            return 10;
        }
    }
}
