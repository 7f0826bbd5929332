using RENMETIA.Logic.Entities.Catalogo;
using RENMETIA.Logic.Enums;
using RENMETIA.Logic.DTOs;

namespace RENMETIA.Logic.Services.Precios;

/// <summary>
/// Contrato del servicio de cálculo y proyección de precios en USD Miami.
///
/// FÓRMULA ÚNICA — Utilidad neta por margen sobre el costo real:
///   UtilidadNeta = CostoReal × (Margen / 100)
///   PrecioVenta  = CostoReal + UtilidadNeta
///
/// Todos los resultados base de cálculo (Precio y Utilidad) están estrictamente en Dólares (USD Miami).
/// La proyección de tasas es auxiliar en dos sentidos:
///  1. Visualización rápida de precio estimado en COP y BS en tarjetas de catálogo y reportes.
///  2. Clasificación del precio (Hiperinflacionario vs de Mercado) a través de CalcularBeneficio.
///
/// El flujo es:
///   Operador registra Costo en USD → CalcularPrecioVenta → ProyectarPreciosMultimonedaAsync (COP/BS auxiliar)
/// </summary>
public interface ICalculadoraPreciosService
{
    /// <summary>
    /// Calcula el precio de venta en USD a partir del costo y la utilidad neta generada por margen.
    /// </summary>
    /// <param name="precioCompra">Costo de adquisición en USD.</param>
    /// <param name="margen">Margen de utilidad en % (ej: 30 = 30%).</param>
    /// <param name="formula">
    /// Parametro ignorado (la fórmula única por margen es aplicada por defecto).
    /// </param>
    /// <returns>Precio de venta en USD.</returns>
    decimal CalcularPrecioVenta(decimal precioCompra, decimal margen, FormulaPrecioEnum formula);

    /// <summary>
    /// Calcula el beneficio neto en USD por unidad.
    /// </summary>
    /// <param name="precioCompra">Costo en USD.</param>
    /// <param name="precioVenta">Precio de venta en USD.</param>
    /// <returns>Beneficio en USD (puede ser negativo si opera en pérdida).</returns>
    decimal CalcularBeneficio(decimal precioCompra, decimal precioVenta);

    /// <summary>
    /// Simula el cálculo completo sin persistencia.
    /// Útil para la previsualización en tiempo real del formulario de productos.
    /// </summary>
    /// <param name="precioCompra">Costo en USD.</param>
    /// <param name="margen">Margen en %.</param>
    /// <param name="formula">Fórmula.</param>
    /// <returns>DTO con el resultado completo del cálculo.</returns>
    CalculoPrecioResultDto SimularCalculo(decimal precioCompra, decimal margen, FormulaPrecioEnum formula);

    /// <summary>
    /// Calcula las proyecciones multimoneda (COP y BS) de un producto Y clasifica su estado
    /// de precio (Hiperinflacionario / De Mercado / Equilibrado) vs el mercado real.
    /// Ambas tasas se leen desde appsettings.json (CotizacionMonedas): USD→COP y USD→BS.
    /// Reutilizable en tarjetas de catálogo, detalle de producto y DTOs.
    /// </summary>
    /// <param name="producto">Entidad del producto con preciosUSD ya calculados.</param>
    /// <param name="formula">
    /// Si null, deduce la fórmula desde <see cref="Producto.Margen"/>.
    /// </param>
    Task<ProductoPreciosMultimonedaDto> ProyectarPreciosMultimonedaAsync(
        Producto producto,
        FormulaPrecioEnum? formula = null,
        CancellationToken ct = default);

    /// <summary>
    /// Proyecta y clasifica precios multimoneda para toda la lista de productos en lote,
    /// obteniendo ambas tasas (USD→COP y USD→BS) una sola vez.
    /// Óptimo para el catálogo principal y la vista de tarjetas.
    /// </summary>
    /// <param name="productos">Lista de productos a proyectar.</param>
    /// <param name="formula">Si null, cada producto deduce su fórmula desde su Margen.</param>
    Task<List<ProductoPreciosMultimonedaDto>> ProyectarListaPreciosMultimonedaAsync(
        IEnumerable<Producto> productos,
        FormulaPrecioEnum? formula = null,
        CancellationToken ct = default);
}
