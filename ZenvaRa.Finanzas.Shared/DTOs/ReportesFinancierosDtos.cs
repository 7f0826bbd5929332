/*
 * Immutable report records: per-account balances, grouped by the balance sheet into asset,
 * liability and equity lists.
 */
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.DTOs;

public record SaldoCuentaDto(
    int IdCuenta,
    string Nombre,
    TipoCuentaFinanciera TipoCuenta,
    decimal Saldo);

public record BalanceGeneralDto(
    List<SaldoCuentaDto> Activos,
    List<SaldoCuentaDto> Pasivos,
    List<SaldoCuentaDto> Patrimonio);
