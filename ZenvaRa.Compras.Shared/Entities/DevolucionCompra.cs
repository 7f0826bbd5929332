/*
 * Stores a return against a purchase as a header, holding the credit note, reason, reversed total
 * and an optional finance movement, plus its lines, each tied back by IdDevolucion. Each line
 * records the returned quantity, reversed unit cost and subtotal.
 */
namespace ZenvaRa.Compras.Shared.Entities;

public class DevolucionCompra
{
    public long IdDevolucion { get; set; }
    public long IdEmpresa { get; set; }
    public long IdCompra { get; set; }
    public Compra Compra { get; set; } = null!;
    
    public string NumeroNotaCreditoProveedor { get; set; } = string.Empty;
    public DateTime FechaDevolucion { get; set; } = DateTime.UtcNow;
    public string Motivo { get; set; } = string.Empty;
    /// <summary>
    /// Stored as given; it is not summed here from the lines' Subtotal.
    /// </summary>
    public decimal MontoTotalReversado { get; set; }
    public long? IdMovimientoFinanzas { get; set; } 

    public List<DetalleDevolucionCompra> Detalles { get; set; } = new();
}

public class DetalleDevolucionCompra
{
    public long IdDetalleDevolucion { get; set; }
    public long IdDevolucion { get; set; }
    public DevolucionCompra Devolucion { get; set; } = null!;

    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string DescripcionItem { get; set; } = string.Empty;

    public int CantidadDevuelta { get; set; }
    public decimal CostoUnitarioReversado { get; set; }
    public decimal Subtotal { get; set; }
}
