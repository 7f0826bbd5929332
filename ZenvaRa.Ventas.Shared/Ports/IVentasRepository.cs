using ZenvaRa.Ventas.Shared.DTOs;
using ZenvaRa.Ventas.Shared.Entities;

namespace ZenvaRa.Ventas.Shared.Ports;

/// <summary>
/// Persistence port for sales, quotes and returns.
/// </summary>
public interface IVentasRepository
{
    // Búsquedas con filtros complejos
    Task<ResultadoPaginadoVentasDTO> BuscarVentasAsync(FiltroVentasDTO filtro, CancellationToken ct = default);
    
    // Buscar Venta completa (Cabecera + Detalles)
    Task<Venta?> ObtenerVentaPorIdAsync(long idVenta, CancellationToken ct = default);
    
    // Guardar una nueva Venta y sus Detalles (dentro de una transacción si es posible, o EF Core Include)
    Task<Venta> CrearVentaAsync(Venta venta, CancellationToken ct = default);
    
    // Actualizar Venta existente (necesario para anular o ajustar devoluciones/pagos)
    Task ActualizarVentaAsync(Venta venta, CancellationToken ct = default);

    // Cotizaciones
    Task<List<CotizacionVenta>> ObtenerCotizacionesAsync(long idEmpresa, CancellationToken ct = default);
    Task<CotizacionVenta?> ObtenerCotizacionPorIdAsync(long idCotizacion, CancellationToken ct = default);
    Task<CotizacionVenta> CrearCotizacionAsync(CotizacionVenta cotizacion, CancellationToken ct = default);
    Task ActualizarCotizacionAsync(CotizacionVenta cotizacion, CancellationToken ct = default);
    
    // Devoluciones
    Task<DevolucionVenta> CrearDevolucionAsync(DevolucionVenta devolucion, CancellationToken ct = default);
    
    // Consultas On-Demand de Detalle
    Task<List<VerVentasDetalleProductoDTO>> ObtenerDetalleProductosAsync(long idVenta, CancellationToken ct = default);
    /// <summary>
    /// On-demand detail queries keep the paged list light.
    /// </summary>
    Task<List<VerVentasDetalleCobroDTO>> ObtenerCobrosVentaAsync(long idVenta, CancellationToken ct = default);
    Task<List<VerVentasDetalleDevolucionDTO>> ObtenerDevolucionesVentaAsync(long idVenta, CancellationToken ct = default);
    
    // Commit final
    Task GuardarCambiosAsync(CancellationToken ct = default);
}
