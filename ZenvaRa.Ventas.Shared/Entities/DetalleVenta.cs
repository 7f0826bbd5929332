namespace ZenvaRa.Ventas.Shared.Entities;

/// <summary>
/// Sale line; description and prices are copies taken at sale time and stay fixed.
/// </summary>
public class DetalleVenta
{
    public long IdDetalleVenta { get; set; }
    public long IdVenta { get; set; } // FK
    public Venta Venta { get; set; } = null!;
    
    public bool EsServicio { get; set; } = false;
    
    // SNAPSHOTS (Para que si cambian el nombre en el Maestro, aquí no cambie)
    public string DescripcionSnapshot { get; set; } = string.Empty;
    
    // Referencias (Asumimos enteros o longs basándonos en estilo del usuario)
    public int? IdProducto { get; set; } 
    public int? IdPresentacion { get; set; }
    
    // Cantidades y Precios
    public int CantidadPresentacion { get; set; } = 1; // Vendio 2 Cajas
    /// <summary>
    /// Base units, e.g. CantidadPresentacion 2 times 24 per box gives 48.
    /// </summary>
    public int Cantidad { get; set; } = 1; // Equivale a 48 pomos si la caja es de 24, o 2 si la presentación es pomo.
    /// <summary>
    /// Stored price so later master price changes do not alter past sales.
    /// </summary>
    public decimal PrecioUnitarioSnapshot { get; set; } // P2 (antes de impuestos y antes de descuentos)
    public decimal PorcentajeDescuento { get; set; } // (-2) 
    
    // Cálculos Contables Finales (CRÍTICO: Para evitar decimales flotantes infinitos o inventar centavos en PC)
    public decimal Subtotal { get; set; } // Debería ser Precio * Cantidad - Descuento
    /// <summary>
    /// Cost per base unit, so line cost is Cantidad times this value.
    /// </summary>
    public decimal CostoUnitarioEstimado { get; set; } // (+1) Costo Prom. del inventario que se está quemando
}
