using System.ComponentModel.DataAnnotations;
using ZenvaRa.Ventas.Shared.Enums;

namespace ZenvaRa.Ventas.Shared.Entities;

/// <summary>
/// Sale header; totals are stored once at issue time, while collection state is derived from Pagos
/// on every read.
/// </summary>
public class Venta
{
    public long IdVenta { get; set; }
    public long IdEmpresa { get; set; } // PK Lógica: Multitenancy
    
    public int? IdSesionCaja { get; set; } // FK: Puede ser nulo cuando emites desde Mayoreo
    public long? IdCotizacionOrigen { get; set; } // FK: Si se procesó desde una Cotización
    public long? IdCliente { get; set; } // FK: Puede ser Consumidor Final (nulo)
    public long IdUsuario { get; set; } // FK: Cajero o Vendedor
    
    // Documentación
    public string NumeroComprobante { get; set; } = string.Empty; // Folio interno (Ej: T-0001)
    public string TipoDocumento { get; set; } = "Ticket"; // Ticket, Factura, Env. Remisión
    
    // Clasificación y Fechas
    public TipoConceptoVenta TipoConcepto { get; set; } = TipoConceptoVenta.PRODUCTO;
    public DateTime FechaVenta { get; set; } = DateTime.UtcNow;
    public DateTime? FechaVencimiento { get; set; }
    public CondicionVenta CondicionVenta { get; set; } = CondicionVenta.CONTADO;
    
    // Valores Financieros Inmutables (Snapshots)
    public string MonedaCodigo { get; set; } = "USD";
    /// <summary>
    /// Used to express TotalFinal in the base currency; 1.0 when MonedaCodigo is already the base.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1.0m;
    
    // Totales Calculados (8 pilares)
    public decimal SubtotalBaseImponible { get; set; } // (+1) y (+6) Costo/Ganancia antes de IVA
    public decimal TotalDescuento { get; set; } // (-2)
    public decimal ImpuestoTotal { get; set; } // Suma de Capa 1, 2, y 3. (+3), (+4), (+5)
    public decimal TotalFinal { get; set; } // Total a pagar en moneda original
    /// <summary>
    /// Collection balance is measured against this value, not TotalFinal, so the two must stay
    /// consistent with TasaCambio.
    /// </summary>
    public decimal TotalFinalMonedaBase { get; set; } // Total a pagar expresado en USD
    
    // Estatus
    public EstadoVenta EstadoVenta { get; set; } = EstadoVenta.ACTIVA;
    
    // IDs Cruzados para Trazabilidad
    public long? IdMovimientoFinanzas { get; set; } // FK hacia ModuloFinanzas -> MovimientoCaja
    public long? IdMovimientoCostoVentas { get; set; } // FK -> ModuloFinanzas -> CostoVentas

    // === ESTADO DE COBRO (para Ventas a Crédito) ===
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public decimal MontoPagado => Pagos.Sum(p => p.MontoBase);
    
    /// <summary>
    /// Clamped at zero so overpayment never yields a negative balance.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public decimal MontoPendiente => Math.Max(0, TotalFinalMonedaBase - MontoPagado);
    
    /// <summary>
    /// Order matters: a zero-total sale with no payments reads PAGADO, since MontoPendiente is
    /// checked first. Example: total 100, paid 40 gives PARCIAL; paid 120 gives PAGADO.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public EstadoCobroVenta EstadoCobro =>
        MontoPendiente <= 0 ? EstadoCobroVenta.PAGADO :
        MontoPagado > 0 ? EstadoCobroVenta.PARCIAL :
        EstadoCobroVenta.PENDIENTE;

    // Navegación
    public List<DetalleVenta> Detalles { get; set; } = new();
    /// <summary>
    /// MontoPagado sums this list, so it must be loaded for the status properties to be correct; an
    /// empty list reads as unpaid.
    /// </summary>
    public List<PagoVenta> Pagos { get; set; } = new();
    public List<DevolucionVenta> Devoluciones { get; set; } = new();
}
