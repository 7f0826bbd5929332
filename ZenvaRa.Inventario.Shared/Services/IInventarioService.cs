using ZenvaRa.Inventario.Shared.DTOs;

namespace ZenvaRa.Inventario.Shared.Services;

/// <summary>
/// Contrato oficial del módulo de inventario / registro contable de pérdidas.
/// </summary>
public interface IInventarioService
{
    Task<List<PerdidaDto>> ObtenerPerdidasAsync(FiltroPerdidasDto filtro, CancellationToken ct = default);
    /// <summary>
    /// Returns null, rather than throwing, for an unknown Id.
    /// </summary>
    Task<PerdidaDto?> ObtenerPerdidaPorIdAsync(int id, CancellationToken ct = default);
    Task<PerdidaDto> RegistrarPerdidaAsync(RegistrarPerdidaDto dto, CancellationToken ct = default);
    /// <summary>
    /// Throws KeyNotFoundException when the Id does not exist.
    /// </summary>
    Task<PerdidaDto> AnularPerdidaAsync(int id, CancellationToken ct = default);
}
