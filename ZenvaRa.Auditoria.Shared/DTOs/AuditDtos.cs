/*
 * Defines two immutable records for audit data: one carries a single audit log entry with actor,
 * origin, changed values as JSON and hash and signature strings; the other bundles optional query
 * criteria with paging values.
 */
using System;
using ZenvaRa.Auditoria.Shared.Enums;

namespace ZenvaRa.Auditoria.Shared.DTOs
{
    /// <summary>
    /// Positional record, so all twenty values are set through the constructor and equality
    /// compares every one of them.
    /// </summary>
    public record AuditLogDto(
        long IdLog,
        Guid? IdEmpresa,
        DateTime FechaHoraUtc,
        string IdUsuario,
        string? NombreUsuario,
        string? RolUsuario,
        string MachineHwid,
        OrigenTransaccion OrigenTransaccion,
        string ModuloOrigen,
        TipoAccionAuditoria TipoAccion,
        NivelSeveridad NivelSeveridad,
        string? EntidadAfectada,
        string? ClavePrimariaEntidad,
        string? ValoresAnterioresJson,
        string? ValoresNuevosJson,
        string? MotivoJustificacion,
        string? MetadatosAdicionalesJson,
        string HashPrevio,
        string HashActual,
        string FirmaHwid
    );

    /// <summary>
    /// Every parameter has a default, so an empty constructor call gives page 1 with 50 rows;
    /// callers can name only the criteria they need, for example Severidad: x, Pagina: 3.
    /// </summary>
    public record ConsultaAuditoriaFilter(
        Guid? IdEmpresa = null,
        DateTime? DesdeUtc = null,
        DateTime? HastaUtc = null,
        string? ModuloOrigen = null,
        TipoAccionAuditoria? TipoAccion = null,
        NivelSeveridad? Severidad = null,
        string? IdUsuario = null,
        string? EntidadAfectada = null,
        string? ClavePrimariaEntidad = null,
        int Pagina = 1,
        int TamanoPagina = 50,
        string? NombreUsuario = null
    );
}
