/*
 * Catalog maintenance operations offered to hosts, keyed by repository id. MoverAsync reports
 * through its bool whether a reorder happened, so a move past either end of the list returns false
 * and does not throw.
 */
using ZenvaRa.Moneda.Shared.DTOs;

namespace ZenvaRa.Moneda.Shared.Services;

public interface IMonedaCrudService
{
    Task<List<MonedaDto>> ObtenerAsync(CancellationToken ct = default);
    Task<MonedaDto> CrearAsync(CrearMonedaDto dto, CancellationToken ct = default);
    Task<MonedaDto> ActualizarAsync(int idMoneda, ActualizarMonedaDto dto, CancellationToken ct = default);
    Task EstablecerMonedaBaseAsync(int idMoneda, CancellationToken ct = default);
    Task ActualizarTasaCambioAsync(int idMoneda, decimal nuevaTasa, CancellationToken ct = default);
    Task EliminarAsync(int idMoneda, CancellationToken ct = default);
    Task CambiarEstadoAsync(int idMoneda, bool activo, CancellationToken ct = default);
    Task<bool> MoverAsync(int idMoneda, bool subir, CancellationToken ct = default);
}
