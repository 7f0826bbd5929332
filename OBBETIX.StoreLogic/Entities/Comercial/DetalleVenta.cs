/*
 * One line of a sale, tying a Venta to a Producto and an optional PresentacionProducto whose
 * description is kept as text in DescripcionPresentacion. Subtotal is stored, not derived here.
 */
using OBBETIX.StoreLogic.Entities.Inventario;

namespace OBBETIX.StoreLogic.Entities.Comercial;

public class DetalleVenta
{
    public int IdDetalleVenta { get; set; }
    public int IdVenta { get; set; }
    public int IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string? DescripcionPresentacion { get; set; }
    public int CantidadPresentacion { get; set; } = 1;
    /// <summary>Cantidad en unidades base.</summary>
    public int Cantidad { get; set; }
    public decimal PrecioUnitario { get; set; }
    public decimal Subtotal { get; set; }

    /// <summary>
    /// Navigation references start as null through null! and hold nothing until they are assigned.
    /// </summary>
    public Venta Venta { get; set; } = null!;
    public Producto Producto { get; set; } = null!;
    public PresentacionProducto? Presentacion { get; set; }
}
