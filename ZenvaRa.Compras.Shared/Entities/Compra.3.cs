using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.Entities;

/// <summary>
/// Maestro de Compra / Recepción de Mercancía.
/// Representa una factura de proveedor ingresada al sistema.
/// </summary>
public class Compra
{
    /// <summary>Identificador único de la compra.</summary>
    public long IdCompra { get; set; }

    /// <summary>Empresa que registra la compra.</summary>
    public long IdEmpresa { get; set; }

    /// <summary>Orden de Compra de origen si existe.</summary>
    public long? IdOrdenCompraRef { get; set; }

    /// <summary>Número interno de la compra.</summary>
    public string NumeroCompra { get; set; } = null!;

    /// <summary>Factura física controlada por el proveedor.</summary>
    public string NumeroFacturaProveedor { get; set; } = null!;

    /// <summary>Número de control fiscal SATIF.</summary>
    public string? NumeroControlFiscal { get; set; }

    /// <summary>Tipo de documento (FACTURA, NOTA_ENTREGA, TICKET).</summary>
    public string? TipoDocumento { get; set; }

    /// <summary>Naturaleza de la compra.</summary>
    public TipoCompra TipoCompra { get; set; } = TipoCompra.MERCADERIA;

    /// <summary>ID del proveedor.</summary>
    public long IdProveedor { get; set; }

    /// <summary>ID del usuario que registra.</summary>
    public long IdUsuario { get; set; }

    /// <summary>Fecha de emisión de la factura.</summary>
    public DateTime FechaEmision { get; set; }

    /// <summary>Fecha física de recepción en almacén.</summary>
    public DateTime FechaRecepcion { get; set; }

    /// <summary>Fecha de vencimiento de pago.</summary>
    public DateTime? FechaVencimiento { get; set; }

    /// <summary>Código ISO de moneda de la factura.</summary>
    public string MonedaCodigo { get; set; } = "USD";

    /// <summary>Tasa al cierre contable.</summary>
    public decimal TasaCambio { get; set; } = 1.0m;

    // ============================================================
    // TOTALES FINANCIEROS Y LANDED COST
    // ============================================================

    /// <summary>Monto total del impuesto cobrado por el proveedor.</summary>
    public decimal MontoImpuesto { get; set; } = 0m;

    /// <summary>Monto del subtotal antes de impuesto.</summary>
    public decimal SubtotalBaseImponible { get; set; } = 0m;

    /// <summary>Monto exento libre de impuesto del proveedor.</summary>
    public decimal MontoExento { get; set; } = 0m;

    /// <summary>Monto total extraído de la factura.</summary>
    public decimal MontoTotalFactura { get; set; } = 0m;

    /// <summary>Suma de fletes, seguros y gastos de nacionalización.</summary>
    public decimal TotalCostosAdicionales { get; set; } = 0m;

    /// <summary>Gran total real invertido en mercancía física.</summary>
    public decimal GranTotalLanded { get; set; } = 0m;

    // ============================================================
    // PRORRATEO Y DESCENSO DE CONTENEDORES
    // ============================================================

    /// <summary>Método de prorrateo para distribución de costos adicionales.</summary>
    public MetodoProrrateo MetodoProrrateo { get; set; } = MetodoProrrateo.VALOR;

    /// <summary>Empresa transportista o consolidadora.</summary>
    public string? EmpresaTransporte { get; set; }

    /// <summary>Número de guía o tracking de carga.</summary>
    public string? NumeroGuiaTracking { get; set; }

    /// <summary>Fecha física embarque.</summary>
    public DateTime? FechaDespacho { get; set; }

    /// <summary>Fecha estimada de llegada a puerto.</summary>
    public DateTime? FechaEstimadaLlegada { get; set; }

    /// <summary>País de origen declarado en manifiesto SENIAT.</summary>
    public int? IdPaisOrigenAduanero { get; set; }

    /// <summary>Estado operativo de la compra.</summary>
    public EstadoFacturaCompra EstadoOrden { get; set; } = EstadoFacturaCompra.RECIBIDA;

    /// <summary>Asiento contable generado en Finanzas.</summary>
    public long? IdMovimientoFinanzas { get; set; }

    // Navegación
    public List<DetalleCompra> Detalles { get; set; } = new();
    /// <summary>
    /// Lines and additional costs are filled before LandedCostCalculator runs, which writes
    /// CostoProrrateado and CostoUnitarioRealLanded back into these same Detalles objects.
    /// </summary>
    public List<CostoAdicionalCompra> CostosAdicionales { get; set; } = new();
    /// <summary>
    /// Payments are appended here and persisted through ActualizarCompraAsync, so saving the compra
    /// also has to save any new PagoCompra rows.
    /// </summary>
    public List<PagoCompra> Pagos { get; set; } = new();
}
