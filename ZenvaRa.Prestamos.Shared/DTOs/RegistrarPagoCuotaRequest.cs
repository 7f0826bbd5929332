/*
 * Carries the input for recording a payment on one installment; MontoMoraManual defaults to 0 and
 * IdFormaPago to 1.
 */
namespace ZenvaRa.Prestamos.Shared.DTOs;

public record RegistrarPagoCuotaRequest(
    long IdCuota,
    decimal MontoPago,
    string MonedaCodigo,
    int IdCuentaBancaria,
    string ReferenciaPago,
    decimal? TasaCambioManual = null,
    decimal MontoMoraManual = 0m,
    DateTime? FechaPago = null,
    string? Observaciones = null,
    int IdFormaPago = 1,
    long? IdCuentaBancariaTesoreria = null);
