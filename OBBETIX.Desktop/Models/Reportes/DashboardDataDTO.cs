/*
 * Carries one dashboard period's figures: headline totals and counts, recent sales, active
 * shipments, logistics metrics, stock alerts, chart series and top lists. Every list starts empty
 * and every array as Array.Empty, so a fresh instance shows no rows rather than failing on null.
 * Totals are decimal while chart series are double, so whoever fills the charts converts.
 */
namespace OBBETIX.Desktop.Models.Reportes;

public class DashboardDataDTO
{
    public DateTime FechaInicio { get; set; }
    public DateTime FechaFin { get; set; }
    public string PeriodoEtiqueta { get; set; } = string.Empty;

    public decimal TotalVentas { get; set; }
    public int CantidadVentas { get; set; }
    /// <summary>
    /// Decimal and may be negative; nothing here bounds it.
    /// </summary>
    public decimal VariacionVentasPorcentaje { get; set; }
    public decimal TotalVentasContado { get; set; }
    public decimal TotalVentasCredito { get; set; }
    public decimal TotalCompras { get; set; }
    public int CantidadCompras { get; set; }
    public decimal TotalGastosOperativos { get; set; }
    public decimal TotalGastosLogistica { get; set; }
    /// <summary>
    /// Derived, not stored: e.g. 120 operating plus 30 logistics gives 150, and setting either part
    /// changes it.
    /// </summary>
    public decimal TotalGastos => TotalGastosOperativos + TotalGastosLogistica;
    public int CantidadGastos { get; set; }
    public decimal TotalPerdidas { get; set; }
    public int TotalUnidadesPerdidas { get; set; }
    public decimal TotalEntradasCaja { get; set; }
    public decimal TotalSalidasCaja { get; set; }
    public decimal CostoMercanciaVendida { get; set; }
    public int OrdenesComprasActivasCount { get; set; }

    public List<DashboardUltimaVentaItem> UltimasVentas { get; set; } = new();
    public List<DashboardEnvioActivoItem> EnviosActivos { get; set; } = new();
    /// <summary>
    /// Created with the instance, so its four metrics read 0 until filled.
    /// </summary>
    public DashboardMetricasLogistica MetricasLogistica { get; set; } = new();
    public List<DashboardAlertaStockItem> AlertasStockCritico { get; set; } = new();

    /// <summary>
    /// Labels and the four series are separate arrays; nothing here keeps their lengths equal, so
    /// index i of each must be filled for the same point.
    /// </summary>
    public string[] ChartLineLabels { get; set; } = Array.Empty<string>();
    public double[] ChartLineVentas { get; set; } = Array.Empty<double>();
    public double[] ChartLineGastos { get; set; } = Array.Empty<double>();
    public double[] ChartLineUtilidadNeta { get; set; } = Array.Empty<double>();
    public double[] ChartLineRunningBalance { get; set; } = Array.Empty<double>();

    public List<DashboardDesgloseItem> DesgloseIngresos { get; set; } = new();
    /// <summary>
    /// Each breakdown comes twice, as item rows with amount and percentage and as label and data
    /// arrays for a chart; the two are set independently.
    /// </summary>
    public string[] ChartIngresosLabels { get; set; } = Array.Empty<string>();
    public double[] ChartIngresosData { get; set; } = Array.Empty<double>();
    public List<DashboardDesgloseItem> DesgloseEgresos { get; set; } = new();
    public string[] ChartEgresosLabels { get; set; } = Array.Empty<string>();
    public double[] ChartEgresosData { get; set; } = Array.Empty<double>();

    public List<DashboardTopProductoItem> TopProductos { get; set; } = new();
    public List<DashboardTopProductoRotacionItem> TopProductosRotacion { get; set; } = new();
    public List<DashboardTopCategoriaItem> TopCategorias { get; set; } = new();
    public List<DashboardTopClienteItem> TopClientes { get; set; } = new();
    public List<DashboardTopProveedorItem> TopProveedores { get; set; } = new();
}

public class DashboardUltimaVentaItem
{
    public int IdVenta { get; set; }
    public string NumeroComprobante { get; set; } = string.Empty;
    public string ClienteNombre { get; set; } = string.Empty;
    public decimal Total { get; set; }
    public string EstadoPago { get; set; } = string.Empty;
    public DateTime Fecha { get; set; }
}

public class DashboardEnvioActivoItem
{
    public int IdCompra { get; set; }
    public string CodigoOrden { get; set; } = string.Empty;
    public string NumeroGuia { get; set; } = string.Empty;
    public string EmpresaEnvio { get; set; } = string.Empty;
    public string TipoTransporte { get; set; } = string.Empty;
    public string EstadoTexto { get; set; } = string.Empty;
    /// <summary>
    /// An int, so progress is held in whole percents.
    /// </summary>
    public int PorcentajeProgreso { get; set; }
}

public class DashboardMetricasLogistica
{
    public decimal TotalCBM { get; set; }
    public decimal TotalPesoKg { get; set; }
    public decimal CostoBaseFob { get; set; }
    public decimal CostosAdicionalesLanded { get; set; }
}

public class DashboardAlertaStockItem
{
    public int IdProducto { get; set; }
    public string Codigo { get; set; } = string.Empty;
    public string ProductoNombre { get; set; } = string.Empty;
    public string Presentacion { get; set; } = string.Empty;
    public int UnidadesRestantes { get; set; }
    public int StockBaseTotal { get; set; }
    public int StockMinimo { get; set; }
}

public class DashboardDesgloseItem
{
    public string Etiqueta { get; set; } = string.Empty;
    public decimal Monto { get; set; }
    /// <summary>
    /// Held as given; it is not derived from Monto in this class.
    /// </summary>
    public decimal Porcentaje { get; set; }
    public string ColorBadge { get; set; } = string.Empty;
}

public class DashboardTopProductoItem
{
    /// <summary>
    /// Posicion is a plain int set by the filler; lists are not sorted by it here.
    /// </summary>
    public int Posicion { get; set; }
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string Categoria { get; set; } = string.Empty;
    public int UnidadesVendidas { get; set; }
    public decimal TotalVenta { get; set; }
}

/// <summary>
/// Unlike the other top items, this one has no Posicion field.
/// </summary>
public class DashboardTopProductoRotacionItem
{
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public int UnidadesVendidasPeriodo { get; set; }
    public decimal TotalVenta { get; set; }
}

public class DashboardTopCategoriaItem
{
    public int Posicion { get; set; }
    public string Categoria { get; set; } = string.Empty;
    public int UnidadesVendidas { get; set; }
    public decimal TotalVenta { get; set; }
}

public class DashboardTopClienteItem
{
    public int Posicion { get; set; }
    public string ClienteNombre { get; set; } = string.Empty;
    public int TotalComprasRealizadas { get; set; }
    public decimal TotalComprado { get; set; }
}

public class DashboardTopProveedorItem
{
    public int Posicion { get; set; }
    public string ProveedorNombre { get; set; } = string.Empty;
    public int TotalFacturas { get; set; }
    public decimal TotalPagado { get; set; }
}
