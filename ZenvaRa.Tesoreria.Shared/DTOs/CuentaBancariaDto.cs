/*
 * Immutable positional record that returns a bank account as read. It adds the long account id,
 * active flag, computed balance and UTC creation time to the creation fields.
 */
using ZenvaRa.Tesoreria.Shared.Enums;

namespace ZenvaRa.Tesoreria.Shared.DTOs;

public record CuentaBancariaDto(
    long             IdCuenta,
    Guid?            IdEmpresa,
    string           Banco,
    TipoCuentaBancaria TipoCuenta,
    string           NumeroCuenta,
    string           Titular,
    string           MonedaCodigo,
    bool             PermiteSobregiro,
    decimal          LimiteSobregiro,
    int              IdCuentaFinanciera,
    bool             Activo,
    decimal          SaldoCalculado,
    DateTime         FechaCreacionUtc);
