using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using OBBETIX.StoreLogic.DTOs.Ventas;

namespace OBBETIX.StoreLogic.Services.Comercial;

/// <summary>
/// Consultas locales del historial y gestion de ventas del POS.
/// Queries locales (sin API) retornando DTOs para la UI.
/// </summary>
public interface IVentaService
{
    /// <summary>Busca y filtra ventas con paginacion y totales dinamicos.</summary>
    Task<VerVentasResultadoDTO> BuscarVentasAsync(VerVentasFiltroDTO filtro, CancellationToken cancellationToken = default);

    /// <summary>Obtiene el detalle de productos de una venta especifica.</summary>
    Task<List<VerVentasDetalleProductoDTO>> ObtenerDetalleProductosAsync(int idVenta, CancellationToken cancellationToken = default);

    /// <summary>Obtiene el historial financiero de cobros y abonos de una venta.</summary>
    Task<List<VerVentasDetalleCobroDTO>> ObtenerCobrosVentaAsync(int idVenta, CancellationToken cancellationToken = default);

    /// <summary>
    /// Anula una venta:
    /// 1. Marca el encabezado VENTA como ANULADA.
    /// 2. Reintegra el stock a los productos originales de los detalles.
    /// 3. Registra el movimiento financiero de reversion y actualiza saldos.
    /// </summary>
    Task AnularVentaAsync(int idVenta, string motivo, CancellationToken cancellationToken = default);

    /// <summary>Genera el archivo PDF del comprobante de venta en memoria.</summary>
    Task<byte[]> ExportarVentaPdfAsync(int idVenta, CancellationToken cancellationToken = default);
}
