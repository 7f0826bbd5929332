/*
 * Immutable positional record holding one declaration's period, tax type, debit, credit, carryover
 * and withholding totals, both resulting balances, filing data and status.
 */
using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Dtos;

/// <summary>
/// Quincena and IdMovimientoFinanzasRef are nullable, so consumers must handle their absence.
/// </summary>
public record DeclaracionFiscalDto(
    long IdDeclaracion,
    Guid IdEmpresa,
    DateTime PeriodoFecha,
    TipoImpuestoDeclaracion TipoImpuesto,
    int? Quincena,
    decimal DebitoFiscalTotal,
    decimal CreditoFiscalTotal,
    decimal RemanenteCreditoPeriodoAnterior,
    decimal RetencionesSoportadasPeriodo,
    decimal SaldoAPagar,
    decimal SaldoAFavorSiguientePeriodo,
    DateTime FechaPresentacion,
    string NumeroCertificadoDeclaracion,
    int? IdMovimientoFinanzasRef,
    EstadoDeclaracionFiscal Estado);
