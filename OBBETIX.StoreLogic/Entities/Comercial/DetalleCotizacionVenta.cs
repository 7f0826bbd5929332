/*
 * One line of a sales quotation, linking a quotation, a product and an optional presentation.
 * Quantity, unit price and subtotal are stored as given; nothing here computes them.
 */
using OBBETIX.StoreLogic.Entities.Inventario;

namespace OBBETIX.StoreLogic.Entities.Comercial;

public class DetalleCotizacionVenta
{
    public int IdDetalleCotizacion { get; set; }
    public int IdCotizacion { get; set; }
    public int IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string? DescripcionPresentacion { get; set; }
    /// <summary>
    /// Defaults to 1, and FechaRegistro defaults to the local time at which the object is created.
    /// </summary>
    public int CantidadPresentacion { get; set; } = 1;
    public int Cantidad { get; set; }
    public decimal PrecioUnitario { get; set; }
    public decimal Subtotal { get; set; }
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public CotizacionVenta Cotizacion { get; set; } = null!;
    public Producto Producto { get; set; } = null!;
    public PresentacionProducto? Presentacion { get; set; }
}
