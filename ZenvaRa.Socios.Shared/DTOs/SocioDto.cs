/*
 * Describes one partner as an immutable record: share count, participation percentage, voting
 * right, active flag and contact details.
 */
using System;

namespace ZenvaRa.Socios.Shared.DTOs;

/// <summary>
/// IdEmpresa, IdentificacionFiscal, Email, Telefono and Direccion are nullable, so consumers must
/// handle their absence.
/// </summary>
public record SocioDto(
    long IdSocio,
    Guid? IdEmpresa,
    string? IdentificacionFiscal,
    string NombreCompleto,
    decimal CantidadAcciones,
    decimal PorcentajeParticipacion,
    bool TieneDerechoVoto,
    string? Email,
    string? Telefono,
    string? Direccion,
    bool Activo,
    DateTime FechaCreacionUtc);
