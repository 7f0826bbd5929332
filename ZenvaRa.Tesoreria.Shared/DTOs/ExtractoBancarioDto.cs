/*
 * Immutable records for bank statement data: a statement summary with totals and matched-line
 * counts, its individual lines, and the request that imports lines into an account.
 */
using ZenvaRa.Tesoreria.Shared.Enums;

namespace ZenvaRa.Tesoreria.Shared.DTOs;

public record ExtractoBancarioDto(
    long IdExtracto,
    long IdCuenta,
    string NombreCuenta,
    DateTime FechaImportacionUtc,
    string NombreArchivo,
    DateTime FechaDesde,
    DateTime FechaHasta,
    decimal TotalCreditos,
    decimal TotalDebitos,
    int TotalLineas,
    int LineasConciliadas,
    EstadoExtracto Estado);

/// <summary>
/// IdMovimientoTesoreriaMatch is nullable, so a line can carry no linked movement; EsCredito sits
/// beside Monto as a separate direction flag.
/// </summary>
public record LineaExtractoDto(
    long IdLinea,
    long IdExtracto,
    DateTime FechaOperacion,
    string DescripcionConcepto,
    string? ReferenciaDocumento,
    decimal Monto,
    bool EsCredito,
    bool EstaConciliada,
    long? IdMovimientoTesoreriaMatch);

public record ImportarExtractoRequest(
    long IdCuenta,
    string NombreArchivo,
    IReadOnlyList<LineaExtractoImportDto> Lineas);

/// <summary>
/// Unlike LineaExtractoDto, import lines carry no ids or matching fields.
/// </summary>
public record LineaExtractoImportDto(
    DateTime FechaOperacion,
    string DescripcionConcepto,
    string? ReferenciaDocumento,
    decimal Monto,
    bool EsCredito);
