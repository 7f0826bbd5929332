using ZenvaRa.Inventario.Shared.DTOs;
using ZenvaRa.Inventario.Shared.Entities;

namespace ZenvaRa.Inventario.Shared.Ports;

/// <summary>
/// Puerto del repositorio de inventario / pérdidas.
/// </summary>
public interface IInventarioRepository
{
    /// <summary>
    /// Results may come in any order; the service sorts them.
    /// </summary>
    Task<List<PerdidaProducto>> ObtenerPerdidasAsync(FiltroPerdidasDto filtro, CancellationToken ct = default);
    /// <summary>
    /// Returns null when no loss has the given Id; the service turns this into null or
    /// KeyNotFoundException as needed.
    /// </summary>
    Task<PerdidaProducto?> ObtenerPerdidaPorIdAsync(int id, CancellationToken ct = default);

    /// <summary>
    /// Persiste la cabecera junto a sus detalles.
    /// </summary>
    Task<PerdidaProducto> CrearPerdidaAsync(PerdidaProducto perdida, CancellationToken ct = default);

    /// <summary>
    /// Used for voiding, with the entity already updated in memory.
    /// </summary>
    Task ActualizarPerdidaAsync(PerdidaProducto perdida, CancellationToken ct = default);
    Task GuardarCambiosAsync(CancellationToken ct = default);
}
