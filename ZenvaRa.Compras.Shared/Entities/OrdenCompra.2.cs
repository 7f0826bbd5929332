using ZenvaRa.Compras.Shared.Enums;
using System;
using System.Collections.Generic;

namespace ZenvaRa.Compras.Shared.Entities;

 // <summary>
 // Compromiso interno inicial con el proveedor antes de la recepción física del albarán.
 // Permite leer tiempos logísticos e inflaciones sin alterar el stock del depósito todavía.
 // </summary>
public class OrdenCompra
{
    public long IdOrdenCompra { get; set; }
    public long IdEmpresa { get; set; }
    public long IdProveedor { get; set; }
    public long IdUsuario { get; set; }
    
    /// <summary>
    /// The order number is free text here; its format is not enforced by this type.
    /// </summary>
    public string NumeroOrden { get; set; } = string.Empty; // Ej: OC-2026-00092
    public TipoCompra TipoCompra { get; set; } = TipoCompra.MERCANCIA;
    public EstadoOrdenCompra Estado { get; set; } = EstadoOrdenCompra.BORRADOR;
    
    public DateTime FechaEmision { get; set; } = DateTime.UtcNow;
    public DateTime? FechaEstimadaEntrega { get; set; }
    
    public string MonedaCodigo { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    
    public decimal Subtotal { get; set; }
    public decimal MontoImpuesto { get; set; }
    /// <summary>
    /// Estimate only. The final invoice carries its own totals.
    /// </summary>
    public decimal TotalEstimado { get; set; }
    
    public string? EmpresaTransporte { get; set; }
    public string? NumeroGuiaTracking { get; set; }
    public string? IdPaisOrigenAduanero { get; set; }
    public string? Observaciones { get; set; }
    
    // Enlace a la factura definitiva del sistema una vez que llegue la mercancía
    public long? IdCompraGenerada { get; set; }

    public List<DetalleOrdenCompra> Detalles { get; set; } = new();
}
