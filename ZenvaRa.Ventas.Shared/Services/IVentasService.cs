using ZenvaRa.Ventas.Shared.DTOs;
using ZenvaRa.Ventas.Shared.Entities;

namespace ZenvaRa.Ventas.Shared.Services;

/// <summary>
/// Sales workflows; each returns the id of the record it creates.
/// </summary>
public interface IVentasService
{
    /// <summary>
    /// Proceso de negocio unificado de Venta:
    /// 1. Calcula Impuestos Multi-Vertical y Descuentos.
    /// 2. Descuenta Stock del Act.
    /// 3. Inyecta contabilidad hacia Costo de Venta (+1) y MovCaja (+2).
    /// </summary>
    Task<long> EmitirVentaAsync(EmitirVentaDTO dto, CancellationToken ct = default);
    
    /// <summary>
    /// Lógica de Cotización: No toca stock, ni finanzas, pero calcula snapshots de precios e impuestos
    /// </summary>
    Task<long> CrearCotizacionAsync(RegistrarCotizacionVentaDTO dto, CancellationToken ct = default);
    
    /// <summary>
    /// Convertir una Cotización a Ticket de Venta (Factura o Ticket Contado).
    /// </summary>
    Task<long> ConvertirCotizacionAVentaAsync(long idCotizacion, EmitirVentaDTO dto, CancellationToken ct = default);
    
    /// <summary>
    /// Abonar a una cuenta por cobrar de Venta (+4), reduciendo el MontoPendiente de la venta hasta pagarla.
    /// Ej. Cliente manda plata por Zelle en transacción de Venta + 3 días.
    /// </summary>
    Task RegistrarAbonoClienteAsync(long idVenta, RegistrarAbonoClienteDTO dto, CancellationToken ct = default);

    /// <summary>
    /// Devolución/Anulación Parcial (-1 y -3):
    /// Reversa de Stock (+3), Reverso de Costo de Venta y Reverso de Caja si reciben la plata de vuelta.
    /// </summary>
    Task<long> RegistrarDevolucionAsync(RegistrarDevolucionVentaDTO dto, CancellationToken ct = default);

    /// <summary>
    /// Anulación Total porque el Ticket se rompió a los 5 minutos y digitaron caca
    /// </summary>
    Task AnularVentaAsync(long idVenta, string motivo, CancellationToken ct = default);

    /// <summary>
    /// Búsqueda y paginación de Ventas históricas (Médico, Servicios o Comercial).
    /// </summary>
    Task<ResultadoPaginadoVentasDTO> BuscarVentasAsync(FiltroVentasDTO filtro, CancellationToken ct = default);
}
