/*
 * Stores one purchase invoice with its amounts, states, shipping data and child lists; payment
 * figures are not stored but computed from the loaded Pagos list.
 */
using System.ComponentModel.DataAnnotations.Schema;
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.Entities;

public class Compra
{
    public long IdCompra { get; set; }
    public long IdEmpresa { get; set; }
    
    public long? IdOrdenCompraRef { get; set; }
    public string NumeroCompra { get; set; } = string.Empty;
    public string? NumeroControlFiscal { get; set; }
    public string NumeroFacturaProveedor { get; set; } = string.Empty;

    public long IdProveedor { get; set; }
    public long IdUsuario { get; set; }

    public TipoCompra TipoCompra { get; set; } = TipoCompra.MERCANCIA;
    public string TipoDocumento { get; set; } = "Factura";

    public DateTime FechaEmision { get; set; } = DateTime.UtcNow;
    public DateTime FechaRecepcion { get; set; } = DateTime.UtcNow;
    public DateTime? FechaVencimiento { get; set; }

    public string MonedaCodigo { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    
    public decimal SubtotalBaseImponible { get; set; }
    public decimal MontoExento { get; set; }
    public decimal MontoImpuesto { get; set; }
    public decimal MontoTotalFactura { get; set; }

    public decimal TotalCostosAdicionales { get; set; }
    public decimal GranTotalLanded { get; set; }

    public EstadoFacturaCompra EstadoOrden { get; set; } = EstadoFacturaCompra.RECIBIDA;
    public MetodoProrrateo MetodoProrrateo { get; set; } = MetodoProrrateo.VALOR;

    public string? EmpresaTransporte { get; set; }
    public string? NumeroGuiaTracking { get; set; }
    public DateTime? FechaDespacho { get; set; }
    public DateTime? FechaEstimadaLlegada { get; set; }
    public string? IdPaisOrigenAduanero { get; set; }

    public long? IdMovimientoFinanzas { get; set; }
    public long? IdActivoFijoGenerado { get; set; }

    [NotMapped]
    public decimal MontoPagado => Pagos.Sum(p => p.MontoBase);

    [NotMapped]
    public decimal MontoPendiente => Math.Max(0m, GranTotalLanded - MontoPagado);

    [NotMapped]
    public EstadoPagoCompra EstadoPago => MontoPendiente <= 0m ? EstadoPagoCompra.PAGADO : (MontoPagado > 0m ? EstadoPagoCompra.PARCIAL : EstadoPagoCompra.PENDIENTE);

    /// <summary>
    /// Lists start empty, so the computed properties work on a new entity without null checks.
    /// </summary>
    public List<DetalleCompra> Detalles { get; set; } = new();
    public List<CostoAdicionalCompra> CostosAdicionales { get; set; } = new();
    public List<PagoCompra> Pagos { get; set; } = new();
    public List<DevolucionCompra> Devoluciones { get; set; } = new();
}
