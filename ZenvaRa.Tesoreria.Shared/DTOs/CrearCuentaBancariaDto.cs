/*
 * Immutable positional record that carries the fields given when a bank account is created; unlike
 * the update record, it holds the company and financial-account identifiers but no active flag.
 */
using ZenvaRa.Tesoreria.Shared.Enums;

namespace ZenvaRa.Tesoreria.Shared.DTOs;

public record CrearCuentaBancariaDto(
    Guid?            IdEmpresa,
    string           Banco,
    TipoCuentaBancaria TipoCuenta,
    string           NumeroCuenta,
    string           Titular,
    string           MonedaCodigo,
    bool             PermiteSobregiro,
    decimal          LimiteSobregiro,
    int              IdCuentaFinanciera);
