/*
 * Declares the async data operations for sales. These cover customers, and sales with their detail
 * lines and voucher numbering. They also cover credit sales and their payment status, per-sale
 * discounts and extensions, document types, sales quotations, and customers with sales on hold.
 */
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Logistica;

namespace OBBETIX.Desktop.Services.Comercial;

public interface IComercialCrudService
{
    // ─── CLIENTES ───
    Task<List<Cliente>> GetClientesAsync();
    Task<Cliente?> GetClienteByIdAsync(int idCliente);
    Task UpsertClienteAsync(Cliente cliente);
    Task<bool> DeleteClienteAsync(int idCliente);

    // ─── VENTAS ───
    Task<List<Venta>> GetVentasAsync();
    Task<Venta?> GetVentaByIdAsync(int idVenta);
    Task<int> CrearVentaAsync(Venta venta, List<DetalleVenta> detalles);
    Task<bool> AnularVentaAsync(int idVenta);
    /// <summary>
    /// Takes the document type as text and returns the generated number as text.
    /// </summary>
    Task<string> GenerarConsecutivoComprobanteAsync(string tipoDocumento);

    // ─── CREDITOS ───
    /// <summary>
    /// Lista ventas a crédito pendientes o con pagos parciales.
    /// </summary>
    Task<List<Venta>> GetVentasCreditoPendientesAsync();

    /// <summary>
    /// Recalcula el estado de pago de una venta.
    /// </summary>
    Task RecalcularEstadoPagoVentaAsync(int idVenta);

    // ─── DESCUENTOS Y PRÓRROGAS EN VENTAS ───
    Task<DescuentoAdicional?> GetDescuentoVentaAsync(int idVenta);
    Task AplicarDescuentoVentaAsync(DescuentoAdicional descuento);
    /// <summary>
    /// Reverts by discount id, while GetDescuentoVentaAsync looks up by sale id and returns at most
    /// one discount.
    /// </summary>
    Task RevertirDescuentoVentaAsync(int idDescuento);
    Task<List<Prorroga>> GetProrrogasVentaAsync(int idVenta);
    Task AplicarProrrogaVentaAsync(Prorroga prorroga);

    // ─── TIPOS DE DOCUMENTO ───
    Task<List<TipoDocumento>> GetTiposDocumentoAsync();
    Task<TipoDocumento?> GetTipoDocumentoByIdAsync(int idTipoDocumento);
    /// <summary>
    /// Unlike UpsertClienteAsync, which returns a plain Task, this returns the TipoDocumento.
    /// </summary>
    Task<TipoDocumento> UpsertTipoDocumentoAsync(TipoDocumento tipoDocumento);
    Task<bool> DeleteTipoDocumentoAsync(int idTipoDocumento);

    // ─── COTIZACIONES DE VENTA ───
    Task<int> GuardarCotizacionVentaAsync(CotizacionVenta cotizacion, List<DetalleCotizacionVenta> detalles);
    /// <summary>
    /// Each filter is optional and null by default, except estado, which defaults to "PENDIENTE".
    /// </summary>
    Task<List<CotizacionVenta>> GetCotizacionesVentaAsync(int? idUsuario = null, int? idCliente = null, DateTime? fechaInicio = null, DateTime? fechaFin = null, string? estado = "PENDIENTE");
    Task<CotizacionVenta?> GetCotizacionVentaByIdAsync(int idCotizacion);
    /// <summary>
    /// Takes both the quotation id and the sale id.
    /// </summary>
    Task<bool> CompletarCotizacionVentaAsync(int idCotizacion, int idVenta);
    Task<bool> AnularCotizacionVentaAsync(int idCotizacion);

    // ─── VENTAS EN ESPERA ───
    Task<List<Cliente>> GetClientesConVentasEnEsperaAsync(string? textoBusqueda = null);
}
