/*
 * Requests archiving up to a UTC cutoff, optionally limited by company and destination path.
 */
using System;

namespace ZenvaRa.Auditoria.Shared.DTOs;

public record SolicitudArchivadoDto(
    DateTime FechaCorteUtc,
    Guid? IdEmpresa = null,
    string? RutaArchivoDestino = null
);
