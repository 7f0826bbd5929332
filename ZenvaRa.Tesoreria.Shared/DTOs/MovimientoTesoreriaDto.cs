/*
 * Positional record holding one movement's account, amount, currency and conciliation fields,
 * where the nullable members stay null until a conciliation date, statement line or finance
 * reference applies.
 */
using System;
using ZenvaRa.Tesoreria.Shared.Enums;

namespace ZenvaRa.Tesoreria.Shared.DTOs;

/// <summary>
/// IdMovimientoFinanzasRef is an int? while the other ids are long, so it cannot hold ids beyond
/// the int range.
/// </summary>
public record MovimientoTesoreriaDto(
    long IdMovimientoTesoreria,
    long IdCuenta,
    string NombreCuenta,
    DateTime FechaOperacion,
    TipoMovimientoTesoreria Tipo,
    decimal Monto,
    string Moneda,
    decimal TasaCambio,
    decimal MontoBase,
    string ReferenciaBancaria,
    string BeneficiarioOrdenante,
    string Concepto,
    int? IdMovimientoFinanzasRef,
    bool EstaConciliado,
    DateTime? FechaConciliacion,
    long? IdLineaExtractoRef,
    string IdUsuario);
