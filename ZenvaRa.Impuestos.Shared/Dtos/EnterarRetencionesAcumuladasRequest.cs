/*
 * Positional record carrying company, period, withholding type, liability and bank account ids, an
 * optional bank reference and a user id.
 */
using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Dtos;

public record EnterarRetencionesAcumuladasRequest(
    Guid IdEmpresa,
    DateTime PeriodoFecha,
    TipoRetencionFiscal TipoRetencion,
    int IdCuentaPasivoRetenciones,
    int IdCuentaBancariaTesoreria,
    string? ReferenciaBancaria,
    long IdUsuario);
