/*
 * Describes a payroll period as read back: dates, frequency, state, snapshot totals, receipt
 * count, and finance movement ids with UTC timestamps for accrual and payment.
 */
using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Movement ids and the closing and payment dates are nullable, unlike the decimal totals.
/// </summary>
public record PeriodoNominaDto(
    long              IdPeriodo,
    string            CodigoPeriodo,
    DateTime          FechaDesde,
    DateTime          FechaHasta,
    FrecuenciaPago    Frecuencia,
    decimal           SnapshotTotalBruto,
    decimal           SnapshotTotalDeducciones,
    decimal           SnapshotTotalAportesPatronales,
    decimal           SnapshotTotalNetoPagar,
    EstadoPeriodoNomina Estado,
    int?              IdMovimientoFinanzasDevengo,
    int?              IdMovimientoFinanzasPago,
    DateTime?         FechaCierreUtc,
    DateTime?         FechaPagoUtc,
    int               CantidadRecibos
);
