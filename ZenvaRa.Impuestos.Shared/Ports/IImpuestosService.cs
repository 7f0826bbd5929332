/*
 * Declares the asynchronous application-facing contract for tax handling, exchanging DTOs and
 * request objects rather than the entities that IImpuestosRepository works with. Its groups match
 * the repository's, and it adds a document tax calculation, period settlement,
 * accumulated-withholding payment and book generation. Methods that may find nothing return
 * nullable DTOs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Ports;

public interface IImpuestosService
{
    // Configuración
    Task<ConfiguracionFiscalDto?> ObtenerConfiguracionFiscalAsync(Guid idEmpresa);
    Task<ConfiguracionFiscalDto> GuardarConfiguracionFiscalAsync(GuardarConfiguracionFiscalRequest request);

    // Tasas
    Task<List<TasaImpositivaDto>> ObtenerTasasAsync(Guid idEmpresa, bool soloActivas = true);
    Task<TasaImpositivaDto> CrearTasaAsync(CrearTasaImpositivaRequest request);
    Task<TasaImpositivaDto> ActualizarTasaAsync(ActualizarTasaImpositivaRequest request);

    // Cálculos
    Task<ResultadoCalculoImpuestoDto> CalcularImpuestosDocumentoAsync(CalculoImpuestoRequest request);

    // Retenciones
    Task<List<ComprobanteRetencionDto>> ObtenerComprobantesAsync(Guid idEmpresa, System.DateTime? periodo = null, TipoOperacionRetencion? operacion = null);
    Task<ComprobanteRetencionDto?> ObtenerComprobantePorIdAsync(long idComprobante);
    Task<ComprobanteRetencionDto> CrearComprobanteRetencionAsync(CrearComprobanteRetencionRequest request);
    /// <summary>
    /// Returns a nullable DTO, so callers must handle a null result for the given id.
    /// </summary>
    Task<ComprobanteRetencionDto?> AnularComprobanteRetencionAsync(long idComprobante);

    // Declaraciones
    Task<List<DeclaracionFiscalDto>> ObtenerDeclaracionesAsync(Guid idEmpresa, int? anio = null);
    Task<DeclaracionFiscalDto?> ObtenerDeclaracionPorIdAsync(long idDeclaracion);
    /// <summary>
    /// Settlement takes a request object and may yield null instead of a declaration.
    /// </summary>
    Task<DeclaracionFiscalDto?> LiquidarPeriodoFiscalAsync(LiquidarPeriodoFiscalRequest request);
    /// <summary>
    /// Returns a plain int rather than a DTO.
    /// </summary>
    Task<int> EnterarRetencionesAcumuladasAsync(EnterarRetencionesAcumuladasRequest request);

    // Libros Fiscales
    Task<LibroFiscalDto> GenerarLibroVentasAsync(Guid idEmpresa, DateTime periodoFecha);
    Task<LibroFiscalDto> GenerarLibroComprasAsync(Guid idEmpresa, DateTime periodoFecha);
}
