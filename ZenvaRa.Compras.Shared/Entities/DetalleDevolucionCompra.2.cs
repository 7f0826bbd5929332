namespace ZenvaRa.Compras.Shared.Entities;

 // <summary>
 // Línea físicamente devuelta al proveedor rompiendo un despacho formal.
 // El servicio descuenta automáticamente la Cantidad en StockProducto y aborta los pesos promedios.
 // </summary>
public class DetalleDevolucionCompra
{
    public long IdDetalleDevolucion { get; set; }
    public long IdDevolucion { get; set; }
    public DevolucionCompra Devolucion { get; set; } = null!;
    
    public string DescripcionItem { get; set; } = string.Empty;
    
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    
    public int CantidadDevuelta { get; set; }
    
    // Referencia oficial del costo original de importación a revertir
    public decimal CostoUnitarioReversado { get; set; }
    /// <summary>
    /// Example: 5 units returned at 12.40 gives a Subtotal of 62.
    /// </summary>
    public decimal Subtotal { get; set; } // CostoUnitarioReversado * CantidadDevuelta
}
