/*
 * Carries depreciation categories between layers. The full record mirrors the category entity,
 * including its identifier and active flag. The creation record has the same fields minus those
 * two.
 */
using ZenvaRa.ActivosFijos.Shared.Enums;

namespace ZenvaRa.ActivosFijos.Shared.DTOs;

public record CategoriaActivoFijoDto(
    long IdCategoria, 
    Guid? IdEmpresa, 
    string Nombre, 
    MetodoDepreciacion MetodoDepreciacion, 
    int VidaUtilMeses, 
    decimal PorcentajeDepreciacionAnual, 
    bool Activo,
    int IdCuentaFinancieraActivo,
    int IdCuentaFinancieraDeprecGasto,
    int IdCuentaFinancieraDeprecAcum,
    int IdCuentaFinancieraPerdidaBaja,
    int IdCuentaFinancieraGananciaVenta,
    int IdCuentaFinancieraPerdidaVenta);

/// <summary>
/// Has no IdCategoria or Activo, so code building a category from it cannot take the key or active
/// flag from the caller.
/// </summary>
public record CrearCategoriaActivoDto(
    Guid? IdEmpresa,
    string Nombre,
    MetodoDepreciacion MetodoDepreciacion,
    int VidaUtilMeses,
    decimal PorcentajeDepreciacionAnual,
    int IdCuentaFinancieraActivo,
    int IdCuentaFinancieraDeprecGasto,
    int IdCuentaFinancieraDeprecAcum,
    int IdCuentaFinancieraPerdidaBaja,
    int IdCuentaFinancieraGananciaVenta,
    int IdCuentaFinancieraPerdidaVenta);
