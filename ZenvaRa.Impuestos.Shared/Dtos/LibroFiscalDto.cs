/*
 * Positional records for a fiscal book of one company and period: a header with totals and a flag
 * choosing sales or purchases, plus a list of row records.
 */
using System;
using System.Collections.Generic;

namespace ZenvaRa.Impuestos.Shared.Dtos;

/// <summary>
/// Totals are plain values, and nothing here keeps them equal to the sums of the rows.
/// </summary>
public record LibroFiscalDto(
    Guid IdEmpresa,
    DateTime PeriodoFecha,
    bool EsLibroVentas,
    decimal TotalVentasOCompras,
    decimal TotalExento,
    decimal TotalBaseImponible,
    decimal TotalIva,
    decimal TotalIvaRetenido,
    List<RenglonLibroFiscalDto> Renglones);

/// <summary>
/// Only the withholding certificate number is nullable; every other row field is required.
/// </summary>
public record RenglonLibroFiscalDto(
    long IdRegistro,
    int NumeroOperacion,
    DateTime FechaDocumento,
    string RifTercero,
    string NombreTercero,
    string NumeroFactura,
    string NumeroControl,
    string TipoDocumento,
    decimal TotalDocumento,
    decimal MontoExento,
    decimal BaseImponible,
    decimal PorcentajeAlicuota,
    decimal MontoIva,
    decimal IvaRetenido,
    string? NumeroComprobanteRetencion);
