/*
 * Immutable record of one installment payment, splitting the amount paid into capital, interest
 * and late-charge parts, with currency and exchange rate.
 */
namespace ZenvaRa.Prestamos.Shared.DTOs;

/// <summary>
/// The finance movement reference, payment reference and observations may be null.
/// </summary>
public record PagoCuotaDto(
    long IdPagoCuota,
    long IdCuota,
    long IdPrestamo,
    DateTime FechaPagoUtc,
    decimal MontoTotalPagado,
    decimal MontoCapitalAplicado,
    decimal MontoInteresAplicado,
    decimal MontoMoraAplicado,
    string MonedaCodigo,
    decimal TasaCambio,
    int IdCuentaBancaria,
    int? IdMovimientoFinanzasRef,
    string? ReferenciaPago,
    string? Observaciones);
