/*
 * Holds one day's consolidated report: totals for sales, purchases, collections, supplier
 * payments, cash movements, expenses and inventory losses, then the rows behind them in nine lists
 * and an optional cash session. The lists start empty and the session starts null, so a day with
 * no activity still yields empty tables, and only SesionCaja needs a null check. Nothing here
 * checks that the totals match their lists; each is filled separately.
 */
namespace OBBETIX.Desktop.Models.Reportes;

public class ReporteDiarioConsolidadoDTO
{
    public DateTime Fecha { get; set; }

    /// <summary>
    /// Sales totals: amounts are decimal and transaction counts int. The contado and crédito split
    /// is stored, not derived, so no check ties their sum to TotalVentasFacturadas here.
    /// </summary>
    public decimal TotalVentasFacturadas { get; set; }
    public int TotalTransaccionesVenta { get; set; }
    public decimal TotalDescuentosOtorgados { get; set; }
    public decimal TotalVentasContado { get; set; }
    public decimal TotalVentasCredito { get; set; }
    public decimal CostoMercanciaVendida { get; set; }

    public decimal TotalComprasFacturadas { get; set; }
    public int TotalTransaccionesCompra { get; set; }
    public decimal TotalComprasContado { get; set; }
    public decimal TotalComprasCredito { get; set; }

    /// <summary>
    /// Movements beside sales and purchases; each amount and its count are stored separately by the
    /// filler.
    /// </summary>
    public decimal TotalAbonosCreditosRecibidos { get; set; }
    public int CantidadAbonosRecibidos { get; set; }
    public decimal TotalPagosAProveedores { get; set; }
    public decimal TotalEntradasCaja { get; set; }
    public decimal TotalSalidasCaja { get; set; }
    public decimal TotalGastosOperativos { get; set; }
    public decimal TotalGastosComprasLogistica { get; set; }
    public decimal TotalPerdidasInventario { get; set; }
    public int TotalUnidadesPerdidas { get; set; }

    public List<ReporteDiarioVentaItem> VentasDelDia { get; set; } = new();
    public List<ReporteDiarioProductoVendidoItem> ProductosVendidos { get; set; } = new();
    public List<ReporteDiarioCompraItem> ComprasDelDia { get; set; } = new();
    public List<ReporteDiarioAbonoItem> AbonosRecibidos { get; set; } = new();
    public List<ReporteDiarioPagoProveedorItem> PagosAProveedores { get; set; } = new();
    public List<ReporteDiarioFormaPagoItem> DesgloseFormasPago { get; set; } = new();
    public List<ReporteDiarioGastoItem> GastosOperativos { get; set; } = new();
    public List<ReporteDiarioGastoCompraItem> GastosComprasLogistica { get; set; } = new();
    public List<ReporteDiarioPerdidaItem> PerdidasInventario { get; set; } = new();
    /// <summary>
    /// Nullable: read it only after a null check; every other member has a non-null default.
    /// </summary>
    public ReporteDiarioSesionCajaItem? SesionCaja { get; set; }
}

/// <summary>
/// One sale row; LineasCount is a plain int, not the lines themselves.
/// </summary>
public class ReporteDiarioVentaItem
{
    public int IdVenta { get; set; }
    public string NumeroComprobante { get; set; } = string.Empty;
    public string TipoDocumento { get; set; } = string.Empty;
    public DateTime FechaVenta { get; set; }
    public string ClienteNombre { get; set; } = string.Empty;
    public string ClienteDocumento { get; set; } = string.Empty;
    public decimal Subtotal { get; set; }
    public decimal TotalDescuento { get; set; }
    public decimal TotalFinal { get; set; }
    public string EstadoPago { get; set; } = string.Empty;
    public decimal MontoPagado { get; set; }
    public decimal MontoPendiente { get; set; }
    public string Cajero { get; set; } = string.Empty;
    public int LineasCount { get; set; }
}

public class ReporteDiarioProductoVendidoItem
{
    public int IdProducto { get; set; }
    public string CodigoProducto { get; set; } = string.Empty;
    public string NombreProducto { get; set; } = string.Empty;
    public string Categoria { get; set; } = string.Empty;
    public string Presentacion { get; set; } = string.Empty;
    /// <summary>
    /// Quantity sold appears twice, in presentation units and in base units; neither is derived
    /// from the other here, as no unit factor is carried.
    /// </summary>
    public int CantidadVendidaPresentacion { get; set; }
    public int CantidadVendidaUnidadesBase { get; set; }
    public decimal TotalVenta { get; set; }
    public decimal CostoUnitarioBase { get; set; }
    public decimal CostoTotalVenta { get; set; }
    public int StockActualDisponible { get; set; }
    public int StockMinimo { get; set; }
}

public class ReporteDiarioCompraItem
{
    public int IdCompra { get; set; }
    public string NumeroDocumento { get; set; } = string.Empty;
    public string TipoDocumento { get; set; } = string.Empty;
    public DateTime Fecha { get; set; }
    public string ProveedorNombre { get; set; } = string.Empty;
    public decimal MontoTotalFactura { get; set; }
    public string EstadoPago { get; set; } = string.Empty;
    public decimal MontoPagado { get; set; }
    public decimal MontoPendiente { get; set; }
    public int TotalItems { get; set; }
    /// <summary>
    /// EmpresaEnvio is the only nullable field of a purchase row.
    /// </summary>
    public string? EmpresaEnvio { get; set; }
}

