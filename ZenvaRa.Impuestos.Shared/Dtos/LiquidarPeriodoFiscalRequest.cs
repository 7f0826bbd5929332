/*
 * Immutable positional record bundling the inputs for settling one fiscal period: company, period,
 * tax type, the four tax totals, certificate number, six account ids and a user id.
 */
using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Dtos;

/// <summary>
/// Unlike DeclaracionFiscalDto, it carries no balance, presentation date or status fields.
/// </summary>
public record LiquidarPeriodoFiscalRequest(
    Guid IdEmpresa,
    DateTime PeriodoFecha,
    TipoImpuestoDeclaracion TipoImpuesto,
    int? Quincena,
    decimal DebitoFiscalTotal,
    decimal CreditoFiscalTotal,
    decimal RemanenteCreditoPeriodoAnterior,
    decimal RetencionesSoportadasPeriodo,
    string NumeroCertificadoDeclaracion,
    int IdCuentaPasivoDebitoFiscal,
    int IdCuentaActivoCreditoFiscal,
    int IdCuentaActivoRemanenteAnterior,
    int IdCuentaActivoRetencionesSoportadas,
    int IdCuentaPasivoImpuestoPorPagarOBanco,
    int IdCuentaActivoRemanenteSiguiente,
    long IdUsuario);
