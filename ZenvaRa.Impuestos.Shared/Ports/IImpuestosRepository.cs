/*
 * Declares the asynchronous data-access contract for tax configuration, tax rates, withholding
 * certificates, tax declarations and fiscal book entries, all working on entity types. Collection
 * queries and lookups by business key are scoped to a company by its Guid, while lookups by id
 * take a long instead. Each lookup of one record returns a nullable entity, so callers must handle
 * a missing result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvaRa.Impuestos.Shared.Entities;
using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Ports;

public interface IImpuestosRepository
{
    // Configuración
    Task<ConfiguracionFiscal?> GetConfiguracionAsync(System.Guid idEmpresa);
    Task<ConfiguracionFiscal> SaveConfiguracionAsync(ConfiguracionFiscal config);

    // Tasas
    Task<List<TasaImpositiva>> GetTasasAsync(System.Guid idEmpresa, bool soloActivas = true);
    Task<TasaImpositiva?> GetTasaByCodigoAsync(System.Guid idEmpresa, string codigo);
    Task<TasaImpositiva?> GetTasaByIdAsync(long idTasa);
    Task<TasaImpositiva> AddTasaAsync(TasaImpositiva tasa);
    Task<TasaImpositiva> UpdateTasaAsync(TasaImpositiva tasa);

    // Retenciones
    Task<List<ComprobanteRetencion>> GetComprobantesAsync(System.Guid idEmpresa, System.DateTime? periodo = null, TipoOperacionRetencion? operacion = null);
    Task<ComprobanteRetencion?> GetComprobanteByIdAsync(long idComprobante);
    Task<ComprobanteRetencion?> GetComprobanteByNumeroAsync(System.Guid idEmpresa, string numero);
    Task<ComprobanteRetencion> AddComprobanteAsync(ComprobanteRetencion comprobante);
    Task<ComprobanteRetencion> UpdateComprobanteAsync(ComprobanteRetencion comprobante);
    /// <summary>
    /// Keyed by company and period date rather than by an existing certificate, so the int it
    /// yields belongs to that company and period.
    /// </summary>
    Task<int> ObtenerSiguienteCorrelativoAsync(System.Guid idEmpresa, System.DateTime periodoFecha);

    // Declaraciones
    Task<List<DeclaracionFiscal>> GetDeclaracionesAsync(System.Guid idEmpresa, int? anio = null);
    Task<DeclaracionFiscal?> GetDeclaracionByIdAsync(long idDeclaracion);
    /// <summary>
    /// The quincena argument is optional, so a period can be looked up with or without one.
    /// </summary>
    Task<DeclaracionFiscal?> GetDeclaracionPeriodoAsync(System.Guid idEmpresa, System.DateTime periodoFecha, TipoImpuestoDeclaracion tipo, int? quincena = null);
    Task<DeclaracionFiscal> AddDeclaracionAsync(DeclaracionFiscal declaracion);
    Task<DeclaracionFiscal> UpdateDeclaracionAsync(DeclaracionFiscal declaracion);

    // Libros Fiscales
    Task<List<LibroFiscalRegistro>> GetLibroFiscalAsync(System.Guid idEmpresa, System.DateTime periodoFecha, bool esLibroVentas);
    /// <summary>
    /// Takes a batch of entries and returns no value, so callers get back no stored entities.
    /// </summary>
    Task AddRegistrosLibroAsync(IEnumerable<LibroFiscalRegistro> registros);
}
