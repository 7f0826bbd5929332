using ZenvaRa.Caja.Shared.DTOs;

namespace ZenvaRa.Caja.Shared.Ports;

/// <summary>
/// Proveedor por defecto de movimientos (sin proveedores de otros módulos registrados).
/// </summary>
public sealed class MovimientosCajaProviderNulo : IMovimientosCajaProvider
{
    /// <summary>
    /// Always an empty list, whatever session and opening float are passed.
    /// </summary>
    public Task<List<MovimientoCajaItemDto>> ObtenerMovimientosPorSesionAsync(int idSesion, decimal fondoInicial, CancellationToken ct = default)
        => Task.FromResult(new List<MovimientoCajaItemDto>());
}
