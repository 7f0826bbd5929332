/*
 * Plain data carriers for the purchasing module, with no logic except one computed page count.
 * Input commands go to IComprasService: RegistrarCompraDTO bundles an invoice header with its
 * lines, extra costs and an optional first payment, and ConvertirOrdenACompraAsync reuses it
 * alongside an order id. RegistrarOrdenCompraDTO and RegistrarDevolucionCompraDTO feed order
 * creation and returns. FiltroComprasDTO drives BuscarComprasAsync, which answers with
 * ResultadoPaginadoComprasDTO. The Ver* classes are what the repository's read methods return for
 * one purchase.
 */
using System;
using System.Collections.Generic;
using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.DTOs;

// =========================================================================
// ➡️ COMANDOS DE ENTRADA (REQUESTS PARA EL USECASE)
// =========================================================================

 // <summary>
 // Objeto puro de entrada sin lógica para la apertura de facturas de compra mercancía.
 // El lado Blazor construye este modelo tal cual lo paga la vista sin exponer el EF core ni helpers.
 // </summary>
public class RegistrarCompraDTO
{
    /// <summary>
    /// Defaults to 1, so a caller that never sets it targets company 1.
    /// </summary>
    public long IdEmpresa { get; set; } = 1;
    public long? IdOrdenCompraRef { get; set; }
    
    public string NumeroFacturaProveedor { get; set; } = string.Empty;
    public string? NumeroControlFiscal { get; set; }
    public string TipoDocumento { get; set; } = "Factura";
    public TipoCompra TipoCompra { get; set; } = TipoCompra.MERCANCIA;

    public long IdProveedor { get; set; }
    public long IdUsuario { get; set; }
    /// <summary>
    /// DateTime.UtcNow is evaluated when the object is built, so an untouched form keeps its
    /// creation instant, in UTC.
    /// </summary>
    public DateTime FechaEmision { get; set; } = DateTime.UtcNow;
    public DateTime FechaRecepcion { get; set; } = DateTime.UtcNow;
    public DateTime? FechaVencimiento { get; set; }

    public string MonedaCodigo { get; set; } = "USD";
    /// <summary>
    /// The rate stays at 1.0 unless set, so changing MonedaCodigo alone leaves the rate unchanged.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1.0m;
    public decimal MontoExento { get; set; }

    /// <summary>
    /// This is the header-level method; each additional cost also carries its own MetodoProrrateo.
    /// </summary>
    public MetodoProrrateo MetodoProrrateo { get; set; } = MetodoProrrateo.VALOR;

    public string? EmpresaTransporte { get; set; }
    public string? NumeroGuiaTracking { get; set; }
    public DateTime? FechaDespacho { get; set; }
    public DateTime? FechaEstimadaLlegada { get; set; }
    public string? IdPaisOrigenAduanero { get; set; }

    /// <summary>
    /// Nothing here ties these two fields to TipoCompra; both can be set or left null for any
    /// purchase type.
    /// </summary>
    public string? NombreActivoFijo { get; set; } // Si el tipo de compra es activo fijo
    public int? VidaUtilMesesActivo { get; set; }

    /// <summary>
    /// Both lists start empty rather than null, so the UI can call Add on a fresh instance.
    /// </summary>
    public List<RegistrarDetalleCompraDTO> Detalles { get; set; } = new();
    public List<RegistrarCostoAdicionalDTO> CostosAdicionales { get; set; } = new();
    
    /// <summary>
    /// Null means the purchase is registered without a payment; later payments use the same DTO
    /// through RegistrarPagoCompraAsync.
    /// </summary>
    public RegistrarPagoCompraDTO? PagoInicial { get; set; }
}

public class RegistrarDetalleCompraDTO
{
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string DescripcionItem { get; set; } = string.Empty;
    
    /// <summary>
    /// Both packaging fields default to 1, so a line that never sets them describes a single unit.
    /// </summary>
    public int CantidadPresentacion { get; set; } = 1;
    public int UnidadesPorPresentacion { get; set; } = 1;
    
    /// <summary>
    /// This is the invoice price before extra costs are spread; the landed figure appears only in
    /// the read view.
    /// </summary>
    public decimal CostoUnitarioFactura { get; set; }
    /// <summary>
    /// Only the raw dimensions and weight are sent; Cbm exists only on the entity and the read
    /// view.
    /// </summary>
    public decimal Alto { get; set; }
    public decimal Ancho { get; set; }
    public decimal Largo { get; set; }
    public decimal PesoKg { get; set; }
}

