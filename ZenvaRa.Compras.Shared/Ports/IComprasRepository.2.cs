using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvaRa.Compras.Shared.Ports;

 // <summary>
 // Contrato abstracto de operaciones escriturales de la base. Delega la concurrencia a la transacción externa
 // de compras mediante el método consolidado GuardarCambiosAsync.
 // </summary>
public interface IComprasRepository
{
    // --- COMPRAS / FACTURAS RECIBIDAS ---
    Task<ResultadoPaginadoComprasDTO> BuscarComprasAsync(FiltroComprasDTO filtro, CancellationToken ct = default);
    /// <summary>
    /// Returns null when no purchase has the given id.
    /// </summary>
    Task<Compra?> ObtenerCompraPorIdAsync(long idCompra, CancellationToken ct = default);
    /// <summary>
    /// Writes may stay pending until GuardarCambiosAsync commits them together.
    /// </summary>
    Task<Compra> CrearCompraAsync(Compra compra, CancellationToken ct = default);
    Task ActualizarCompraAsync(Compra compra, CancellationToken ct = default);

    // --- ÓRDENES DE COMPRA PRELIMINARES ---
    Task<List<OrdenCompra>> ObtenerOrdenesAsync(long idEmpresa, CancellationToken ct = default);
    /// <summary>
    /// Returns null when no order has the given id.
    /// </summary>
    Task<OrdenCompra?> ObtenerOrdenPorIdAsync(long idOrden, CancellationToken ct = default);
    Task<OrdenCompra> CrearOrdenAsync(OrdenCompra orden, CancellationToken ct = default);
    Task ActualizarOrdenAsync(OrdenCompra orden, CancellationToken ct = default);

    // --- DEVOLUCIONES DE COMPRAS ---
    Task<DevolucionCompra> CrearDevolucionAsync(DevolucionCompra devolucion, CancellationToken ct = default);

    // --- LECTURAS (READ-ONLY) PARA LA VISTA / MODAL ---
    Task<List<VerComprasDetalleProductoDTO>> ObtenerDetalleProductosAsync(long idCompra, CancellationToken ct = default);
    Task<List<VerComprasDetalleCostoDTO>> ObtenerCostosCompraAsync(long idCompra, CancellationToken ct = default);
    Task<List<VerComprasDetallePagoDTO>> ObtenerPagosCompraAsync(long idCompra, CancellationToken ct = default);
    Task<List<VerComprasDetalleDevolucionDTO>> ObtenerDevolucionesCompraAsync(long idCompra, CancellationToken ct = default);

    // --- TRX GLOBAL ---
    Task GuardarCambiosAsync(CancellationToken ct = default);
}
