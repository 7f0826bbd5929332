/*
 * Shapes for a reporting dashboard, one class per panel. The panels are a top-line status block, a
 * profitability breakdown, cash flow with a daily series, product, category and client rankings,
 * losses and stalled stock, and a list of alerts. The container panels nest the item classes
 * defined after them. The classes hold no logic, and every list and the Parametros dictionary
 * starts empty, so a panel with no data holds empty collections rather than null.
 */
using System;
using System.Collections.Generic;

namespace OBBETIX.StoreLogic.DTOs.Reportes.Dashboard
{
    public class DashboardSemáforoDTO
    {
        public decimal UtilidadNetaReal { get; set; }
        public decimal MargenNetoPorcentaje { get; set; }
        public decimal VentasTotales { get; set; }
        public decimal CobradoRealCaja { get; set; }
        public decimal CarteraPorCobrar { get; set; }
        /// <summary>
        /// The two Count fields are int, while money and percentages are decimal throughout.
        /// </summary>
        public int CreditosVencidosCount { get; set; }
        public decimal DeudaProveedores { get; set; }
        public int FacturasPorVencerCount { get; set; }

        // Variaciones frente al período anterior
        public decimal VariacionUtilidadNetaPct { get; set; }
        public decimal VariacionMargenNetoPp { get; set; }
        public decimal VariacionVentasPct { get; set; }
        public decimal VariacionCobradoPct { get; set; }
    }

    public class DashboardCascadaRentabilidadDTO
    {
        public decimal Ventas { get; set; }
        public decimal CMV { get; set; }
        public decimal UtilidadBruta { get; set; }
        public decimal MargenBrutoPorcentaje { get; set; }
        public decimal GastosOperativos { get; set; }
        public decimal PerdidasInventario { get; set; }
        public decimal UtilidadNeta { get; set; }
        public decimal MargenNetoPorcentaje { get; set; }
    }

    public class DashboardFlujoCajaDTO
    {
        public decimal TotalIngresos { get; set; }
        public decimal TotalEgresos { get; set; }
        public decimal FlujoNeto { get; set; }
        /// <summary>
        /// The three lists start empty, and the totals above are separate fields that this class
        /// does not sum from them.
        /// </summary>
        public List<DashboardDesgloseFormaPagoDTO> IngresosPorFormaPago { get; set; } = new();
        public List<DashboardDesgloseGastoCategoriaDTO> EgresosPorCategoria { get; set; } = new();
        public List<DashboardFlujoDiarioDTO> SerieDiaria { get; set; } = new();
    }

    public class DashboardDesgloseFormaPagoDTO
    {
        public string FormaPago { get; set; } = string.Empty;
        public decimal Monto { get; set; }
        public decimal Porcentaje { get; set; }
        /// <summary>
        /// ColorBadge is a plain string, and nothing here restricts its values.
        /// </summary>
        public string ColorBadge { get; set; } = string.Empty;
    }

    public class DashboardDesgloseGastoCategoriaDTO
    {
        public string Categoria { get; set; } = string.Empty;
        public decimal Monto { get; set; }
        public decimal Porcentaje { get; set; }
        public string ColorBadge { get; set; } = string.Empty;
    }

    public class DashboardFlujoDiarioDTO
    {
        public DateTime Fecha { get; set; }
        public string EtiquetaFecha { get; set; } = string.Empty;
        public decimal Ingresos { get; set; }
        public decimal Egresos { get; set; }
        public decimal SaldoNetoDia { get; set; }
        /// <summary>
        /// Fecha holds the day as a DateTime while EtiquetaFecha holds a separate display label, so
        /// the two are set independently.
        /// </summary>
        public decimal SaldoAcumuladoRunning { get; set; }
    }

    public class DashboardRentabilidadProductoDTO
    {
        public List<DashboardTopProductoUtilidadItemDTO> TopProductosPorUtilidad { get; set; } = new();
        public List<DashboardTopCategoriaItemDTO> TopCategorias { get; set; } = new();
        public List<DashboardTopClienteItemDTO> TopClientes { get; set; } = new();
    }