public class RegistrarCostoAdicionalDTO
{
    public string Concepto { get; set; } = string.Empty;
    /// <summary>
    /// CategoriaCosto is free text with a default, not an enum, so any string is accepted.
    /// </summary>
    public string CategoriaCosto { get; set; } = "LOGISTICA";
    public decimal Monto { get; set; }
    public MetodoProrrateo MetodoProrrateo { get; set; } = MetodoProrrateo.VALOR;
    /// <summary>
    /// This is an optional link to an existing finance movement; null leaves the cost unlinked.
    /// </summary>
    public long? IdMovimientoFinanzasRef { get; set; }
}

public class RegistrarPagoCompraDTO
{
    public long IdCuentaFinanciera { get; set; }
    public string FormaPago { get; set; } = "TRANSFERENCIA";
    public string Moneda { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    public decimal Monto { get; set; }
    public string? ReferenciaOperacion { get; set; }
    /// <summary>
    /// This is kept apart from Monto; the DTO does not net one against the other.
    /// </summary>
    public decimal MontoRetencionFiscal { get; set; }
}

/// <summary>
/// Mirrors the invoice command but has no supplier invoice number, additional costs or payment.
/// </summary>
public class RegistrarOrdenCompraDTO
{
    public long IdEmpresa { get; set; } = 1;
    public long IdProveedor { get; set; }
    public long IdUsuario { get; set; }
    public TipoCompra TipoCompra { get; set; } = TipoCompra.MERCANCIA;
    public DateTime FechaEmision { get; set; } = DateTime.UtcNow;
    public DateTime? FechaEstimadaEntrega { get; set; }
    
    public string MonedaCodigo { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    
    public string? EmpresaTransporte { get; set; }
    public string? NumeroGuiaTracking { get; set; }
    public string? IdPaisOrigenAduanero { get; set; }
    public string? Observaciones { get; set; }

    public List<RegistrarDetalleOrdenDTO> Detalles { get; set; } = new();
}

public class RegistrarDetalleOrdenDTO
{
    public string DescripcionItem { get; set; } = string.Empty;
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public int CantidadPedida { get; set; }
    /// <summary>
    /// This is the agreed price; it sits next to the invoice price, which RegistrarDetalleCompraDTO
    /// carries separately.
    /// </summary>
    public decimal CostoUnitarioPactado { get; set; }
}

public class RegistrarDevolucionCompraDTO
{
    public long IdEmpresa { get; set; } = 1;
    public long IdCompra { get; set; }
    public string NumeroNotaCreditoProveedor { get; set; } = string.Empty;
    public string Motivo { get; set; } = string.Empty;

    /// <summary>
    /// A return sends only original line ids and quantities; unit cost comes from the stored
    /// purchase line, not from the caller.
    /// </summary>
    public List<ItemDevolucionDTO> ItemsADevolver { get; set; } = new();
}

public class ItemDevolucionDTO
{
    public long IdDetalleCompraOriginal { get; set; }
    public int CantidadADevolver { get; set; }
}

// =========================================================================
// 🔎 CONSULTAS Y MODELOS DE SALIDA (VISTAS SEGURAS PARA EL EXCEL Y TABLAS)
// =========================================================================

public class FiltroComprasDTO
{
    public long IdEmpresa { get; set; } = 1;
    /// <summary>
    /// Every criterion except IdEmpresa and the flag is nullable, so each can be left unset.
    /// </summary>
    public TipoCompra? TipoCompra { get; set; }
    public long? IdProveedor { get; set; }
    public string? BusquedaTexto { get; set; } // Factura, Control o Referencia
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaFin { get; set; }
    public EstadoFacturaCompra? EstadoOrden { get; set; }
    public EstadoPagoCompra? EstadoPago { get; set; }
    public bool SoloConSaldoPendiente { get; set; }
    
    public int Pagina { get; set; } = 1;
    /// <summary>
    /// The result echoes this page size, and TotalPaginas divides by it.
    /// </summary>
    public int RegistrosPorPagina { get; set; } = 15;
}

public class CompraItemDTO
{
    public long IdCompra { get; set; }
    public string NumeroCompra { get; set; } = string.Empty;
    public string NumeroFacturaProveedor { get; set; } = string.Empty;
    public TipoCompra TipoCompra { get; set; }
    
    public long IdProveedor { get; set; }
    public string ProveedorNombre { get; set; } = string.Empty;
    
