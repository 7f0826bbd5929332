using RENMETIA.Logic.Entities.Catalogo;
using RENMETIA.Logic.DTOs;

namespace RENMETIA.Logic.Services.Catalogo;

/// <summary>
/// Contrato del servicio de CRUD de catálogo: gestión de productos y categorías.
/// Todas las operaciones son asíncronas con soporte de cancelación.
/// </summary>
public interface ICatalogoCrudService
{
    // ─────────────────────────────────────────────────────────────
    // CATEGORÍAS
    // ─────────────────────────────────────────────────────────────

    /// <summary>Obtiene todas las categorías (opcionalmente solo activas).</summary>
    Task<List<Categoria>> ObtenerCategoriasAsync(bool soloActivas = true, CancellationToken ct = default);

    /// <summary>Obtiene una categoría por ID.</summary>
    Task<Categoria?> ObtenerCategoriaPorIdAsync(int idCategoria, CancellationToken ct = default);

    /// <summary>Crea o modifica una categoría (id = 0 → INSERT, id > 0 → UPDATE).</summary>
    Task<Categoria?> GuardarCategoriaAsync(Categoria categoria, CancellationToken ct = default);

    /// <summary>Elimina una categoría (soft delete: marca Activa = 0). Falla si tiene productos asociados.</summary>
    Task<bool> EliminarCategoriaAsync(int idCategoria, CancellationToken ct = default);

    // ─────────────────────────────────────────────────────────────
    // PRODUCTOS
    // ─────────────────────────────────────────────────────────────

    /// <summary>Obtiene todos los productos (opcionalmente solo activos).</summary>
    Task<List<Producto>> ObtenerProductosAsync(bool soloActivos = true, CancellationToken ct = default);

    /// <summary>Obtiene un producto por ID, incluyendo su historial de costos.</summary>
    Task<Producto?> ObtenerProductoPorIdAsync(int idProducto, CancellationToken ct = default);

    /// <summary>Busca un producto por código SKU exacto.</summary>
    Task<Producto?> BuscarPorCodigoAsync(string codigo, CancellationToken ct = default);

    /// <summary>Busca productos por término parcial (código, nombre, descripción, proveedor).</summary>
    Task<List<Producto>> BuscarPorTerminoAsync(string termino, CancellationToken ct = default);

    /// <summary>
    /// Crea o modifica un producto (id = 0 → INSERT, id > 0 → UPDATE).
    /// Registra automáticamente entrada en historial de costos si el costo cambió.
    /// </summary>
    Task<Producto?> GuardarProductoAsync(Producto producto, string usuario = "Sistema", CancellationToken ct = default);

    /// <summary>Activa/Desactiva un producto.</summary>
    Task<bool> CambiarEstadoProductoAsync(int idProducto, bool activo, CancellationToken ct = default);

    /// <summary>
    /// Elimina un producto del catálogo de forma definitiva.
    /// Nota: se recomienda usarlo solo si el producto no está vinculado a ventas previas,
    /// e idealmente las visualizaciones de catálogo UI usarán el flag 'Activo = false'.
    /// </summary>
    Task<bool> EliminarProductoAsync(int idProducto, CancellationToken ct = default);

    // ─────────────────────────────────────────────────────────────
    // HISTORIAL DE COSTOS
    // ─────────────────────────────────────────────────────────────

    /// <summary>Obtiene el historial de cambios de costo de un producto.</summary>
    Task<List<HistoricoCostoProducto>> ObtenerHistorialCostosAsync(int idProducto, CancellationToken ct = default);

    /// <summary>Importa productos desde un archivo Excel y retorna reporte de resultados (un registro por fila).</summary>
    Task<ProductoImportResult> ImportarDesdeExcelAsync(ProductoImportRequest request, CancellationToken ct = default);
}
