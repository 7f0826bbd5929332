/*
 * Purchase quote line holding the product, an optional presentation, quantities, the invoice
 * price, dimensions and an ad link, with no proration fields.
 */
using OBBETIX.StoreLogic.Entities.Inventario;

namespace OBBETIX.StoreLogic.Entities.Abastecimiento;

public class DetalleCotizacionCompra
{
    public int IdDetalleCotizacion { get; set; }
    public int IdCotizacion { get; set; }
    public int IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public int CantidadPresentacion { get; set; } = 1;
    /// <summary>
    /// Stored beside CantidadPresentacion, and nothing here derives it. Unlike DetalleCompra, this
    /// class has no CBM property.
    /// </summary>
    public int CantidadBaseTotal { get; set; }
    public decimal PrecioCompraFactura { get; set; }
    public decimal Alto { get; set; }
    public decimal Ancho { get; set; }
    public decimal Largo { get; set; }
    public string? LinkAnuncio { get; set; }
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public CotizacionCompra Cotizacion { get; set; } = null!;
    public Producto Producto { get; set; } = null!;
    public PresentacionProducto? Presentacion { get; set; }
}
