/*
 * Persistence port for purchases, orders and returns: the Crear methods store a new aggregate and
 * return a long, the Obtener methods may return null, which ComprasService treats as not found,
 * and the Actualizar methods write back an entity the service has changed, including lines or
 * payments it appended in memory.
 */
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.Ports;

/// <summary>
/// Puerto de salida hexagonal para persistencia del motor de compras.
/// </summary>
public interface IComprasRepository
{
    // COMPRAS
    Task<long> CrearCompraAsync(Compra compra, CancellationToken ct = default);
    Task<Compra?> ObtenerCompraPorIdAsync(long idCompra, CancellationToken ct = default);
    /// <summary>
    /// Filtering and paging belong to the implementation; the service passes the filter through
    /// unchanged.
    /// </summary>
    Task<ResultadoPaginadoComprasDTO> BuscarComprasAsync(FiltroComprasDTO filtro, CancellationToken ct = default);
    Task ActualizarCompraAsync(Compra compra, CancellationToken ct = default);

    // ÓRDENES DE COMPRA
    Task<long> CrearOrdenAsync(OrdenCompra orden, CancellationToken ct = default);
    Task<OrdenCompra?> ObtenerOrdenPorIdAsync(long idOrden, CancellationToken ct = default);
    Task ActualizarOrdenAsync(OrdenCompra orden, CancellationToken ct = default);

    // DEVOLUCIONES
    Task<long> CrearDevolucionAsync(DevolucionCompra devolucion, CancellationToken ct = default);
    Task<DevolucionCompra?> ObtenerDevolucionPorIdAsync(long idDevolucion, CancellationToken ct = default);
}
