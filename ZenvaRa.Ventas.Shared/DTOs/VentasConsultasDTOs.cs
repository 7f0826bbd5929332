/*
 * Shapes for querying sales: a filter holds tenant, concept, condition, client, text, date range,
 * collection state, a pending-balance flag and paging, and the paged result returns one page of
 * sale rows plus a totals block whose TotalRegistros drives the page count. The three detail
 * shapes carry one sale's lines, payments and returns, each queried separately by sale id.
 */
using ZenvaRa.Ventas.Shared.Enums;

namespace ZenvaRa.Ventas.Shared.DTOs;

public class FiltroVentasDTO
{
    /// <summary>
    /// Defaults to tenant 1 when the caller does not set it.
    /// </summary>
    public long IdEmpresa { get; set; } = 1;
    
    // Filtros Principales
    public TipoConceptoVenta? TipoConcepto { get; set; } // Mostrar Facturación vs Mayoreo vs Servicios
    public CondicionVenta? CondicionVenta { get; set; } // Mostrar Contado vs Crédito
    public long? IdCliente { get; set; } // A qué cliente le vendieron
    
    // Filtros Avanzados para Cuentas por Cobrar
    public string? BusquedaTexto { get; set; } // Puede buscar por Num. Comprobante
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaFin { get; set; }
    public EstadoCobroVenta? EstadoCobro { get; set; }
    /// <summary>
    /// Defaults to false, so the filter does not restrict by balance unless this is set.
    /// </summary>
    public bool SoloConSaldoPendiente { get; set; } = false; // Flag para al abrir CxC solo ver pendientes
    
    // Paginación
    public int Pagina { get; set; } = 1;
    /// <summary>
    /// A page size of 15 is used unless overridden, and the result echoes it to compute
    /// TotalPaginas.
    /// </summary>
    public int RegistrosPorPagina { get; set; } = 15;
}

public class VentaItemDTO
{
    public long IdVenta { get; set; }
    public string NumeroComprobante { get; set; } = string.Empty;
    public TipoConceptoVenta TipoConcepto { get; set; }
    public long? IdCliente { get; set; }
    /// <summary>
    /// IdCliente may be null, so the name defaults to the walk-in customer label.
    /// </summary>
    public string ClienteNombre { get; set; } = "Consumidor Final";
    public DateTime FechaVenta { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    
    // Totales y Snapshots
    public decimal SubtotalBaseImponible { get; set; }
    public decimal TotalDescuento { get; set; }
    public decimal ImpuestoTotal { get; set; }
    public decimal TotalFinal { get; set; }
    /// <summary>
    /// The sale total converted to base currency; Venta computes its pending balance against this
    /// value, not TotalFinal.
    /// </summary>
    public decimal TotalFinalMonedaBase { get; set; }
    
    // Saldos
    public decimal MontoPagado { get; set; }
    public decimal MontoPendiente { get; set; }
    
    public string MonedaCodigo { get; set; } = "USD";
    public CondicionVenta CondicionVenta { get; set; }
    public EstadoCobroVenta EstadoCobro { get; set; }
    public EstadoVenta EstadoVenta { get; set; }

    public string TipoDocumento { get; set; } = "Ticket";
}

public class VerVentasTotalesDTO
{
    public decimal TotalFacturado { get; set; }
    public decimal TotalDescuentos { get; set; }
    public decimal TotalImpuestos { get; set; }
    public decimal TotalCobrado { get; set; }
    public decimal TotalPendiente { get; set; }
    public int TotalRegistros { get; set; }
}

public class ResultadoPaginadoVentasDTO
{
    public List<VentaItemDTO> Items { get; set; } = new();
    public VerVentasTotalesDTO Totales { get; set; } = new();
    public int PaginaActual { get; set; }
    public int RegistrosPorPagina { get; set; }
    /// <summary>
    /// TotalRegistros is cast to double so the division is not truncated; for example, 31 records
    /// at 15 per page gives ceil(2.07) = 3 and 0 records gives 0. A page size of zero or less
    /// returns 0 instead of dividing by zero.
    /// </summary>
    public int TotalPaginas => RegistrosPorPagina > 0 ? (int)Math.Ceiling((double)Totales.TotalRegistros / RegistrosPorPagina) : 0;
}

public class VerVentasDetalleProductoDTO
{
    public long IdDetalleVenta { get; set; }
    public bool EsServicio { get; set; }
    public string Descripcion { get; set; } = string.Empty;
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public int CantidadPresentacion { get; set; }
    /// <summary>
    /// Holds the same quantity as CantidadPresentacion, expressed in base units.
    /// </summary>
    public int CantidadUnidadesBase { get; set; }
    public decimal PrecioUnitario { get; set; }
    public decimal PorcentajeDescuento { get; set; }
    public decimal Subtotal { get; set; }
    public decimal CostoUnitarioEstimado { get; set; }
}

public class VerVentasDetalleCobroDTO
{
    public long IdPagoVenta { get; set; }
    public long IdMovimientoFinanzasRef { get; set; }
    public string FormaPago { get; set; } = string.Empty;
    public string Moneda { get; set; } = string.Empty;
    public decimal Monto { get; set; }
    public decimal TasaCambio { get; set; }
    /// <summary>
    /// Venta.MontoPagado sums this field, so a payment counts toward the balance in base currency.
    /// </summary>
    public decimal MontoBase { get; set; }
    public decimal MontoRecibido { get; set; }
    public decimal MontoVuelto { get; set; }
    /// <summary>
    /// Null when no change is given; change can be in a currency other than Moneda.
    /// </summary>
    public string? MonedaVuelto { get; set; }
    public string? NumeroOperacion { get; set; }
    public DateTime FechaPago { get; set; }
}

public class VerVentasDetalleDevolucionDTO
{
    public long IdDevolucion { get; set; }
    public string NumeroNotaCredito { get; set; } = string.Empty;
    public DateTime FechaDevolucion { get; set; }
    public string Motivo { get; set; } = string.Empty;
    public decimal MontoTotalReversado { get; set; }
    public long? IdMovimientoFinanzas { get; set; }
}
