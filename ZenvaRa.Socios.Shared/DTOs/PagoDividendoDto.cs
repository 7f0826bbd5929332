/*
 * Reports the recorded result of one dividend payment to one partner: the shares held at the
 * cutoff, the gross, retained and net amounts, the source account and the payment status.
 */
using System;
using ZenvaRa.Socios.Shared.Enums;

namespace ZenvaRa.Socios.Shared.DTOs;

/// <summary>
/// IdMovimientoFinanzasRef is nullable, so a payment can exist without a linked finance movement.
/// </summary>
public record PagoDividendoDto(
    long IdPagoDividendo,
    long IdDecreto,
    long IdSocio,
    string NombreSocio,
    decimal CantidadAccionesAlCorte,
    decimal MontoBrutoDividendo,
    decimal PorcentajeRetencion,
    decimal MontoRetenidoImpuesto,
    decimal NetoPagado,
    int IdCuentaFinancieraOrigen,
    DateTime FechaPagoUtc,
    string ReferenciaPago,
    int? IdMovimientoFinanzasRef,
    EstadoPagoDividendo Estado);
