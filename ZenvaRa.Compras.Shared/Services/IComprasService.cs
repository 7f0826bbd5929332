using ZenvaRa.Compras.Shared.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvaRa.Compras.Shared.Services;

 // <summary>
 // API transaccional de alto nivel encargada de procesar comandos lógicos. 
 // </summary>
public interface IComprasService
{
    // Registro de Mercancía, Activos, Servicios o Factura directa
    Task<long> RegistrarCompraAsync(RegistrarCompraDTO dto, CancellationToken ct = default);

    // Gestión Logística preliminar de despacho entre empresas
    Task<long> CrearOrdenCompraAsync(RegistrarOrdenCompraDTO dto, CancellationToken ct = default);
    /// <summary>
    /// Uses datosFactura for the invoice data and links the result to the order; returns the id of
    /// the new purchase.
    /// </summary>
    Task<long> ConvertirOrdenACompraAsync(long idOrden, RegistrarCompraDTO datosFactura, CancellationToken ct = default);

    // Salud presupuestaria e interacción con Tesorería Financiera Corporativa
    Task RegistrarPagoCompraAsync(long idCompra, RegistrarPagoCompraDTO dto, CancellationToken ct = default);

    // Retornos o devoluciones formales de carga de compra física
    Task<long> RegistrarDevolucionAsync(RegistrarDevolucionCompraDTO dto, CancellationToken ct = default);
    
    // Anulación administrativa de solicitudes y despachos
    Task AnularCompraAsync(long idCompra, string motivo, CancellationToken ct = default);
    
    // Consulta general para el dashboard paginado de la interfaz
    Task<ResultadoPaginadoComprasDTO> BuscarComprasAsync(FiltroComprasDTO filtro, CancellationToken ct = default);
}
