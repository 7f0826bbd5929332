/*
 * Purchase line holding quantities, the invoice price, prorated cost parts, a unit landed cost,
 * and package dimensions that feed the volume figure.
 */
using OBBETIX.StoreLogic.Entities.Inventario;

namespace OBBETIX.StoreLogic.Entities.Abastecimiento;

public class DetalleCompra
{
    public int IdDetalleCompra { get; set; }
    public int IdCompra { get; set; }
    public int IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public int CantidadPresentacion { get; set; } = 1;
    /// <summary>Cantidad en unidades base.</summary>
    public int Cantidad { get; set; }
    public decimal PrecioCompraFactura { get; set; }
    public decimal CostoProrrateado { get; set; }
    public decimal CostoOrigenProrrateado { get; set; }
    public decimal CostoFleteInternacionalProrrateado { get; set; }
    public decimal CostoAduanaProrrateado { get; set; }
    public decimal CostoLocalProrrateado { get; set; }
    public decimal CostoComisionProrrateado { get; set; }
    public decimal CostoLandedTotalUnitario { get; set; }
    public decimal CostoUnitarioReal { get; set; }
    public decimal Alto { get; set; }
    public decimal Ancho { get; set; }
    public decimal Largo { get; set; }
    public string? LinkAnuncio { get; set; }
    /// <summary>
    /// Defaults to the local time at construction. The CBM property after this has no setter, so EF
    /// does not map it to a column. It divides the cm³ product by 1,000,000 and scales by
    /// CantidadPresentacion: for example, 50×40×30 gives 60,000 cm³, which is 0.06 m³, and times 3
    /// presentations that is 0.18.
    /// </summary>
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    /// <summary>Metros cúbicos de la línea (medidas en cm).</summary>
    public decimal CBM => ((Alto * Ancho * Largo) / 1000000m) * CantidadPresentacion;

    public Compra Compra { get; set; } = null!;
    public Producto Producto { get; set; } = null!;
    public PresentacionProducto? Presentacion { get; set; }
}
