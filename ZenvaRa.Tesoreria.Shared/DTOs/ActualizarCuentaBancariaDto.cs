using ZenvaRa.Tesoreria.Shared.Enums;

namespace ZenvaRa.Tesoreria.Shared.DTOs;

// No incluye IdCuentaFinanciera ni IdEmpresa
public record ActualizarCuentaBancariaDto(
    string           Banco,
    TipoCuentaBancaria TipoCuenta,
    string           NumeroCuenta,
    string           Titular,
    bool             PermiteSobregiro,
    decimal          LimiteSobregiro,
    bool             Activo,
    string           MonedaCodigo);
