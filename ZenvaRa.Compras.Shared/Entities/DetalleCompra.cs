/*
 * Stores one line of a purchase: the item, its quantities, invoice cost and subtotal, its
 * dimensions and weight with Cbm, and prorated and landed unit costs.
 */
namespace ZenvaRa.Compras.Shared.Entities;

public class DetalleCompra
{
    public long IdDetalleCompra { get; set; }
    public long IdCompra { get; set; }
    public Compra Compra { get; set; } = null!;

    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string DescripcionItem { get; set; } = string.Empty;

    /// <summary>
    /// CantidadPresentacion and Cantidad are separate stored counts; neither is derived from the
    /// other here.
    /// </summary>
    public int CantidadPresentacion { get; set; }
    public int Cantidad { get; set; }
    public decimal CostoUnitarioFactura { get; set; }
    public decimal Subtotal { get; set; }

    public decimal Alto { get; set; }
    public decimal Ancho { get; set; }
    public decimal Largo { get; set; }
    public decimal Cbm { get; set; }
    public decimal PesoKg { get; set; }

    public decimal CostoProrrateado { get; set; }
    public decimal CostoUnitarioRealLanded { get; set; }
}
