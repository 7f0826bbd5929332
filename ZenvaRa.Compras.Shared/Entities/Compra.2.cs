using ZenvaRa.Compras.Shared.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace ZenvaRa.Compras.Shared.Entities;

// =========================================================================
// 🛒 ESTRUCTURAS DE COMPRA
// =========================================================================

 // <summary>
 // Cabecera maestra del documento fiscal de compra.
 // Actúa como contenedor de entrada de inventario, acumulador de costos de importación y controlador de cuentas por pagar.
 // </summary>
public class Compra
{
    public long IdCompra { get; set; }
    public long IdEmpresa { get; set; }
    public long? IdOrdenCompraRef { get; set; }
    
    public string NumeroCompra { get; set; } = string.Empty; // Generado por motor (Ej: COM-202605-0001)
    public string NumeroFacturaProveedor { get; set; } = string.Empty; // Factura limpia del proveedor
    public string? NumeroControlFiscal { get; set; } // Campo legal SENIAT
    public string TipoDocumento { get; set; } = "Factura"; // Factura, Nota de Entrega, Forma Libre
    public TipoCompra TipoCompra { get; set; } = TipoCompra.MERCANCIA;
    public EstadoFacturaCompra EstadoOrden { get; set; } = EstadoFacturaCompra.RECIBIDA;
    
    public long IdProveedor { get; set; }
    public long IdUsuario { get; set; }
    public DateTime FechaEmision { get; set; } = DateTime.UtcNow;
    public DateTime FechaRecepcion { get; set; } = DateTime.UtcNow;
    public DateTime? FechaVencimiento { get; set; }

    // --- Monedas y Fiscalidad ---
    public string MonedaCodigo { get; set; } = "USD"; // Factura original (Ej: CNY, USD)
    /// <summary>
    /// Exchange rate for MonedaCodigo; defaults to 1 so a USD invoice needs no conversion.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1.0m;
    
    // Métricas calculadas del nivel cabecera
    public decimal SubtotalBaseImponible { get; set; }
    public decimal MontoExento { get; set; }
    public decimal MontoImpuesto { get; set; } // IVA 16%, etc.
    public decimal MontoTotalFactura { get; set; } // Subtotal + Impuestos
    
    public decimal TotalCostosAdicionales { get; set; } // Fletes, Seguros, Aranceles prorrateados
    public decimal GranTotalLanded { get; set; } // Landed Cost Real (Inversión inmovilizada en stock)
    
    public MetodoProrrateo MetodoProrrateo { get; set; } = MetodoProrrateo.VALOR;

    // --- Logística Multimodal y Aduanas ---
    public string? EmpresaTransporte { get; set; }
    public string? NumeroGuiaTracking { get; set; }
    public DateTime? FechaDespacho { get; set; }
    public DateTime? FechaEstimadaLlegada { get; set; }
    public string? IdPaisOrigenAduanero { get; set; }

    // --- Integración Profunda ---
    public long? IdMovimientoFinanzas { get; set; } // Asiento de la deuda adquirida (CxP)
    /// <summary>
    /// Debt is measured against GranTotalLanded, not MontoTotalFactura, so additional costs count
    /// as owed on this invoice.
    /// </summary>
    public long? IdActivoFijoGenerado { get; set; } // Conexión directa con Apéndice D (si es TipoCompra.ACTIVO_FIJO)
    
    // Estado de deuda interpretado dinámicamente
    [NotMapped]
    public decimal MontoPagado => Pagos.Sum(p => p.MontoBase);
    
    /// <summary>
    /// Clamped at zero, so overpayments or MontoPagado above GranTotalLanded never give a negative
    /// balance; the surplus simply disappears from this figure.
    /// </summary>
    [NotMapped]
    public decimal MontoPendiente => Math.Max(0, GranTotalLanded - MontoPagado);
    
    /// <summary>
    /// PAGADO wins whenever nothing is pending, including a zero GranTotalLanded with no payments.
    /// Otherwise any positive payment gives PARCIAL. Example: landed 1000, paid 400 gives pending
    /// 600 and PARCIAL.
    /// </summary>
    [NotMapped]
    public EstadoPagoCompra EstadoPago => MontoPendiente <= 0 ? EstadoPagoCompra.PAGADO : (MontoPagado > 0 ? EstadoPagoCompra.PARCIAL : EstadoPagoCompra.PENDIENTE);

    // --- Relaciones Hereditarias (EF Core) ---
    public List<DetalleCompra> Detalles { get; set; } = new();
    public List<CostoAdicionalCompra> CostosAdicionales { get; set; } = new();
    public List<PagoCompra> Pagos { get; set; } = new();
    public List<DevolucionCompra> Devoluciones { get; set; } = new();
}

/// <summary>
/// Representa una línea de mercancía dentro de una factura de compra en su estado nativo.
/// Conserva los datos originales del proveedor y los ratios de conversión para el inventario base.
/// </summary>
public class DetalleCompra
{
    public long IdDetalleCompra { get; set; }
    public long IdCompra { get; set; }
    public Compra Compra { get; set; } = null!;
    
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; } // Empaque comprado (Cartón de 20)
    
    public string DescripcionItem { get; set; } = string.Empty;
    
    public int CantidadPresentacion { get; set; }
    /// <summary>
    /// Base units, unlike CantidadPresentacion. Example: 3 cartons of 20 gives CantidadPresentacion
    /// 3 and Cantidad 60.
    /// </summary>
    public int Cantidad { get; set; } // Unidades base calculadas integradas en el Stock
    
    // 🛡️ PROTECCIÓN HISTÓRICA: Costo de la factura impresa (USD) antes de aplicar fletes/seguros
    public decimal CostoUnitarioFactura { get; set; }
    /// <summary>
    /// Example: 60 units at 2.50 gives a Subtotal of 150.
    /// </summary>
    public decimal Subtotal { get; set; } // CostoUnitarioFactura * Cantidad
    
    // 📏 Métricas Logísticas por Línea
    public decimal Alto { get; set; }
    public decimal Ancho { get; set; }
    public decimal Largo { get; set; }
    public decimal Cbm { get; set; }
    public decimal PesoKg { get; set; }
    
    // 🚀 Resultados del Landed Cost Calculator (Prorrateo Automático)
    public decimal CostoProrrateado { get; set; } // Monto en USD de fletes repartidos a este producto
    public decimal CostoUnitarioRealLanded { get; set; } // El costo definitivo con el que entra al stock
}
