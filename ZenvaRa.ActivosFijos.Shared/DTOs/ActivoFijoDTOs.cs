/*
 * Immutable records that carry a fixed-asset registration request and a depreciation-close preview
 * with its per-asset lines; they hold data only and compute nothing.
 */
using ZenvaRa.ActivosFijos.Shared.Enums;
using System;
using System.Collections.Generic;

namespace ZenvaRa.ActivosFijos.Shared.DTOs;

/// <summary>
/// Ubicacion and CustodioResponsable default to null and may be omitted; IdEmpresa and
/// MesesVidaUtilPersonalizado accept null but must still be passed.
/// </summary>
public record RegistrarActivoFijoRequest(
    Guid? IdEmpresa,
    string CodigoPlacaSerial,
    string Descripcion,
    string MarcaModelo,
    long IdCategoria,
    DateTime FechaAdquisicion,
    decimal CostoAdquisicion,
    decimal ValorResidualEstimado,
    string MonedaCodigo,
    int? MesesVidaUtilPersonalizado,
    CondicionCompra CondicionCompra,
    int IdCuentaOrigenPago,
    string? Ubicacion = null,
    string? CustodioResponsable = null
);

/// <summary>
/// Nothing here links NuevoValorEnLibros to ValorEnLibrosPrevio and CuotaDepreciacionMes; whoever
/// builds the record sets each value.
/// </summary>
public record LineaDepreciacionLoteDto(
    long IdActivo,
    string CodigoPlacaSerial,
    string Descripcion,
    string Categoria,
    decimal CostoAdquisicion,
    decimal DepreciacionPrevia,
    decimal ValorEnLibrosPrevio,
    decimal CuotaDepreciacionMes,
    decimal NuevoValorEnLibros,
    int IdCuentaGasto,
    int IdCuentaDeprecAcum
);

/// <summary>
/// The totals are stored separately and are not recomputed from Lineas.
/// </summary>
public record PrevisualizacionCierreDepreciacionDto(
    DateTime PeriodoFecha,
    int TotalActivosADepreciar,
    decimal TotalMontoDepreciacion,
    IReadOnlyList<LineaDepreciacionLoteDto> Lineas
);