    public DateTime FechaEmision { get; set; }
    public DateTime FechaRecepcion { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    
    public string MonedaCodigo { get; set; } = "USD";
    public decimal TasaCambio { get; set; }
    /// <summary>
    /// The Compra entity computes paid, pending and payment state on the fly; here they are plain
    /// settable values holding whatever the query filled.
    /// </summary>
    public decimal MontoTotalFactura { get; set; }
    public decimal TotalCostosAdicionales { get; set; }
    public decimal GranTotalLanded { get; set; }
    
    public decimal MontoPagado { get; set; }
    public decimal MontoPendiente { get; set; }
    public EstadoPagoCompra EstadoPago { get; set; }
    public EstadoFacturaCompra EstadoOrden { get; set; }
    
    public string? EmpresaTransporte { get; set; }
    public string? NumeroGuiaTracking { get; set; }
}

public class VerComprasTotalesDTO
{
    public decimal TotalFacturado { get; set; }
    public decimal TotalCostosAdicionales { get; set; }
    public decimal TotalLanded { get; set; }
    public decimal TotalPagado { get; set; }
    public decimal TotalPendiente { get; set; }
    /// <summary>
    /// This is the full match count across all pages, not the size of Items.
    /// </summary>
    public int TotalRegistros { get; set; }
}

public class ResultadoPaginadoComprasDTO
{
    public List<CompraItemDTO> Items { get; set; } = new();
    /// <summary>
    /// Totales starts non-null, so TotalPaginas can read it even before a query fills it.
    /// </summary>
    public VerComprasTotalesDTO Totales { get; set; } = new();
    public int PaginaActual { get; set; }
    public int RegistrosPorPagina { get; set; }
    /// <summary>
    /// This rounds up: 31 records at 15 per page gives Ceiling(2.07) = 3, and 0 records gives 0. A
    /// page size of zero or less returns 0 instead of dividing by zero.
    /// </summary>
    public int TotalPaginas => RegistrosPorPagina > 0 ? (int)Math.Ceiling((double)Totales.TotalRegistros / RegistrosPorPagina) : 0;
}

public class VerComprasDetalleProductoDTO
{
    public long IdDetalleCompra { get; set; }
    public int? IdProducto { get; set; }
    public string ProductoNombre { get; set; } = string.Empty;
    public int? IdPresentacion { get; set; }
    public string PresentacionDescripcion { get; set; } = string.Empty;
    
    public int CantidadPresentacion { get; set; }
    /// <summary>
    /// This is the base-unit count, shown next to the presentation count it came with.
    /// </summary>
    public int CantidadUnidadesBase { get; set; }
    public decimal CostoUnitarioFactura { get; set; }
    public decimal Subtotal { get; set; }
    
    public decimal Cbm { get; set; }
    public decimal PesoKg { get; set; }
    
    public decimal CostoProrrateado { get; set; }
    /// <summary>
    /// This is the per-unit cost after the prorated share is added, set against
    /// CostoUnitarioFactura above.
    /// </summary>
    public decimal CostoUnitarioRealLanded { get; set; }
}

public class VerComprasDetalleCostoDTO
{
    public long IdCosto { get; set; }
    public string Concepto { get; set; } = string.Empty;
    public string CategoriaCosto { get; set; } = string.Empty;
    public decimal Monto { get; set; }
    public MetodoProrrateo MetodoProrrateo { get; set; }
    public long? IdMovimientoFinanzasRef { get; set; }
}

public class VerComprasDetallePagoDTO
{
    public long IdPagoCompra { get; set; }
    public long IdMovimientoFinanzasRef { get; set; }
    public string FormaPago { get; set; } = string.Empty;
    public string Moneda { get; set; } = string.Empty;
    public decimal Monto { get; set; }
    public decimal TasaCambio { get; set; }
    /// <summary>
    /// On the entity, the sum of MontoBase over all payments is what counts as paid against
    /// GranTotalLanded.
    /// </summary>
    public decimal MontoBase { get; set; }
    public string? ReferenciaOperacion { get; set; }
    public DateTime FechaPago { get; set; }
    public decimal MontoRetencionFiscal { get; set; }
}

public class VerComprasDetalleDevolucionDTO
{
    public long IdDevolucion { get; set; }
    public string NumeroNotaCreditoProveedor { get; set; } = string.Empty;
    public DateTime FechaDevolucion { get; set; }
    public string Motivo { get; set; } = string.Empty;
    /// <summary>
    /// This is the total reversed by the supplier credit note; IdMovimientoFinanzas is null when no
    /// finance movement is linked.
    /// </summary>
    public decimal MontoTotalReversado { get; set; }
    public long? IdMovimientoFinanzas { get; set; }
}
