/*
 * Immutable records carrying payroll receipt data: a request to pay one receipt, and one concept
 * line of a receipt.
 */
using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Only the first three values are required; the rest default to null when omitted.
/// </summary>
public record PagarReciboEmpleadoRequest(
    long IdRecibo,
    decimal MontoAPagar,
    long IdCuentaBancariaTesoreria,
    string? Observaciones = null,
    DateTime? Fecha = null,
    List<DetallePagoMovimientoDto>? Pagos = null
);


/// <summary>
/// Either reference id may be null.
/// </summary>
public record DetalleReciboNominaDto(
    long IdDetalle,
    long IdRecibo,
    TipoConceptoNomina TipoConcepto,
    string CodigoConcepto,
    string Descripcion,
    decimal BaseCalculo,
    decimal CantidadHoras,
    decimal Monto,
    long? IdPrestamoRef,
    long? IdCuotaPrestamoRef
);
