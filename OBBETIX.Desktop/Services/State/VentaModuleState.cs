/*
 * Holds the sale being built on the sales screen: the header fields, the customer, the discount
 * input, an optionally loaded quotation, the inline payment inputs, the cart lines and the
 * payments entered so far. Both constructors end in Reset. Reset puts every field back to its
 * default and takes the currency from the optional currency service's base code, falling back to
 * "USD" when there is no service or the code is blank.
 */
using OBBETIX.Desktop.Services.Finanzas;
using OBBETIX.StoreLogic.Entities.Inventario;

namespace OBBETIX.Desktop.Services.State
{
    public partial class VentaModuleState
    {
        private readonly ICurrencyStateService? _currencyStateService;

        public VentaModuleState() : this(null) { }

        public VentaModuleState(ICurrencyStateService? currencyStateService)
        {
            _currencyStateService = currencyStateService;
            // Runs after the property initializers, so CartLines and PagosInline already exist
            // when Reset clears them. Reset is also the only place that sets SelectedMonedaCodigo
            // and MonedaCambio, which have no initializer.
            Reset();
        }


        // Header state
        public string TipoDocumento { get; set; } = "Factura";
        public string NumeroComprobante { get; set; } = string.Empty;
        public string TipoVenta { get; set; } = "CONTADO";
        public DateTime? FechaVenta { get; set; } = DateTime.Today;
        /// <summary>
        /// Now rather than Today keeps the time of day. A reset at 15:20 gives a due date 30 days
        /// later at 15:20, while FechaVenta is set to midnight.
        /// </summary>
        public DateTime? FechaVencimiento { get; set; } = DateTime.Now.AddDays(30);

        // Cliente state
        public int ClienteId { get; set; } = 0;
        public string ClienteDocumento { get; set; } = string.Empty;
        public string ClienteNombre { get; set; } = string.Empty;
        public string ClienteTelefono { get; set; } = string.Empty;
        public string ClienteCorreo { get; set; } = string.Empty;
        public string ClienteIdioma { get; set; } = "Español";
        public string ClienteDireccion { get; set; } = string.Empty;

        // Totals and Discount state
        public string TipoDescuento { get; set; } = "PORCENTAJE";
        public decimal ValorDescuentoInput { get; set; } = 0;

        // Quote loading state
        public int? IdCotizacionCargada { get; set; } = null;
        public string CotizacionNumeroReferencia { get; set; } = string.Empty;

        // Checkout inline state
        public int SelectedFormaPagoId { get; set; } = 1;
        public string SelectedMonedaCodigo { get; set; }

        public void Reset()
        {
            CartLines.Clear();
            PagosInline.Clear();
            ClienteId = 0;
            ClienteDocumento = string.Empty;
            ClienteNombre = string.Empty;
            ClienteTelefono = string.Empty;
            ClienteCorreo = string.Empty;
            ClienteIdioma = "Español";
            ClienteDireccion = string.Empty;
            TipoDocumento = "Factura";
            NumeroComprobante = string.Empty;
            TipoVenta = "CONTADO";
            FechaVenta = DateTime.Today;
            FechaVencimiento = DateTime.Now.AddDays(30);
            TipoDescuento = "PORCENTAJE";
            ValorDescuentoInput = 0;
            IdCotizacionCargada = null;
            CotizacionNumeroReferencia = string.Empty;
            // Read once and used for both currency fields, so SelectedMonedaCodigo and
            // MonedaCambio always start out equal.
            var moneda = _currencyStateService?.CodigoBase;
            SelectedFormaPagoId = 1;
            SelectedMonedaCodigo = !string.IsNullOrWhiteSpace(moneda) ? moneda : "USD";
            MontoPagoInlineInput = 0;
            NumeroOperacionInlineInput = string.Empty;
            MonedaCambio = !string.IsNullOrWhiteSpace(moneda) ? moneda : "USD";
        }
        public decimal MontoPagoInlineInput { get; set; } = 0;
        public string NumeroOperacionInlineInput { get; set; } = string.Empty;
        public string MonedaCambio { get; set; }

        // Cart lines list
        public List<VentaCartLineItemState> CartLines { get; set; } = new();

        // Pagos inline list
        public List<VentaPagoInlineState> PagosInline { get; set; } = new();
    }

    public class VentaCartLineItemState
    {
        public Producto Producto { get; set; }
        public PresentacionProducto Presentacion { get; set; }
        public decimal PrecioUnitario { get; set; }
        public int Cantidad { get; set; }
        /// <summary>
        /// Computed on each read and never stored: a PrecioUnitario of 12.50 with a Cantidad of 4
        /// gives 50.00, and changing either property changes the result.
        /// </summary>
        public decimal Subtotal => PrecioUnitario * Cantidad;
        public VentaCartLineItemState(Producto producto, PresentacionProducto presentacion, decimal precioUnitario, int cantidad)
        {
            Producto = producto;
            Presentacion = presentacion;
            PrecioUnitario = precioUnitario;
            Cantidad = cantidad;
        }
    }

    /// <summary>
    /// Keeps the amount in its own currency alongside the exchange rate and MontoBase.
    /// IdCuentaBancaria defaults to null when no bank account is given.
    /// </summary>
    public record VentaPagoInlineState(
        int FormaPagoId,
        string FormaPagoNombre,
        decimal Monto,
        string Moneda,
        decimal TasaCambio,
        decimal MontoBase,
        string NumeroOperacion,
        long? IdCuentaBancaria = null
    );
}
