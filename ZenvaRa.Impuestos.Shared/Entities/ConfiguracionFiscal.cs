/*
 * Fiscal profile entity holding taxpayer type, withholding-agent flag, default VAT withholding
 * percentage, withholding calendar and fiscal identity.
 */
using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Entities;

/// <summary>
/// Perfil fiscal de la empresa (una fila por empresa).
/// </summary>
public class ConfiguracionFiscal
{
    public long IdConfiguracion { get; set; }
    public Guid IdEmpresa { get; set; }
    public TipoContribuyente TipoContribuyente { get; set; }
    public bool EsAgenteRetencion { get; set; }
    /// <summary>
    /// A PorcentajeRetencionIvaPersonalizado given in a CalculoImpuestoRequest takes priority over
    /// this value.
    /// </summary>
    public decimal PorcentajeRetencionIvaDefecto { get; set; }
    public CalendarioRetenciones CalendarioRetenciones { get; set; }
    public string RIF_NIT_Fiscal { get; set; } = string.Empty;
    public string RazonSocial { get; set; } = string.Empty;
    public string DireccionFiscal { get; set; } = string.Empty;
    public long CreadoPor { get; set; }
    public DateTime FechaCreacion { get; set; }
}
