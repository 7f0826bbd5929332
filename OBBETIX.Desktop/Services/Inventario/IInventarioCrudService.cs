/*
 * Declares async inventory operations over categories, products, product presentations and product
 * images. It also covers Excel product import, and loss records with their detail lines.
 */
using OBBETIX.Desktop.Models.Inventario;
using OBBETIX.StoreLogic.Entities.Inventario;

namespace OBBETIX.Desktop.Services.Inventario;

public interface IInventarioCrudService
{
    // ─── CATEGORÍAS ───
    Task<List<Categoria>> GetCategoriasAsync();
    /// <summary>
    /// Returns CategoriaResumenDto summaries rather than Categoria entities.
    /// </summary>
    Task<List<CategoriaResumenDto>> GetCategoriasConResumenAsync();
    Task UpsertCategoriaAsync(Categoria categoria);
    Task<bool> DeleteCategoriaAsync(int idCategoria);

    // ─── PRODUCTOS ───
    Task<List<Producto>> GetProductosAsync();
    Task UpsertProductoAsync(Producto producto);
    /// <summary>
    /// Lets callers ask whether a product has movements, separately from DeleteProductoAsync.
    /// </summary>
    Task<bool> TieneMovimientosProductoAsync(int idProducto);
    Task<bool> DeleteProductoAsync(int idProducto);

    // ─── PRESENTACIONES (UNIDADES/NIVELES DE PRODUCTO) ───
    Task<List<PresentacionProducto>> GetPresentacionesAsync();
    Task<List<PresentacionProducto>> GetPresentacionesByProductoAsync(int idProducto);
    Task UpsertPresentacionAsync(PresentacionProducto presentacion);
    Task<bool> DeletePresentacionAsync(int idPresentacion);

    // ─── IMÁGENES DE PRODUCTOS ───
    Task<List<ImagenProducto>> GetImagenesByProductoAsync(int idProducto);
    Task AddImagenAsync(ImagenProducto imagen);
    Task<bool> DeleteImagenAsync(int idImagen);

    // ─── IMPORTACIÓN ───
    Task<ProductoImportResult> ImportProductosDesdeExcelAsync(ProductoImportRequest request);

    // ─── PÉRDIDAS DE PRODUCTOS ───
    Task<List<PerdidaProducto>> GetPerdidasAsync();
    Task<PerdidaProducto?> GetPerdidaByIdAsync(int idPerdida);
    /// <summary>
    /// Takes the loss header and its detail lines together in one call and returns an int.
    /// </summary>
    Task<int> RegistrarPerdidaAsync(PerdidaProducto perdida, List<DetallePerdidaProducto> detalles);
    /// <summary>
    /// Losses are annulled rather than deleted, and the call returns a bool.
    /// </summary>
    Task<bool> AnularPerdidaAsync(int idPerdida);
}