    public class DashboardTopProductoUtilidadItemDTO
    {
        /// <summary>
        /// Posicion is an explicit rank field, so the rank does not depend on list order.
        /// </summary>
        public int Posicion { get; set; }
        public int IdProducto { get; set; }
        public string Codigo { get; set; } = string.Empty;
        public string ProductoNombre { get; set; } = string.Empty;
        public string Categoria { get; set; } = string.Empty;
        public int UnidadesVendidas { get; set; }
        public decimal TotalIngreso { get; set; }
        public decimal TotalCMV { get; set; }
        public decimal UtilidadBruta { get; set; }
        public decimal MargenBrutoPorcentaje { get; set; }
    }

    public class DashboardTopCategoriaItemDTO
    {
        public int Posicion { get; set; }
        public string Categoria { get; set; } = string.Empty;
        public int UnidadesVendidas { get; set; }
        public decimal TotalVenta { get; set; }
        public decimal UtilidadEstimada { get; set; }
    }

    public class DashboardTopClienteItemDTO
    {
        public int Posicion { get; set; }
        /// <summary>
        /// Nullable, so a ranking row can carry a client name with no client id.
        /// </summary>
        public int? IdCliente { get; set; }
        public string ClienteNombre { get; set; } = string.Empty;
        public int TotalComprasRealizadas { get; set; }
        public decimal TotalComprado { get; set; }
    }

    public class DashboardFugasCapitalDTO
    {
        /// <summary>
        /// A field of its own, held apart from the rows in TopProductosMermados.
        /// </summary>
        public decimal TotalPerdidasMermas { get; set; }
        public List<DashboardMermaProductoItemDTO> TopProductosMermados { get; set; } = new();
        public List<DashboardGastoCategoriaItemDTO> TopCategoriasGasto { get; set; } = new();
        public List<DashboardProductoEstancadoItemDTO> ProductosEstancados { get; set; } = new();
    }

    public class DashboardMermaProductoItemDTO
    {
        public int IdProducto { get; set; }
        public string ProductoNombre { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, so a loss row need not name a presentation.
        /// </summary>
        public string? Presentacion { get; set; }
        public int UnidadesPerdidas { get; set; }
        public decimal CostoTotalPerdida { get; set; }
        public string MotivoFrecuente { get; set; } = string.Empty;
    }

    public class DashboardGastoCategoriaItemDTO
    {
        public string Categoria { get; set; } = string.Empty;
        public decimal MontoTotal { get; set; }
        public decimal PorcentajeDelTotal { get; set; }
        public int CantidadRegistros { get; set; }
    }

    public class DashboardProductoEstancadoItemDTO
    {
        public int IdProducto { get; set; }
        public string Codigo { get; set; } = string.Empty;
        public string ProductoNombre { get; set; } = string.Empty;
        public int StockActual { get; set; }
        public decimal CapitalInmovilizado { get; set; }
        public int DiasSinVentas { get; set; }
    }

    public class DashboardAlertasAccionablesDTO
    {
        public List<DashboardAlertaItemDTO> Alertas { get; set; } = new();
    }

    public class DashboardAlertaItemDTO
    {
        /// <summary>STOCK_CRITICO, CREDITO_VENCIDO, FACTURA_POR_VENCER o CAJA_DESCUADRADA.</summary>
        public string Tipo { get; set; } = string.Empty;
        /// <summary>CRITICA, ALTA o MEDIA.</summary>
        public string Severidad { get; set; } = string.Empty;
        /// <summary>
        /// Tipo and Severidad are free strings, and their allowed values are only documented, not
        /// enforced by a type.
        /// </summary>
        public string Titulo { get; set; } = string.Empty;
        public string Descripcion { get; set; } = string.Empty;
        public string AccionLabel { get; set; } = string.Empty;
        /// <summary>
        /// AccionRuta travels with the Parametros dictionary, whose values are typed object, so
        /// readers must cast them.
        /// </summary>
        public string AccionRuta { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty dictionary, so a new alert never has null parameters.
        /// </summary>
        public Dictionary<string, object> Parametros { get; set; } = new();
    }
}
