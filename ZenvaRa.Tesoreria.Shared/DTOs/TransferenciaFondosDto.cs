/*
 * Positional record describing a transfer between two accounts; every parameter after Monto has a
 * default, so callers may pass only origin, destination and amount.
 */
using System;

namespace ZenvaRa.Tesoreria.Shared.DTOs;

public record TransferenciaFondosDto(
    long IdCuentaOrigen,
    long IdCuentaDestino,
    decimal Monto,
    decimal ComisionBancaria = 0,
    int? IdCuentaGastoComision = null,
    string Referencia = "",
    string Concepto = "Transferencia de fondos entre cuentas propias",
    DateTime? Fecha = null,
    decimal? TasaCambioManual = null,
    decimal? MontoDestino = null);
