using System;
using System.Collections.Generic;

namespace ZenvaRa.Compras.Shared.Entities;

 // <summary>
 // Devolución definitiva de mercancía al proveedor o anulación de albarán físico de entrada.
 // Provoca el aborto inmediato de los HistorialPreciosProducto creados para revertir el Average Cost.
 // </summary>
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
    /// Expected to equal the sum of the line Subtotal values in Detalles.
    /// </summary>
    public decimal MontoTotalReversado { get; set; }
    
    // 💡 Enlace Financiastro: Dispara un ajuste positivo en Finanzas (Ingreso por Nota de Crédito)
    public long? IdMovimientoFinanzas { get; set; } 

    public List<DetalleDevolucionCompra> Detalles { get; set; } = new();
}
