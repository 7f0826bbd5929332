namespace ZenvaRa.Compras.Shared.Entities;

/// <summary>
/// Detalle línea de ítem facturado por el proveedor (Producto o Servicio).
/// </summary>
public class DetalleCompra
{
    /// <summary>Identificador único del detalle.</summary>
    public long IdDetalleCompra { get; set; }

    /// <summary>Cabecera de la compra.</summary>
    public long IdCompra { get; set; }

    /// <summary>FK al maestro de productos (NULL si es un servicio).</summary>
    public long? IdProducto { get; set; }

    /// <summary>FK opcional a la presentación de compra.</summary>
    public long? IdPresentacion { get; set; }

    /// <summary>Descripción o nombre tal como aparece en factura de proveedor.</summary>
    public string DescripcionItem { get; set; } = null!;

    /// <summary>Cantidad de bultos o presentaciones compradas.</summary>
    public int CantidadPresentacion { get; set; } = 1;

    /// <summary>Cantidad base neta ingresada al stock.</summary>
    public int Cantidad { get; set; } = 1;

    /// <summary>Precio unitario bruto en factura del proveedor.</summary>
    public decimal CostoUnitarioFactura { get; set; } = 0m;

    /// <summary>Total extendido del ítem en factura.</summary>
    public decimal Subtotal { get; set; } = 0m;

    /// <summary>Dimensiones en centímetros para cálculo volumétrico.</summary>
    public decimal Alto { get; set; }
    /// <summary>
    /// Alto, Ancho and Largo are in centimetres; the service divides their product by 1,000,000 to
    /// get cubic metres per package.
    /// </summary>
    public decimal Ancho { get; set; }
    public decimal Largo { get; set; }

    /// <summary>Metros cúbicos del ítem calculado.</summary>
    public decimal Cbm { get; set; }

    /// <summary>Peso bruto en kilogramos.</summary>
    public decimal PesoKg { get; set; }

    /// <summary>Costo proporcional absorbido de fletes y seguros.</summary>
    public decimal CostoProrrateado { get; set; }

    /// <summary>
    /// Costo real unitario final cargado al inventario:
    /// (Subtotal + CostoProrrateado) / Cantidad.
    /// </summary>
    public decimal CostoUnitarioRealLanded { get; set; }

    /// <summary>
    /// Not set anywhere in the purchase registration flow; it keeps its default unless filled
    /// elsewhere.
    /// </summary>
    public long? IdLoteInventario { get; set; }
}
