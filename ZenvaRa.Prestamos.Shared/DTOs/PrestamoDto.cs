/*
 * Carries one loan's amounts, repayment settings, status, linked financial account ids and
 * installment schedule as an immutable positional record, with payments optional.
 */
using ZenvaRa.Prestamos.Shared.Enums;

namespace ZenvaRa.Prestamos.Shared.DTOs;

/// <summary>
/// Pagos is the only parameter with a default, so callers may omit it and leave it null, while
/// Cuotas must be passed explicitly.
/// </summary>
public record PrestamoDto(
    long IdPrestamo,
    Guid? IdEmpresa,
    long? IdTercero,
    string? NombreContraparteExterno,
    decimal MontoPrincipal,
    decimal SaldoCapitalPendiente,
    decimal TotalInteresesPagados,
    decimal TotalMoraPagada,
    string? MonedaCodigo,
    decimal TasaInteresPorcentual,
    PeriodicidadCuota Periodicidad,
    int CantidadCuotasTotal,
    int CuotasPagadas,
    DateTime FechaDesembolsoUtc,
    DateTime FechaPrimerVencimiento,
    EstadoPrestamo Estado,
    int? IdMovimientoFinanzasDesembolso,
    int IdCuentaFinancieraPrincipal,
    int IdCuentaFinancieraIntereses,
    int IdCuentaFinancieraMora,
    int IdCuentaFinancieraBanco,
    string? Observaciones,
    DateTime FechaCreacionUtc,
    IReadOnlyList<CuotaAmortizacionDto> Cuotas,
    IReadOnlyList<PagoCuotaDto>? Pagos = null
);
