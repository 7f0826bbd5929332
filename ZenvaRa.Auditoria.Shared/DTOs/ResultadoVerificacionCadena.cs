/*
 * Holds a chain check's outcome, the count checked, and optionally the first corrupt record.
 */
namespace ZenvaRa.Auditoria.Shared.DTOs;

public record ResultadoVerificacionCadena(
    bool EsValida,
    long TotalRegistrosVerificados,
    long? IdPrimerRegistroCorrupto = null,
    string? DetalleError = null
);
