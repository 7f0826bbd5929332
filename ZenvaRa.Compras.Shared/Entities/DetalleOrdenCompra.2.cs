namespace ZenvaRa.Compras.Shared.Entities;

 // <summary>
 // Línea de requerimiento logístico o petición de materia prima a proveedor.
 // Compara la Cantidad Pedida contra la Cantidad Recibida de forma dinámica para detectar faltantes.
 // </summary>
public class DetalleOrdenCompra
{
    public long IdDetalleOrden { get; set; }
    public long IdOrdenCompra { get; set; }
    public OrdenCompra OrdenCompra { get; set; } = null!;
    
    public string DescripcionItem { get; set; } = string.Empty;
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    
    public int CantidadPedida { get; set; }
    /// <summary>
    /// CantidadRecibida below CantidadPedida means goods are still outstanding; nothing here stops
    /// it exceeding the quantity ordered.
    /// </summary>
    public int CantidadRecibida { get; set; } // Se va incrementando con cada entrada física parcial
    
    public decimal CostoUnitarioPactado { get; set; } // Precio acordado en la cotización inicial
    public decimal Subtotal { get; set; }
}
