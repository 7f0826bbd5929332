/*
 * Defines the data for one audit event, with most context optional, and a page of results whose
 * page counts derive from the total and the page size.
 */
using System;
using System.Collections.Generic;
using ZenvaRa.Auditoria.Shared.Enums;

namespace ZenvaRa.Auditoria.Shared.DTOs;

public record EventoAuditoriaDto(
    string ModuloOrigen,
    TipoAccionAuditoria TipoAccion,
    string EntidadAfectada,
    string ClavePrimariaEntidad,
    NivelSeveridad? Severidad = null,
    string? ValoresAnterioresJson = null,
    string? ValoresNuevosJson = null,
    string? MotivoJustificacion = null,
    string? MetadatosAdicionalesJson = null,
    Guid? IdEmpresa = null,
    string? IdUsuario = null,
    string? NombreUsuario = null,
    string? RolUsuario = null,
    string? MachineHwid = null,
    OrigenTransaccion? OrigenTransaccion = null
);

public record PagedResult<T>(
    IReadOnlyList<T> Items,
    int TotalItems,
    int Pagina,
    int TamanoPagina
)
{
    /// <summary>
    /// Rounds up: 25 items at size 10 give 3 pages; a size of zero or below gives 0, avoiding
    /// division by zero.
    /// </summary>
    public int TotalPaginas => TamanoPagina > 0 ? (int)Math.Ceiling(TotalItems / (double)TamanoPagina) : 0;
    public bool TienePaginaAnterior => Pagina > 1;
    public bool TienePaginaSiguiente => Pagina < TotalPaginas;
}
