/*
 * Holds the in-memory working state of the sales, purchase, inventory and finance modules in one
 * object, so every holder of the same instance reads and writes the same values. ResetAll clears
 * all four together. The purchase state carries a document header, its cart lines, extra costs and
 * inline payments, while the finance and inventory states keep filters, paging and selection. Each
 * Reset shown here sets every property back to the value its initializer gives, so a reset object
 * matches a new one, except that date defaults are read from the clock again at reset time.
 */
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Inventario;

namespace OBBETIX.Desktop.Services.State;

public class AppStateStore : IAppStateStore
{
    /// <summary>
    /// Has no initializer because it is built in the constructor, which has to pass the currency
    /// service into it.
    /// </summary>
    public VentaModuleState Ventas { get; }
    public CompraModuleState Compras { get; } = new();
    public InventarioModuleState Inventario { get; } = new();
    public FinanzasModuleState Finanzas { get; } = new();

    /// <summary>
    /// The currency service is optional; when it is omitted, null is passed to VentaModuleState
    /// unchanged.
    /// </summary>
    public AppStateStore(OBBETIX.Desktop.Services.Finanzas.ICurrencyStateService? currencyStateService = null)
    {
        Ventas = new VentaModuleState(currencyStateService);
    }

    /// <summary>
    /// Calls each module's own Reset, so a module's cleanup rules stay inside that module's class.
    /// </summary>
    public void ResetAll()
    {
        Ventas.Reset();
        Compras.Reset();
        Inventario.Reset();
        Finanzas.Reset();
    }
}

public class CompraModuleState
{
    public int? IdCotizacionCargada { get; set; }

    public string TipoDocumento { get; set; } = "Factura";
    public string NumeroDocumento { get; set; } = string.Empty;
    /// <summary>
    /// Uses DateTime.Now, so the default keeps the time of day, unlike the finance filters, which
    /// use DateTime.Today (midnight).
    /// </summary>
    public DateTime? FechaEmision { get; set; } = DateTime.Now;
    public DateTime? FechaVencimiento { get; set; }
    public Proveedor? SelectedProveedor { get; set; }
    public decimal DescuentoTotal { get; set; }
    public string EstadoOrdenInicial { get; set; } = "RECIBIDA";
    public string? PaisOrigen { get; set; }
    public string? PaisDestino { get; set; }
    public decimal PorcentajeComisionPlataforma { get; set; }
    public string MetodoProrrateo { get; set; } = "VALOR";
    public bool IncluirDatosEnvio { get; set; }
    public string AgenciaTransporteNombre { get; set; } = string.Empty;
    public string TipoEnvio { get; set; } = string.Empty;
    public string NumeroGuia { get; set; } = string.Empty;
    public string DireccionDestino { get; set; } = string.Empty;
    public DateTime? FechaSalida { get; set; }
    public int? DiasEstimadosEntrega { get; set; }
    public DateTime? FechaLlegadaEstimada { get; set; }
    public string? RutaComprobantePago { get; set; }
    public string? RutaDocumentoFactura { get; set; }
    public string? Observaciones { get; set; }

    /// <summary>
    /// The setters allow a list to be replaced, but Reset clears whichever list instance is held at
    /// that moment.
    /// </summary>
    public List<CompraCartLineItemState> CartLines { get; set; } = new();
    public List<CompraCostoAdicionalState> CostosAdicionalesList { get; set; } = new();
    public List<CompraPagoInlineState> PagosList { get; set; } = new();

    public void Reset()
    {
        IdCotizacionCargada = null;
        TipoDocumento = "Factura";
        NumeroDocumento = string.Empty;
        FechaEmision = DateTime.Now;
        FechaVencimiento = null;
        SelectedProveedor = null;
        DescuentoTotal = 0;
        EstadoOrdenInicial = "RECIBIDA";
        PaisOrigen = null;
        PaisDestino = null;
        PorcentajeComisionPlataforma = 0;
        MetodoProrrateo = "VALOR";
        IncluirDatosEnvio = false;
        AgenciaTransporteNombre = string.Empty;
        TipoEnvio = string.Empty;
        NumeroGuia = string.Empty;
        DireccionDestino = string.Empty;
        FechaSalida = null;
        DiasEstimadosEntrega = null;
        FechaLlegadaEstimada = null;
        RutaComprobantePago = null;
        RutaDocumentoFactura = null;
        Observaciones = null;
        // Clear empties the existing lists in place instead of allocating new ones, so any caller
        // still holding a reference also sees them emptied.
        CartLines.Clear();
        CostosAdicionalesList.Clear();
        PagosList.Clear();
    }
}

public class CompraPagoInlineState
{
    public int FormaPagoId { get; set; }
    public string FormaPagoNombre { get; set; } = string.Empty;
    public string Moneda { get; set; } = "USD";
    public decimal Monto { get; set; }
    public decimal TasaCambio { get; set; } = 1.0m;
    public decimal MontoBase { get; set; }
    public string NumeroOperacion { get; set; } = string.Empty;
}

