using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Dtos;

/// <summary>
/// Modelo de transferencia para la configuración fiscal de la empresa.
/// </summary>
public record ConfiguracionFiscalDto(
    long IdConfiguracion,
    Guid IdEmpresa,
    ZenvaRa.Impuestos.Shared.Enums.TipoContribuyente TipoContribuyente,
    bool EsAgenteRetencion,
    decimal PorcentajeRetencionIvaDefecto,
    ZenvaRa.Impuestos.Shared.Enums.CalendarioRetenciones CalendarioRetenciones,
    string? RIF_NIT_Fiscal,
    string? RazonSocial,
    string? DireccionFiscal
);