public class ReporteDiarioAbonoItem
{
    public int IdMovimiento { get; set; }
    public DateTime FechaHora { get; set; }
    public string ClienteNombre { get; set; } = string.Empty;
    public string ClienteTelefono { get; set; } = string.Empty;
    public int IdVentaOriginal { get; set; }
    public string NumeroComprobanteVenta { get; set; } = string.Empty;
    public DateTime FechaVentaOriginal { get; set; }
    public decimal TotalVentaOriginal { get; set; }
    /// <summary>
    /// The balance before and after the day's payment are separate stored values; no arithmetic
    /// between them happens here.
    /// </summary>
    public decimal MontoAbonadoHoy { get; set; }
    public decimal SaldoAnteriorAbono { get; set; }
    public decimal SaldoRestanteActual { get; set; }
    public string FormaPago { get; set; } = string.Empty;
    /// <summary>
    /// NumeroOperacion may be null; the other strings default to empty.
    /// </summary>
    public string? NumeroOperacion { get; set; }
    public string Cajero { get; set; } = string.Empty;
}

public class ReporteDiarioPagoProveedorItem
{
    public int IdMovimiento { get; set; }
    public DateTime FechaHora { get; set; }
    public string ProveedorNombre { get; set; } = string.Empty;
    public int IdCompra { get; set; }
    public string NumeroFacturaCompra { get; set; } = string.Empty;
    public DateTime FechaFacturaCompra { get; set; }
    public decimal MontoTotalFacturaCompra { get; set; }
    public decimal MontoPagadoHoy { get; set; }
    public decimal SaldoRestanteActual { get; set; }
    public string FormaPago { get; set; } = string.Empty;
    public string? NumeroOperacion { get; set; }
    public string Operador { get; set; } = string.Empty;
}

/// <summary>
/// Per payment method, ingresos and egresos are separate totals with a transaction count; no net
/// figure is stored.
/// </summary>
public class ReporteDiarioFormaPagoItem
{
    public string FormaPagoNombre { get; set; } = string.Empty;
    public decimal TotalIngresos { get; set; }
    public decimal TotalEgresos { get; set; }
    public int CantidadTransacciones { get; set; }
}

public class ReporteDiarioGastoItem
{
    public int IdGasto { get; set; }
    public DateTime Fecha { get; set; }
    public string Categoria { get; set; } = string.Empty;
    public string Descripcion { get; set; } = string.Empty;
    public decimal MontoBase { get; set; }
    public string FormaPago { get; set; } = string.Empty;
    /// <summary>
    /// Referencia may be null, unlike the other strings.
    /// </summary>
    public string? Referencia { get; set; }
    public string Usuario { get; set; } = string.Empty;
}

public class ReporteDiarioGastoCompraItem
{
    public int IdCosto { get; set; }
    public string Concepto { get; set; } = string.Empty;
    public decimal Monto { get; set; }
    public string ModuloOrigen { get; set; } = string.Empty;
    public int ReferenciaId { get; set; }
    public string CategoriaCosto { get; set; } = string.Empty;
    /// <summary>
    /// CompraDocumento and ProveedorNombre are nullable, so a cost row can be held without purchase
    /// data.
    /// </summary>
    public string? CompraDocumento { get; set; }
    public string? ProveedorNombre { get; set; }
}

public class ReporteDiarioPerdidaItem
{
    public int IdPerdida { get; set; }
    public DateTime Fecha { get; set; }
    public string ProductoCodigo { get; set; } = string.Empty;
    public string ProductoNombre { get; set; } = string.Empty;
    public string Presentacion { get; set; } = string.Empty;
    public int CantidadPerdida { get; set; }
    /// <summary>
    /// CantidadPerdida and CantidadBaseTotal are separate ints, like the presentation and base pair
    /// in product rows.
    /// </summary>
    public int CantidadBaseTotal { get; set; }
    public decimal CostoUnitario { get; set; }
    public decimal CostoTotalPerdido { get; set; }
    public string Motivo { get; set; } = string.Empty;
    public string Usuario { get; set; } = string.Empty;
    public int StockActualDisponible { get; set; }
}

public class ReporteDiarioSesionCajaItem
{
    public int IdSesion { get; set; }
    public string CajeroApertura { get; set; } = string.Empty;
    /// <summary>
    /// Closing fields are nullable (CajeroCierre, FechaCierre, ComentarioCierre), so a session
    /// without closing data can be held; Diferencia is stored, not computed from TotalContado and
    /// TotalEsperado.
    /// </summary>
    public string? CajeroCierre { get; set; }
    public DateTime FechaApertura { get; set; }
    public DateTime? FechaCierre { get; set; }
    public string Estado { get; set; } = string.Empty;
    public decimal MontoInicial { get; set; }
    public decimal TotalIngresosCaja { get; set; }
    public decimal TotalEgresosCaja { get; set; }
    public decimal TotalEsperado { get; set; }
    public decimal TotalContado { get; set; }
    public decimal Diferencia { get; set; }
    public string? ComentarioApertura { get; set; }
    public string? ComentarioCierre { get; set; }
}
