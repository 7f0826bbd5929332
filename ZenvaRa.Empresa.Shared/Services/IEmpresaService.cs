/*
 * Contract for the company settings and country catalogue operations, returning DTOs.
 * EmpresaService signals bad input with ArgumentException, a duplicate ISO code with
 * InvalidOperationException and an unknown id with KeyNotFoundException.
 */
using ZenvaRa.Empresa.Shared.DTOs;

namespace ZenvaRa.Empresa.Shared.Services;

public interface IEmpresaService
{
    Task<EmpresaDto> ObtenerEmpresaAsync(CancellationToken ct = default);
    Task<EmpresaDto> ActualizarEmpresaAsync(ActualizarEmpresaDto dto, CancellationToken ct = default);

    Task<List<PaisDto>> ObtenerPaisesAsync(CancellationToken ct = default);
    Task<PaisDto>       CrearPaisAsync(CrearPaisDto dto, CancellationToken ct = default);
    Task<PaisDto>       ActualizarPaisAsync(int id, CrearPaisDto dto, CancellationToken ct = default);
    Task                EliminarPaisAsync(int id, CancellationToken ct = default);
}
