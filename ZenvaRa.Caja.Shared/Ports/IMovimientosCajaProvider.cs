using ZenvaRa.Caja.Shared.DTOs;

namespace ZenvaRa.Caja.Shared.Ports;

/// <summary>
/// Proveedor de líneas de movimientos contables para Cierre de Caja.
/// </summary>
public interface IMovimientosCajaProvider
{
    /// <summary>
    /// Receives the opening float so the provider can seed running balances.
    /// </summary>
    Task<List<MovimientoCajaItemDto>> ObtenerMovimientosPorSesionAsync(int idSesion, decimal fondoInicial, CancellationToken ct = default);
}
