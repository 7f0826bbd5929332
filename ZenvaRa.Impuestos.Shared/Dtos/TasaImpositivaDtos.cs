/*
 * Immutable records carry tax rate data in three shapes: one to read a rate, one to create it and
 * one to update it.
 */
using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Dtos;

public record TasaImpositivaDto(
    long IdTasa,
    Guid IdEmpresa,
    string Codigo,
    string Descripcion,
    decimal Porcentaje,
    TipoTasaImpositiva Tipo,
    bool EsRetencion,
    int? IdCuentaFinancieraPasivo,
    int? IdCuentaFinancieraCredito,
    bool Activo);

/// <summary>
/// Has no IdTasa or Activo but adds IdUsuario.
/// </summary>
public record CrearTasaImpositivaRequest(
    Guid IdEmpresa,
    string Codigo,
    string Descripcion,
    decimal Porcentaje,
    TipoTasaImpositiva Tipo,
    bool EsRetencion,
    int? IdCuentaFinancieraPasivo,
    int? IdCuentaFinancieraCredito,
    long IdUsuario);

/// <summary>
/// Omits company, code, type and withholding flag, and carries no user id.
/// </summary>
public record ActualizarTasaImpositivaRequest(
    long IdTasa,
    string Descripcion,
    decimal Porcentaje,
    int? IdCuentaFinancieraPasivo,
    int? IdCuentaFinancieraCredito,
    bool Activo);