/// <summary>
/// Primary-constructor parameters are copied into settable properties, so a line can be edited
/// after it is created.
/// </summary>
public class CompraCartLineItemState(
    Producto producto,
    PresentacionProducto presentacion,
    int cantidadPresentacion,
    decimal costoUnitario,
    decimal alto,
    decimal ancho,
    decimal largo,
    string? linkAnuncio)
{
    public Producto Producto { get; set; } = producto;
    public PresentacionProducto Presentacion { get; set; } = presentacion;
    public int CantidadPresentacion { get; set; } = cantidadPresentacion;
    public decimal CostoUnitario { get; set; } = costoUnitario;
    public decimal Alto { get; set; } = alto;
    public decimal Ancho { get; set; } = ancho;
    public decimal Largo { get; set; } = largo;
    public string? LinkAnuncio { get; set; } = linkAnuncio;

    /// <summary>
    /// Falls back to 1 when there is no presentation or its Unidades is zero or negative, so the
    /// derived values below never multiply or divide by zero.
    /// </summary>
    public int UnidadesPorPresentacion => Presentacion == null || Presentacion.Unidades <= 0 ? 1 : Presentacion.Unidades;
    /// <summary>
    /// Example: a presentation of 12 units bought 3 times gives 36 base units.
    /// </summary>
    public int CantidadBaseTotal => UnidadesPorPresentacion * CantidadPresentacion;
    /// <summary>
    /// Priced per presentation, not per unit: 3 presentations at 24.00 give 72.00.
    /// </summary>
    public decimal Subtotal => CantidadPresentacion * CostoUnitario;
    /// <summary>
    /// Spreads the presentation cost over its units: 24.00 / 12 = 2.00 per unit.
    /// </summary>
    public decimal CostoBaseUnitarioFactura => UnidadesPorPresentacion > 0 ? CostoUnitario / UnidadesPorPresentacion : CostoUnitario;
    /// <summary>
    /// The dimensions are per presentation. Example: 50 × 40 × 30 = 60,000, divided by 1,000,000
    /// gives 0.06, and 3 presentations give 0.18.
    /// </summary>
    public decimal CBM => ((Alto * Ancho * Largo) / 1000000m) * CantidadPresentacion;
}

/// <summary>
/// Only the concept and amount are required; category, allocation method and expense id default to
/// "ORIGEN", "AUTOMATICO" and null.
/// </summary>
public class CompraCostoAdicionalState(string concepto, decimal monto, string categoriaCosto = "ORIGEN", string metodoProrrateo = "AUTOMATICO", int? idGasto = null)
{
    public string Concepto { get; set; } = concepto;
    public decimal Monto { get; set; } = monto;
    public string CategoriaCosto { get; set; } = categoriaCosto;
    public string MetodoProrrateo { get; set; } = metodoProrrateo;
    public int? IdGasto { get; set; } = idGasto;
}

public class FinanzasModuleState
{
    /// <summary>
    /// Year and month are taken from the clock when the object is built, and again when Reset runs.
    /// </summary>
    public int AnioSeleccionado { get; set; } = DateTime.Today.Year;
    public int MesSeleccionado { get; set; } = DateTime.Today.Month;
    public string TextoBusqueda { get; set; } = string.Empty;
    public bool KpiBannerExpandido { get; set; } = true;

    public DateTime? FechaFiltroGastos { get; set; } = DateTime.Today;
    public string SearchTextGastos { get; set; } = string.Empty;
    public string? SelectedConceptoGasto { get; set; }

    public DateTime? FechaFiltroCaja { get; set; } = DateTime.Today;

    public void Reset()
    {
        AnioSeleccionado = DateTime.Today.Year;
        MesSeleccionado = DateTime.Today.Month;
        TextoBusqueda = string.Empty;
        KpiBannerExpandido = true;
        FechaFiltroGastos = DateTime.Today;
        SearchTextGastos = string.Empty;
        SelectedConceptoGasto = null;
        FechaFiltroCaja = DateTime.Today;
    }
}

public class InventarioModuleState
{
    public string FiltroBusqueda { get; set; } = string.Empty;
    /// <summary>
    /// A nullable flag, so it has three states; Reset returns it to null.
    /// </summary>
    public bool? FiltroStock { get; set; }
    public bool KpiBannerExpandido { get; set; } = true;
    public int? ProductoSeleccionadoId { get; set; }
    public string SearchText { get; set; } = string.Empty;
    public int? SelectedCategoriaId { get; set; }
    public int ActiveTab { get; set; } = 0;
    public int Page { get; set; } = 0;
    /// <summary>
    /// Page starts at 0 with 25 rows per page, both here and after Reset.
    /// </summary>
    public int RowsPerPage { get; set; } = 25;

    public void Reset()
    {
        FiltroBusqueda = string.Empty;
        FiltroStock = null;
        KpiBannerExpandido = true;
        ProductoSeleccionadoId = null;
        SearchText = string.Empty;
        SelectedCategoriaId = null;
        ActiveTab = 0;
        Page = 0;
        RowsPerPage = 25;
    }
}
