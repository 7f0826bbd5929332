using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Dtos;

/// <summary>
/// Solicitud para persistir o actualizar los parámetros fiscales del cliente.
/// </summary>
public record GuardarConfiguracionFiscalRequest(
    Guid IdEmpresa,
    ZenvaRa.Impuestos.Shared.Enums.TipoContribuyente TipoContribuyente,
    bool EsAgenteRetencion,
    decimal PorcentajeRetencionIvaDefecto,
    ZenvaRa.Impuestos.Shared.Enums.CalendarioRetenciones CalendarioRetenciones,
    string? RIF_NIT_Fiscal,
    string? RazonSocial,
    string? DireccionFiscal,
    long IdUsuario
);
