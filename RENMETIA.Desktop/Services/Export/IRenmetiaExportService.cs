/*
 * Declares asynchronous exports of a multi-currency price list to Excel and of a quotation to
 * Excel or PDF. Every method takes the ConfiguracionRenmetia, an optional destination path and a
 * cancellation token.
 */
using RENMETIA.Logic.DTOs;
using RENMETIA.Logic.Entities.Configuracion;
using ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

namespace RENMETIA.Desktop.Services.Export;

/// <summary>Exporta la lista de precios y las cotizaciones; devuelve la ruta del archivo escrito.</summary>
public interface IRenmetiaExportService
{
    /// <summary>
    /// The detallado flag is passed through with the product list and configuration.
    /// </summary>
    Task<string> ExportarExcelAsync(List<ProductoPreciosMultimonedaDto> productos, ConfiguracionRenmetia config, bool detallado, string? rutaDestino = null, CancellationToken ct = default);

    /// <summary>
    /// Quotation exports receive the currency symbol and code as separate arguments alongside the
    /// quotation.
    /// </summary>
    Task<string> ExportarCotizacionExcelAsync(CotizacionTemporal cotizacion, ConfiguracionRenmetia config, string simboloMoneda, string codigoMoneda, string? rutaDestino = null, CancellationToken ct = default);

    Task<string> ExportarCotizacionPdfAsync(CotizacionTemporal cotizacion, ConfiguracionRenmetia config, string simboloMoneda, string codigoMoneda, string? rutaDestino = null, CancellationToken ct = default);
}
