/*
 * Carries what is needed to pay one partner's dividend under one decree; the retention percentage,
 * payment reference and date are optional and default to zero, an empty string and null.
 */
using System;

namespace ZenvaRa.Socios.Shared.DTOs;

public record PagarDividendoRequest(
    long IdDecreto,
    long IdSocio,
    int IdCuentaFinancieraOrigen,
    decimal PorcentajeRetencion = 0m,
    string ReferenciaPago = "",
    DateTime? Fecha = null);
