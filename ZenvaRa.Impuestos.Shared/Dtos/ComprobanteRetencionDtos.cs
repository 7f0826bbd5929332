/*
 * Records for withholding receipts. ComprobanteRetencionDto with its detail lines is the read
 * form, and CrearComprobanteRetencionRequest with one ItemDetalleRetencionRequest per invoice is
 * the create input. Items carry each invoice's base, rate, tax and withholding percentage but no
 * ids or withheld amount; the read detail adds those.
 */
using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Dtos;

/// <summary>
/// IdMovimientoFinanzasRef is a nullable int, the same type as the IdMovimiento key of the finance
/// movement table.
/// </summary>
public record ComprobanteRetencionDto(
    long IdComprobanteRetencion,
    Guid IdEmpresa,
    string NumeroComprobanteFiscal,
    TipoRetencionFiscal TipoRetencion,
    TipoOperacionRetencion TipoOperacion,
    long IdTercero,
    string NombreTercero,
    string RifTercero,
    DateTime FechaEmision,
    DateTime PeriodoFecha,
    decimal BaseImponibleTotal,
    decimal MontoTotalRetenido,
    int? IdMovimientoFinanzasRef,
    EstadoComprobanteRetencion Estado,
    List<DetalleComprobanteRetencionDto> Detalles);

public record DetalleComprobanteRetencionDto(
    long IdDetalle,
    long IdComprobanteRetencion,
    Guid IdDocumentoOrigen,
    string TipoDocumentoOrigen,
    string NumeroFacturaAfectada,
    string NumeroControlFactura,
    DateTime FechaFactura,
    decimal MontoTotalFactura,
    decimal BaseImponible,
    decimal PorcentajeAlicuota,
    decimal MontoImpuesto,
    decimal PorcentajeRetencion,
    decimal MontoRetenido);

/// <summary>
/// The withheld amount of each invoice is computed by the service from MontoImpuesto and
/// PorcentajeRetencion.
/// </summary>
public record CrearComprobanteRetencionRequest(
    Guid IdEmpresa,
    TipoRetencionFiscal TipoRetencion,
    TipoOperacionRetencion TipoOperacion,
    long IdTercero,
    string NombreTercero,
    string RifTercero,
    DateTime FechaEmision,
    DateTime PeriodoFecha,
    List<ItemDetalleRetencionRequest> Facturas,
    long IdUsuario);

/// <summary>
/// Has the same fields as DetalleComprobanteRetencionDto except IdDetalle, IdComprobanteRetencion
/// and MontoRetenido. The percentages are plain decimals with no range applied here.
/// </summary>
public record ItemDetalleRetencionRequest(
    Guid IdDocumentoOrigen,
    string TipoDocumentoOrigen,
    string NumeroFacturaAfectada,
    string NumeroControlFactura,
    DateTime FechaFactura,
    decimal MontoTotalFactura,
    decimal BaseImponible,
    decimal PorcentajeAlicuota,
    decimal MontoImpuesto,
    decimal PorcentajeRetencion);
