using OBBETIX.Desktop.Models.Inventario;

namespace OBBETIX.Desktop.Services.Inventario;

/// <summary>
/// Servicio de búsqueda de productos optimizado para BI y operaciones POS.
///
/// RESPONSABILIDADES:
/// • Búsqueda unificada por código, nombre, categoría, presentación, unidad
/// • Filtros desacoplados para ventas y compras
/// • Resultados compactos optimizados para grids (solo DTOs ligeros)
/// • Compatible con HYBRID REPORTING PATTERN de OBBETIX
///
/// PATRÓN DE DISEÑO:
/// • UI (componentes) → recibe ProductoSearchFilter y muestra ProductoSearchResult
/// • Servicio → encapsula toda la lógica de búsqueda
/// • BD → fuente de verdad para datos en tiempo real (sin Cartesian explosion)
///
/// FILTROS OPERATIVOS:
/// • Solo Activos (producto.estado = 1): productos habilitados
/// • Solo Stock: productos con cantidad_stock > 0
/// • Ambos: productos activos CON inventario disponible
///
/// INTEGRACIÓN EN FORMULARIOS:
/// • New.razor → ModoBusqueda.Ventas + búsqueda por código/nombre
/// • RegistrarCompra.razor → ModoBusqueda.Compras + manejo de decimales
/// • Consultas en tiempo real sin cacheo (alineado a OBBETIX Reporting)
/// </summary>
public interface IProductoSearchService
{
    /// <summary>
    /// Ejecuta búsqueda avanzada de productos con filtros combinables.
    ///
    /// Parámetro <paramref name="filtro"/> acepta:
    /// - TextoBusqueda: búsqueda por coincidencia en código/nombre/categoría/unidad/presentación
    /// - SoloActivos: (bool?) true/false/null → filtrar por estado
    /// - SoloConStock: (bool?) true/false/null → filtrar por cantidad_stock > 0
    /// - Modo: ModoBusqueda.Ventas (código exacto) vs Compras (entrada manual)
    /// - LimitResultados: máx 1000 registros para evitar overload en Grid
    ///
    /// Retorna lista sin navegación (Include solo donde sea necesario)
    /// para máxima velocidad en consultas masivas (10K+ productos).
    /// </summary>
    Task<List<ProductoSearchResult>> BuscarAsync(ProductoSearchFilter filtro);

    /// <summary>
    /// Búsqueda rápida por texto con parámetros simples.
    /// Equivalente a BuscarAsync pero sin necesidad de crear objeto de filtro.
    /// 
    /// Útil para componentes autocomplete y búsquedas simples.
    /// </summary>
    Task<List<ProductoSearchResult>> BuscarPorTextoAsync(
        string query,
        bool soloActivos = true,
        bool soloConStock = false);

    /// <summary>
    /// Búsqueda exacta por código de barras (coincidencia inequívoca).
    /// Optimizada para lectura rápida de lector de barras en VentaNueva.
    /// Siempre retorna máximo 1 registro (o null si no coincide).
    /// 
    /// Lógica: BD::Select(codigo_barras == codigo).Take(1)
    /// Rendimiento: O(log n) con índice de codigo_barras
    ///
    /// Ejemplo:
    /// var resultado = await Service.BuscarCoincidenciaExactaAsync("7501234567890");
    /// if (resultado != null) { /* producto encontrado */ }
    /// </summary>
    Task<ProductoSearchResult?> BuscarCoincidenciaExactaAsync(
        string codigo,
        bool soloActivos = true);
}
