using OBBETIX.Desktop.Components.Forms.Common;
using OBBETIX.Desktop.Services.State;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Inventario;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using OBBETIX.Desktop.Extensions;
using System.Security.Claims;
using OBBETIX.Desktop.Services;
using Microsoft.JSInterop;
using ZenvaRa.Moneda.Shared.DTOs;

namespace OBBETIX.Desktop.Components.Pages.Ventas
{
    public partial class NuevaVenta : ComponentBase, IDisposable
    {
        // Older version of the page state and handlers (repeats NuevaVenta.razor.cs and NuevaVenta.PagosEsperaTicket.razor.cs); only BuildRenderTree below is used.
#if false
        /// <summary>
        /// The selected customer and the editable values shown in the form. The text fields write
        /// straight into these strings.
        /// </summary>
        private OBBETIX.StoreLogic.Entities.Comercial.Cliente? _clienteSeleccionado;
        private string _clienteDocumento = string.Empty;
        private string _clienteNombre = string.Empty;
        private string _clienteTelefono = string.Empty;
        private string _clienteCorreo = string.Empty;
        private string _clienteDireccion = string.Empty;

        /// <summary>
        /// Starts null. The date picker writes it directly, with no other side effect.
        /// </summary>
        private DateTime? _fechaVenta = null;

        private OBBETIX.Desktop.Components.Forms.Common.SelectorProductoControl? _selectorProductoControl;

        /// <summary>
        /// The dialog result is not awaited. The chosen customer arrives through the
        /// OnClienteSeleccionado callback. The search starts pre-filtered with the document typed
        /// so far, or with empty text.
        /// </summary>
        private async Task OpenBuscarClienteAsync()
        {
            var parameters = new DialogParameters<ZenvaRa.UI.Shared.Components.Dialogs.Comercial.BuscarClienteDialog>
            {
                { x => x.FiltroInicial, _clienteDocumento ?? string.Empty },
                { x => x.OnClienteSeleccionado, EventCallback.Factory.Create<Cliente?>(this, OnClienteSelectedChanged) }
            };
            var options = new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = false, CloseOnEscapeKey = true };
            await _dialogService.ShowAsync<ZenvaRa.UI.Shared.Components.Dialogs.Comercial.BuscarClienteDialog>("Consultar Clientes", parameters, options);
        }

        /// <summary>
        /// Here the result is awaited. Only a Cliente in the result data is selected, so a
        /// cancelled dialog or any other data leaves the current customer untouched.
        /// </summary>
        private async Task OpenNuevoClienteModalAsync()
        {
            var parameters = new DialogParameters<ZenvaRa.UI.Shared.Components.Dialogs.Comercial.AgregarClienteDialog>
            {
            };
            var options = new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true, CloseOnEscapeKey = true };
            var dialog = await _dialogService.ShowAsync<ZenvaRa.UI.Shared.Components.Dialogs.Comercial.AgregarClienteDialog>("Nuevo Cliente", parameters, options);
            var result = await dialog.Result;

            if (result != null && result.Data is OBBETIX.StoreLogic.Entities.Comercial.Cliente nuevoCliente)
            {
                OnClienteSelectedChanged(nuevoCliente);
            }
        }

        private string _tipoDocumento = "TICKET";
        private string _tipoVenta = "CONTADO"; // "CONTADO" o "CRÉDITO"

        private async Task OnTipoDocumentoChanged(string newTipoDoc)
        {
            _tipoDocumento = newTipoDoc;
        }

        private void OnTipoVentaChanged(string newTipoVenta)
        {
            _tipoVenta = newTipoVenta;
        }

        // Moneda y pagos inline
        private List<ZenvaRa.Moneda.Shared.DTOs.MonedaDto> _monedasList = new();

        /// <summary>
        /// Currencies the clerk can pay in. A currency qualifies when at least one active payment
        /// method uses it. The base currency always qualifies, even with no method of its own. If
        /// either list is null the selector is empty.
        /// </summary>
        private IEnumerable<ZenvaRa.Moneda.Shared.DTOs.MonedaDto> MonedasDisponiblesParaPago
        {
            get
            {
                if (_formasPagoList == null || _monedasList == null) return Enumerable.Empty<ZenvaRa.Moneda.Shared.DTOs.MonedaDto>();
                
                // Obtener monedas (IdMoneda) de todos los métodos de pago activos
                var cuentasActivas = _formasPagoList
                    .Where(fp => fp.Activo)
                    .Select(fp => fp.IdMoneda)
                    .Distinct()
                    .ToHashSet();

                return _monedasList.Where(m => 
                {
                    // Non-positive ids are rejected before the base-currency check, so even a base
                    // currency with Id 0 or below is not offered.
                    if (m.Id <= 0) return false;
                    // Si no es Código 1 (Base), verificar si tiene al menos un método de pago/cuenta
                    return cuentasActivas.Contains(m.Id) || m.Codigo == CurrencyFormatExtensions.BaseCurrencyCode;
                });
            }
        }

        /// <summary>
        /// Currencies offered in the change (vuelto) selector. With no exchange rates loaded, every
        /// currency is listed. Otherwise the base currency always stays. Any other currency stays
        /// only if its newest rate converts into the base currency or into a currency coded "BASE".
        /// A currency with no rates, or whose newest rate points elsewhere, is dropped.
        /// </summary>
        private IEnumerable<ZenvaRa.Moneda.Shared.DTOs.MonedaDto> MonedasDisponiblesParaCambio
        {
            get
            {
                // Null lists or an empty rate list fall back to the full currency list. If that
                // list is null too, the result is an empty sequence.
                if (_cambiosMoneda == null || !_cambiosMoneda.Any() || _monedasList == null) 
                    return _monedasList ?? Enumerable.Empty<ZenvaRa.Moneda.Shared.DTOs.MonedaDto>();

                return _monedasList.Where(m => 
                {
                    if (m.Codigo == CurrencyFormatExtensions.BaseCurrencyCode) return true;

                    // Obtener el tipo de cambio más reciente para esta moneda
                    var cambiosMoneda = _cambiosMoneda.Where(c => c.IdMonedaOrigen == m.Id).ToList();
                    if (!cambiosMoneda.Any()) return false;

                    // Only the newest rate per origin currency counts, ordered by Fecha.
                    // RecalcularMontosPagosInline picks its rate the same way, so both places
                    // agree on which rate is in force.
                    var tipoCambioVigente = cambiosMoneda.OrderByDescending(c => c.Fecha).First();
                    // First() requires the newest rate's destination currency to be present in
                    // _monedasList.
                    var equivaleBase = _monedasList.First(mon => mon.Id == tipoCambioVigente.IdMonedaDestino);
                    
                    // Si la tasa apunta a la moneda base, mostramos el código directo. Si no, el equivalente visual.
                    return equivaleBase.Codigo == CurrencyFormatExtensions.BaseCurrencyCode || equivaleBase.Codigo == "BASE";
                });
            }
        }
        /// <summary>
        /// Exchange rates. For each origin currency only the entry with the newest Fecha is used.
        /// </summary>
        private List<ZenvaRa.Moneda.Shared.DTOs.CambioMonedaDto> _cambiosMoneda = new();

        // Forma de pago seleccionada (MudSelect por id).
        private int _selectedFormaPagoId = 0;
        /// <summary>
        /// Derived from _selectedFormaPagoId. Returns null when the id is 0 or no longer in
        /// _formasPagoList. Assigning null stores 0, which means no method is selected.
        /// </summary>
        private FormaPago? _selectedFormaPago
        {
            get => _formasPagoList.FirstOrDefault(x => x.IdFormaPago == _selectedFormaPagoId);
            set => _selectedFormaPagoId = value?.IdFormaPago ?? 0;
        }

        /// <summary>
        /// Payment and change currencies both start at the base currency.
        /// </summary>
        private string _selectedMonedaCodigo = CurrencyFormatExtensions.BaseCurrencyCode;
        private string _monedaCambio = CurrencyFormatExtensions.BaseCurrencyCode;
        /// <summary>
        /// Any value other than MONTO is displayed as a percentage.
        /// </summary>
        private string _tipoDescuento = "PORCENTAJE"; // "PORCENTAJE" o "MONTO"
        private decimal _valorDescuentoInput = 0m;

        // Soporte de Impuesto dinámico multipais
        private bool _impuestoActivo = false;
        /// <summary>
        /// Defaults in force until changed. The tax row stays hidden while _impuestoActivo is
        /// false.
        /// </summary>
        private string _tipoImpuesto = "IGV";
        private decimal _porcentajeImpuesto = 18m;

        /// <summary>
        /// Runs when the payment currency changes. First the payment state gets the new name and
        /// symbol. Then EquivBase is recalculated and the component refreshed. Only afterwards is
        /// the choice stored as the user's preferred payment currency and focus sent to the amount
        /// input.
        /// </summary>
        private async void OnMonedaPagoChanged(string newCodigo)
        {
            _selectedMonedaCodigo = newCodigo;
            // Actualizar display
            var nombreMoneda = _monedasList.FirstOrDefault(m => m.Codigo == newCodigo)?.Nombre ?? newCodigo;
            _paymentService.UpdatePayment(_paymentStateId, m => m.SelectedCurrencyDisplay = nombreMoneda);
            // Actualizar símbolo del monto
            var moneda = _monedasList.FirstOrDefault(m => m.Codigo == newCodigo);
            _paymentService.UpdatePayment(_paymentStateId, m => m.CurrencySymbol = moneda?.Simbolo ?? CurrencyFormatExtensions.SimboloBase);
            
            try
            {
                await RecalcularMontosPagosInline();
            }
            catch (Exception)
            {
                // A failed save of the cart keeps the recalculated values on screen.
            }
            await RefreshComponentStateAsync();

            // Guardar preferencia del usuario para el próximo pago
            var user = _serviceProvider.GetRequiredService<CurrentUser>();
            user.MonedaPagoPreferida = newCodigo;
            
            // Focus is moved from script after a 50 ms setTimeout. The optional chaining makes it
            // do nothing when no element has the id customInputMonto. The call is not awaited.
            _ = JS.InvokeVoidAsync("eval", "setTimeout(function(){ document.getElementById('customInputMonto')?.focus(); }, 50);");
        }

        /// <summary>
        /// Recomputes EquivBase for every inline payment from its Monto. The rate is chosen in this
        /// order: the newest CambioMoneda for the currency, then the currency's own Tasa if above
        /// zero, then 1:1. Example: Monto 50 with a newest Valor of 3.80 gives EquivBase 190. With
        /// no rate and Tasa 0 it stays 50.
        /// </summary>
        private async Task RecalcularMontosPagosInline()
        {
            IReadOnlyList<VentaPagoInlineState>? actualizados = null;
            _paymentService.UpdatePayment(_paymentStateId, m =>
            {
                foreach (var pago in m.PagosInline)
                {
                    if (pago.MonedaCodigo == CurrencyFormatExtensions.BaseCurrencyCode)
                    {
                        pago.EquivBase = pago.Monto;
                        continue;
                    }

                    var moneda = _monedasList.FirstOrDefault(mon => mon.Codigo == pago.MonedaCodigo);
                    // A code missing from _monedasList falls back to 1:1 instead of skipping the
                    // row. Every branch assigns EquivBase, so no row keeps a value from an earlier
                    // rate.
                    if (moneda == null)
                    {
                        pago.EquivBase = pago.Monto;
                        continue;
                    }

                    var cambio = _cambiosMoneda
                        .Where(c => c.IdMonedaOrigen == moneda.Id)
                        .OrderByDescending(c => c.Fecha)
                        .FirstOrDefault();

                    // A recorded rate wins over Tasa even when Tasa is set. Tasa is used only when
                    // no CambioMoneda exists for this currency, and only if it is positive.
                    if (cambio != null)
                        pago.EquivBase = pago.Monto * cambio.Valor;
                    else if (moneda.Tasa > 0)
                        pago.EquivBase = pago.Monto * moneda.Tasa;
                    else
                        pago.EquivBase = pago.Monto;
                }
                // The list is captured inside the callback so the sync below sends the collection
                // that was just updated. If the callback never ran, actualizados stays null and
                // nothing is sent. Only a saved cart with a positive IdCotizacion is persisted;
                // the pattern also rules out null.
                actualizados = m.PagosInline;
            });
            // Persistir el EquivBase recalculado en BD si hay carrito guardado
            if (actualizados != null && IdCotizacion is > 0)
                await _syncService.SyncPagosInlineAsync(IdCotizacion.Value, actualizados);
        }

        /// <summary>
        /// Every currency except the base one.
        /// </summary>
        private IEnumerable<ZenvaRa.Moneda.Shared.DTOs.MonedaDto> MonedasDisponibles
            => _monedasList.Where(m => m.Codigo != CurrencyFormatExtensions.BaseCurrencyCode);

        /// <summary>
        /// Switching the payment method always puts the currency back to base. It also clears the
        /// pending amount and operation number, so values typed for the previous method are not
        /// carried over.
        /// </summary>
        private void OnFormaPagoChanged(int idFormaPago)
        {
            _selectedFormaPagoId = idFormaPago;

            // Siempre reseteamos al código 1 (base)
            _selectedMonedaCodigo = CurrencyFormatExtensions.BaseCurrencyCode;
            // If no currency has the base code, the display name falls back to the base code and
            // the symbol to SimboloBase.
            var monedaBase = _monedasList.FirstOrDefault(m => m.Codigo == CurrencyFormatExtensions.BaseCurrencyCode);
            _paymentService.UpdatePayment(_paymentStateId, m =>
            {
                m.SelectedCurrencyDisplay = monedaBase?.Nombre ?? CurrencyFormatExtensions.BaseCurrencyCode;
                m.CurrencySymbol = monedaBase?.Simbolo ?? CurrencyFormatExtensions.SimboloBase;
                m.MontoPagoInlineInput = 0;
                m.NumeroOperacionInlineInput = string.Empty;
            });
        }

        /// <summary>
        /// When a draft cart exists, its change amount is synced before the popover opens.
        /// </summary>
        private async Task ShowPaymentPopoverAsync()
        {
            // Antes de mostrar, sincronizamos carrito pendiente si existe.
            if (IdCotizacion.HasValue)
            {
                await _syncService.SyncVueltoAsync(IdCotizacion.Value, VueltoInline);
            }
            _isPaymentPopoverOpen = true;
            // Focus goes to popoverFormaPago when present. Otherwise it goes to the first
            // focusable element inside wrapperFormaPagoMud. requestAnimationFrame defers this to
            // the browser's next frame, and preventScroll keeps the page from jumping.
            _ = JS.InvokeVoidAsync("eval", "requestAnimationFrame(() => { var ctrl = document.getElementById('popoverFormaPago'); if (ctrl) ctrl.focus({ preventScroll: true }); else { var wrap = document.getElementById('wrapperFormaPagoMud'); if (wrap) { var sel = wrap.querySelector('.mud-select-input, input, [tabindex], .mud-input-field'); if (sel) sel.focus({ preventScroll: true }); } } });");
        }

        private async Task AddInlinePaymentFromKeyboardAsync()
        {
            // The popover is closed before the payment is added, so the keyboard path always
            // leaves it closed.
            _isPaymentPopoverOpen = false;
            AgregarPagoInline();
        }



        /// <summary>
        /// El "toast" post-venta solo debe aparecer en fiscal. Nota de venta y presupuesto
        /// son documentos internos sin envío a SUNAT.
        /// </summary>
        private bool InicializarToastEnvioSunat(string tipoDocumento)
        {
            // Only the codes 01 and 03 count as electronic, compared ordinally. Values such as "1"
            // or " 01" take the non-fiscal path.
            const string tdFactura = "01";
            const string tdBoleta = "03";
            const string claveBandeja = "Ventas.EnviosSunatTab";

            var esDocumentoElectronico =
                string.Equals(tipoDocumento, tdFactura, StringComparison.Ordinal) ||
                string.Equals(tipoDocumento, tdBoleta, StringComparison.Ordinal);

            // The non-fiscal path clears the tray key and document type, so data from an earlier
            // fiscal sale is not reused. _ocultarToastAnimando is left unchanged here.
            if (!esDocumentoElectronico)
            {
                _toastBandejaClave = null;
                _toastBandejaTipoComprobante = null;
                _mostrarToastEnvioSunat = false;
                return false;
            }

            // Returning true tells the caller the toast was set up. This happens only for 01 and
            // 03.
            _toastBandejaClave = claveBandeja;
            _toastBandejaTipoComprobante = tipoDocumento;
            _mostrarToastEnvioSunat = true;
            _ocultarToastAnimando = false;
            return true;
        }

#endif
        /// <summary>
        /// Hand-written render tree. Each sequence number is a fixed literal that the diff uses to
        /// match frames between renders. Numbers must not be computed or moved to a different spot.
        /// Conditional blocks and loops use the same numbers on every pass. Every Open must be
        /// matched by its Close in the same nesting order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pos-screen-layout");

            // Panel lateral
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pos-sidebar");
            builder.AddMarkupContent(4, "<div class=\"pos-section-banner\"><span>DATOS VENTA:</span></div>");

            builder.OpenComponent<MudGrid>(5);
            builder.AddComponentParameter(6, "Spacing", 1);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudItem>(8);
                b2.AddComponentParameter(9, "xs", 12);
                b2.AddAttribute(10, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<MudDatePicker>(11);
                    b3.AddComponentParameter(12, "Label", "FECHA:");
                    b3.AddComponentParameter(13, "Margin", Margin.Dense);
                    b3.AddComponentParameter(14, "Variant", Variant.Outlined);
                    b3.AddComponentParameter(15, "DateFormat", "dd/MM/yyyy");
                    b3.AddComponentParameter(16, "Class", "app-datepicker");
                    b3.AddComponentParameter(17, "Date", _fechaVenta);
                    b3.AddComponentParameter(18, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _fechaVenta = value));
                    b3.CloseComponent();
                }));
                b2.CloseComponent();

                b2.OpenComponent<MudItem>(20);
                b2.AddComponentParameter(21, "xs", 12);
                b2.AddAttribute(22, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<TipoDocumentoSelectorControl>(23);
                    b3.AddComponentParameter(24, "Label", "TIPO DOC:");
                    b3.AddComponentParameter(25, "Value", TipoDocumento);
                    b3.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTipoDocumentoChanged));
                    b3.AddComponentParameter(27, "Margin", Margin.Dense);
                    b3.AddComponentParameter(28, "Variant", Variant.Outlined);
                    b3.CloseComponent();
                }));
                b2.CloseComponent();

                b2.OpenComponent<MudItem>(30);
                b2.AddComponentParameter(31, "xs", 12);
                b2.AddAttribute(32, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<MudSelect<string>>(33);
                    b3.AddComponentParameter(34, "Label", "TIPO VENTA:");
                    b3.AddComponentParameter(35, "Value", TipoVenta);
                    b3.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTipoVentaChanged));
                    b3.AddComponentParameter(37, "Margin", Margin.Dense);
                    b3.AddComponentParameter(38, "Variant", Variant.Outlined);
                    b3.AddAttribute(39, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudSelectItem<string>>(40);
                        b4.AddComponentParameter(41, "Value", "CONTADO");
                        b4.AddAttribute(42, "ChildContent", (RenderFragment)(b5 => b5.AddContent(43, "CONTADO")));
                        b4.CloseComponent();

                        b4.OpenComponent<MudSelectItem<string>>(45);
                        b4.AddComponentParameter(46, "Value", "CRÉDITO");
                        b4.AddAttribute(47, "ChildContent", (RenderFragment)(b5 => b5.AddContent(48, "CRÉDITO")));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                }));
                b2.CloseComponent();
            }));
            builder.CloseComponent();

            // Datos del cliente
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "pos-section-banner mt-1");
            builder.AddMarkupContent(52, "<span>DATOS CLIENTE:</span>");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "d-flex gap-1");

            builder.OpenComponent<MudIconButton>(55);
            builder.AddComponentParameter(56, "Icon", Icons.Material.Filled.Search);
            builder.AddComponentParameter(57, "Size", MudBlazor.Size.Small);
            builder.AddComponentParameter(58, "Color", MudBlazor.Color.Inherit);
            builder.AddComponentParameter(59, "Title", "Buscar Cliente");
            builder.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBuscarClienteAsync));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(62);
            builder.AddComponentParameter(63, "Icon", Icons.Material.Filled.PersonAdd);
            builder.AddComponentParameter(64, "Size", MudBlazor.Size.Small);
            builder.AddComponentParameter(65, "Color", MudBlazor.Color.Inherit);
            builder.AddComponentParameter(66, "Title", "Nuevo Cliente");
            builder.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNuevoClienteModalAsync));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<MudStack>(69);
            builder.AddComponentParameter(70, "Spacing", 1);
            builder.AddAttribute(71, "ChildContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudAutocomplete<Cliente>>(72);
                b2.AddComponentParameter(73, "Label", "BUSCAR CLIENTE:");
                b2.AddComponentParameter(74, "Placeholder", "Nombre o DNI / Documento...");
                b2.AddComponentParameter(75, "Value", _clienteSeleccionado);
                // ValueChanged goes to OnClienteSelectedChanged, the same handler both customer
                // dialogs use. All three paths therefore select a customer the same way.
                b2.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<Cliente>(this, OnClienteSelectedChanged));
                b2.AddComponentParameter(77, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<Cliente>>>(SearchClienteAsync));
                // The function has to handle null because the clearable autocomplete can hold no
                // value.
                b2.AddComponentParameter(78, "ToStringFunc", new Func<Cliente, string>(c => c == null ? string.Empty : $"{c.NombreCompleto} ({c.Documento})"));
                // Clearing the text resets the selection. Typed text is neither replaced by the
                // selected item's text nor turned into a value on its own.
                b2.AddComponentParameter(79, "ResetValueOnEmptyText", true);
                b2.AddComponentParameter(80, "CoerceText", false);
                b2.AddComponentParameter(81, "CoerceValue", false);
                b2.AddComponentParameter(82, "Clearable", true);
                b2.AddComponentParameter(83, "Margin", Margin.Dense);
                b2.AddComponentParameter(84, "Variant", Variant.Outlined);
                b2.AddComponentParameter(85, "Adornment", Adornment.Start);
                b2.AddComponentParameter(86, "AdornmentIcon", Icons.Material.Filled.Search);
                b2.AddAttribute(87, "ItemTemplate", (RenderFragment<Cliente>)(cliente => b3 =>
                {
                    b3.OpenElement(88, "div");
                    b3.AddAttribute(89, "class", "d-flex align-center justify-space-between w-100 gap-2");
                    b3.OpenElement(90, "div");
                    b3.AddAttribute(91, "class", "d-flex flex-column");

                    b3.OpenComponent<MudText>(92);
                    b3.AddComponentParameter(93, "Typo", Typo.body2);
                    b3.AddComponentParameter(94, "Class", "app-text-bold");
                    b3.AddAttribute(95, "ChildContent", (RenderFragment)(b4 => b4.AddContent(96, cliente.NombreCompleto)));
                    b3.CloseComponent();

                    b3.OpenComponent<MudText>(98);
                    b3.AddComponentParameter(99, "Typo", Typo.caption);
                    b3.AddComponentParameter(100, "Class", "u-text-muted");
                    b3.AddAttribute(101, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.AddContent(102, "Doc: ");
                        b4.AddContent(103, string.IsNullOrWhiteSpace(cliente.Documento) ? "Sin documento" : cliente.Documento);
                    }));
                    b3.CloseComponent();

                    b3.CloseElement();
                    if (!string.IsNullOrWhiteSpace(cliente.Telefono))
                    {
                        b3.OpenElement(104, "span");
                        b3.AddAttribute(105, "class", "fs-11 u-text-muted");
                        b3.AddContent(106, cliente.Telefono);
                        b3.CloseElement();
                    }
                    b3.CloseElement();
                }));
                b2.CloseComponent();

                b2.OpenComponent<MudTextField<string>>(108);
                b2.AddComponentParameter(109, "Label", "Documento:");
                b2.AddComponentParameter(110, "Value", _clienteDocumento);
                b2.AddComponentParameter(111, "ValueChanged", EventCallback.Factory.Create<string>(this, OnClienteDocumentoChanged));
                b2.AddComponentParameter(112, "Margin", Margin.Dense);
                b2.AddComponentParameter(113, "Variant", Variant.Outlined);
                b2.CloseComponent();

                b2.OpenComponent<MudTextField<string>>(115);
                b2.AddComponentParameter(116, "Label", "Nombre:");
                b2.AddComponentParameter(117, "Margin", Margin.Dense);
                b2.AddComponentParameter(118, "Variant", Variant.Outlined);
                b2.AddComponentParameter(119, "Value", _clienteNombre);
                b2.AddComponentParameter(120, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _clienteNombre = value));
                b2.CloseComponent();

                b2.OpenComponent<MudTextField<string>>(122);
                b2.AddComponentParameter(123, "Label", "Telefono:");
                b2.AddComponentParameter(124, "Margin", Margin.Dense);
                b2.AddComponentParameter(125, "Variant", Variant.Outlined);
                b2.AddComponentParameter(126, "Value", _clienteTelefono);
                b2.AddComponentParameter(127, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _clienteTelefono = value));
                b2.CloseComponent();

                b2.OpenComponent<MudTextField<string>>(129);
                b2.AddComponentParameter(130, "Label", "Correo:");
                b2.AddComponentParameter(131, "Margin", Margin.Dense);
                b2.AddComponentParameter(132, "Variant", Variant.Outlined);
                b2.AddComponentParameter(133, "Value", _clienteCorreo);
                b2.AddComponentParameter(134, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _clienteCorreo = value));
                b2.CloseComponent();

                b2.OpenComponent<MudTextField<string>>(136);
                b2.AddComponentParameter(137, "Label", "Dirección:");
                b2.AddComponentParameter(138, "Lines", 2);
                b2.AddComponentParameter(139, "Margin", Margin.Dense);
                b2.AddComponentParameter(140, "Variant", Variant.Outlined);
                b2.AddComponentParameter(141, "Value", _clienteDireccion);
                b2.AddComponentParameter(142, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _clienteDireccion = value));
                b2.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(144);
            builder.CloseComponent();

            // Acciones
            builder.OpenComponent<MudStack>(146);
            builder.AddComponentParameter(147, "Spacing", 1);
            builder.AddAttribute(148, "ChildContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<ZenvaRa.UI.Shared.Components.Licensing.ZenvaRaActionGuard>(149);
                b2.AddAttribute(150, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<MudButton>(151);
                    b3.AddComponentParameter(152, "Variant", Variant.Filled);
                    b3.AddComponentParameter(153, "Color", MudBlazor.Color.Primary);
                    b3.AddComponentParameter(154, "Size", MudBlazor.Size.Large);
                    b3.AddComponentParameter(155, "StartIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 15l-6 6-1.42-1.42L15.17 16H4V4h2v10h9.17l-3.59-3.58L13 9l6 6z\"/>");
                    b3.AddComponentParameter(156, "Class", "mud-width-full py-2");
                    b3.AddComponentParameter(157, "Style", "font-size: 1rem; font-weight: 800;");
                    // && binds tighter than ||. The button is disabled when the cart is empty, or
                    // when the sale is CONTADO and the base-currency payments fall short of the
                    // total. Example: with total 120.00 and 100.00 paid, it stays disabled for
                    // CONTADO but is enabled for CRÉDITO.
                    b3.AddComponentParameter(158, "Disabled", !CartLines.Any() || TipoVenta == "CONTADO" && TotalPagadoInline < TotalFinalCalculado);
                    b3.AddComponentParameter(159, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ProcesarVentaAsync));
                    b3.AddAttribute(160, "ChildContent", (RenderFragment)(b4 => b4.AddContent(161, "Registrar Venta")));
                    b3.CloseComponent();
                }));
                b2.CloseComponent();

                b2.OpenComponent<MudGrid>(163);
                b2.AddComponentParameter(164, "Spacing", 1);
                b2.AddAttribute(165, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<MudItem>(166);
                    b3.AddComponentParameter(167, "xs", 6);
                    b3.AddAttribute(168, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<ZenvaRa.UI.Shared.Components.Licensing.ZenvaRaActionGuard>(169);
                        b4.AddAttribute(170, "ChildContent", (RenderFragment)(b5 =>
                        {
                            b5.OpenComponent<MudButton>(171);
                            b5.AddComponentParameter(172, "Variant", Variant.Filled);
                            b5.AddComponentParameter(173, "Color", MudBlazor.Color.Warning);
                            b5.AddComponentParameter(174, "StartIcon", Icons.Material.Filled.Save);
                            b5.AddComponentParameter(175, "Class", "mud-width-full");
                            b5.AddComponentParameter(176, "Size", MudBlazor.Size.Small);
                            // Saving to the waiting list needs only a non-empty cart. Payments and
                            // customer are not checked.
                            b5.AddComponentParameter(177, "Disabled", !CartLines.Any());
                            b5.AddComponentParameter(178, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarVentaEnEsperaAsync));
                            b5.AddAttribute(179, "ChildContent", (RenderFragment)(b6 => b6.AddContent(180, "Guardar")));
                            b5.CloseComponent();
                        }));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();

                    b3.OpenComponent<MudItem>(182);
                    b3.AddComponentParameter(183, "xs", 6);
                    b3.AddAttribute(184, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudButton>(185);
                        b4.AddComponentParameter(186, "Variant", Variant.Filled);
                        b4.AddComponentParameter(187, "Color", MudBlazor.Color.Info);
                        b4.AddComponentParameter(188, "StartIcon", Icons.Material.Filled.PendingActions);
                        b4.AddComponentParameter(189, "Class", "mud-width-full");
                        b4.AddComponentParameter(190, "Size", MudBlazor.Size.Small);
                        b4.AddComponentParameter(191, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenVerVentasEnEsperaDialogAsync));
                        b4.AddAttribute(192, "ChildContent", (RenderFragment)(b5 => b5.AddContent(193, "En Espera")));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();

                    b3.OpenComponent<MudItem>(195);
                    b3.AddComponentParameter(196, "xs", 6);
                    b3.AddAttribute(197, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudButton>(198);
                        b4.AddComponentParameter(199, "Variant", Variant.Outlined);
                        b4.AddComponentParameter(200, "Color", MudBlazor.Color.Default);
                        b4.AddComponentParameter(201, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><path d=\"M15,21h-2v-2h2V21z M13,14h-2v5h2V14z M21,12h-2v4h2V12z M19,10h-2v2h2V10z M7,12H5v2h2V12z M5,10H3v2h2V10z M12,5h2V3h-2V5 z M4.5,4.5v3h3v-3H4.5z M9,9H3V3h6V9z M4.5,16.5v3h3v-3H4.5z M9,21H3v-6h6V21z M16.5,4.5v3h3v-3H16.5z M21,9h-6V3h6V9z M19,19v-3 l-4,0v2h2v3h4v-2H19z M17,12l-4,0v2h4V12z M13,10H7v2h2v2h2v-2h2V10z M14,9V7h-2V5h-2v4L14,9z M6.75,5.25h-1.5v1.5h1.5V5.25z M6.75,17.25h-1.5v1.5h1.5V17.25z M18.75,5.25h-1.5v1.5h1.5V5.25z\"/>");
                        b4.AddComponentParameter(202, "Class", "mud-width-full");
                        b4.AddComponentParameter(203, "Size", MudBlazor.Size.Small);
                        b4.AddComponentParameter(204, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReimprimirUltimoTicket));
                        b4.AddAttribute(205, "ChildContent", (RenderFragment)(b5 => b5.AddContent(206, "Imprimir")));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();

                    b3.OpenComponent<MudItem>(208);
                    b3.AddComponentParameter(209, "xs", 6);
                    b3.AddAttribute(210, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudButton>(211);
                        b4.AddComponentParameter(212, "Variant", Variant.Outlined);
                        b4.AddComponentParameter(213, "Color", MudBlazor.Color.Default);
                        b4.AddComponentParameter(214, "StartIcon", Icons.Material.Filled.Refresh);
                        b4.AddComponentParameter(215, "Class", "mud-width-full");
                        b4.AddComponentParameter(216, "Size", MudBlazor.Size.Small);
                        b4.AddComponentParameter(217, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarFormularioCompleto));
                        b4.AddAttribute(218, "ChildContent", (RenderFragment)(b5 => b5.AddContent(219, "Limpiar")));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                }));
                b2.CloseComponent();
            }));
            builder.CloseComponent();
            // Closes the sidebar opened at the start.
            builder.CloseElement();

            // Panel principal
            builder.OpenElement(221, "div");
            builder.AddAttribute(222, "class", "pos-main-panel");

            // The draft banner appears only while a cotización is loaded.
            if (_idCotizacionCargada.HasValue)
            {
                builder.OpenElement(223, "div");
                builder.AddAttribute(224, "class", "d-flex align-center justify-space-between px-3 py-1 mb-1");
                builder.AddAttribute(225, "style", "background: rgba(245, 158, 11, 0.15); border: 1px solid #f59e0b; border-radius: var(--app-radius-xs);");
                builder.OpenElement(226, "div");
                builder.AddAttribute(227, "class", "d-flex align-center gap-1");
                builder.OpenComponent<MudIcon>(228);
                builder.AddComponentParameter(229, "Icon", Icons.Material.Filled.PendingActions);
                builder.AddComponentParameter(230, "Color", MudBlazor.Color.Warning);
                builder.AddComponentParameter(231, "Size", MudBlazor.Size.Small);
                builder.CloseComponent();
                builder.OpenElement(233, "span");
                builder.AddAttribute(234, "class", "fs-12 font-weight-bold");
                builder.AddAttribute(235, "style", "color: #f59e0b;");
                builder.AddContent(236, "Borrador en curso: #");
                builder.AddContent(237, _idCotizacionCargada);
                builder.AddContent(238, " (");
                builder.AddContent(239, _cotizacionNumeroReferencia);
                builder.AddContent(240, ")");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<MudChip<string>>(242);
                builder.AddComponentParameter(243, "Size", (MudBlazor.Size?)MudBlazor.Size.Small);
                builder.AddComponentParameter(244, "Color", (MudBlazor.Color?)MudBlazor.Color.Warning);
                builder.AddComponentParameter(245, "Variant", (Variant?)Variant.Text);
                builder.AddComponentParameter(246, "Class", "ma-0 py-0");
                builder.AddAttribute(247, "ChildContent", (RenderFragment)(b2 => b2.AddContent(248, "Se completará al registrar la venta")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(249, "div");
            builder.AddAttribute(250, "class", "pos-header-total");
            builder.OpenComponent<MudText>(251);
            builder.AddComponentParameter(252, "Typo", Typo.h5);
            builder.AddComponentParameter(253, "Class", "app-text-bold");
            builder.AddComponentParameter(254, "Style", "letter-spacing: 0.05em; text-transform: uppercase;");
            builder.AddAttribute(255, "ChildContent", (RenderFragment)(b2 => b2.AddContent(256, "TOTAL")));
            builder.CloseComponent();
            builder.OpenElement(258, "div");
            builder.AddAttribute(259, "class", "pos-total-badge");
            // The header total is always formatted in the base currency.
            builder.AddContent(260, CurrencyFormatExtensions.ToBaseCurrencyFormat(TotalFinalCalculado, null));
            builder.CloseElement();
            builder.CloseElement();

            // Selector de productos
            builder.OpenComponent<SelectorProductoControl>(262);
            builder.AddComponentParameter(263, "ProductosList", _productosList);
            // The selector asks this component how many units of a product are already in the
            // cart.
            builder.AddComponentParameter(264, "ObtenerUnidadesEnCarrito", new Func<int, int>(CalcularUnidadesEnCarrito));
            builder.AddComponentParameter(265, "CarritoActual", (IReadOnlyList<VentaCartLineItemState>)CartLines);
            builder.AddComponentParameter(266, "OnCotizacionSincronizada", EventCallback.Factory.Create<List<SelectorProductoControl.ProductoSeleccionadoResult>>(this, OnCotizacionSincronizada));
            builder.AddComponentParameter(267, "OnProductoAgregado", EventCallback.Factory.Create<SelectorProductoControl.ProductoSeleccionadoResult>(this, OnProductoAgregadoDesdeControl));
            builder.AddComponentReferenceCapture(268, value => _selectorProductoControl = (SelectorProductoControl)value);
            builder.CloseComponent();

            // Detalle del carrito
            builder.OpenElement(270, "div");
            builder.AddAttribute(271, "class", "pos-cart-table-wrapper");
            builder.OpenComponent<MudTable<VentaCartLineItemState>>(272);
            builder.AddComponentParameter(273, "Items", (IEnumerable<VentaCartLineItemState>)CartLines);
            builder.AddComponentParameter(274, "Dense", true);
            builder.AddComponentParameter(275, "Hover", true);
            builder.AddComponentParameter(276, "Striped", true);
            builder.AddComponentParameter(277, "Elevation", 0);
            builder.AddComponentParameter(278, "Height", "100%");
            builder.AddComponentParameter(279, "FixedHeader", true);
            builder.AddAttribute(280, "HeaderContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudTh>(281);
                b2.AddAttribute(282, "ChildContent", (RenderFragment)(b3 => b3.AddContent(283, "Descripción")));
                b2.CloseComponent();

                b2.OpenComponent<MudTh>(285);
                b2.AddComponentParameter(286, "Class", "text-right");
                b2.AddComponentParameter(287, "Style", "width: 185px; text-align: right;");
                b2.AddAttribute(288, "ChildContent", (RenderFragment)(b3 => b3.AddContent(289, "Precio V.")));
                b2.CloseComponent();

                b2.OpenComponent<MudTh>(291);
                b2.AddComponentParameter(292, "Class", "text-right");
                b2.AddComponentParameter(293, "Style", "width: 185px; text-align: right;");
                b2.AddAttribute(294, "ChildContent", (RenderFragment)(b3 => b3.AddContent(295, "Cantidad")));
                b2.CloseComponent();

                b2.OpenComponent<MudTh>(297);
                b2.AddComponentParameter(298, "Class", "text-right");
                b2.AddComponentParameter(299, "Style", "width: 185px; text-align: right;");
                b2.AddAttribute(300, "ChildContent", (RenderFragment)(b3 => b3.AddContent(301, "SubTotal")));
                b2.CloseComponent();

                b2.OpenComponent<MudTh>(303);
                b2.AddComponentParameter(304, "Class", "app-col-action-icon");
                b2.AddComponentParameter(305, "Style", "width: 50px;");
                b2.CloseComponent();
            }));
            builder.AddAttribute(306, "RowTemplate", (RenderFragment<VentaCartLineItemState>)(context =>
            {
                // Each row gets a new template object whose Owner points back here, so it can
                // reach this component's state.
                var fila = new CartLineRowTemplate();
                fila.Owner = this;
                fila.context = context;
                return new RenderFragment(fila.Render);
            }));
            builder.AddAttribute(358, "NoRecordsContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudText>(359);
                b2.AddComponentParameter(360, "Typo", Typo.body2);
                b2.AddComponentParameter(361, "Align", Align.Center);
                b2.AddComponentParameter(362, "Class", "pa-6 u-text-muted");
                b2.AddAttribute(363, "ChildContent", (RenderFragment)(b3 => b3.AddContent(364, "Sin productos agregados en el detalle de la venta.")));
                b2.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Pie: pagos y resumen
            builder.OpenElement(366, "div");
            builder.AddAttribute(367, "class", "pos-footer-section");
            builder.OpenElement(368, "div");
            builder.AddAttribute(369, "class", "pos-footer-payments");
            builder.OpenElement(370, "div");
            builder.AddAttribute(371, "class", "pos-payments-header-banner");
            builder.AddMarkupContent(372, "<span class=\"pos-payments-header-title\">DATOS PAGOS:</span>");
            builder.OpenElement(373, "div");
            builder.AddAttribute(374, "class", "pos-payments-header-inputs");

            builder.OpenComponent<MudSelect<int>>(375);
            builder.AddComponentParameter(376, "Placeholder", "Forma de Pago");
            builder.AddComponentParameter(377, "Value", _selectedFormaPagoId);
            builder.AddComponentParameter(378, "ValueChanged", EventCallback.Factory.Create<int>(this, OnFormaPagoChanged));
            builder.AddComponentParameter(379, "ToStringFunc", new Func<int, string>(GetFormaPagoDisplayName));
            builder.AddComponentParameter(380, "Margin", Margin.Dense);
            builder.AddComponentParameter(381, "Variant", Variant.Outlined);
            builder.AddComponentParameter(382, "Dense", true);
            builder.AddComponentParameter(383, "Class", "pos-payment-select-dark pos-pay-col-forma");
            builder.AddComponentParameter(384, "AnchorOrigin", Origin.BottomLeft);
            builder.AddComponentParameter(385, "TransformOrigin", Origin.TopLeft);
            builder.AddAttribute(386, "ChildContent", (RenderFragment)(b2 =>
            {
                // One option per payment method, active or not, whereas the currency list counts
                // only active methods.
                foreach (var fp in _formasPagoList)
                {
                    b2.OpenComponent<MudSelectItem<int>>(387);
                    b2.AddComponentParameter(388, "Value", fp.IdFormaPago);
                    b2.AddAttribute(389, "ChildContent", (RenderFragment)(b3 =>
                    {
                        b3.OpenElement(390, "div");
                        b3.AddAttribute(391, "class", "d-flex align-center gap-1");
                        b3.OpenComponent<MudIcon>(392);
                        b3.AddComponentParameter(393, "Icon", fp.IdCuentaBancaria.HasValue ? Icons.Material.Filled.AccountBalance : Icons.Material.Filled.Payments);
                        b3.AddComponentParameter(394, "Size", MudBlazor.Size.Small);
                        b3.AddComponentParameter(395, "Class", "mr-1");
                        b3.AddComponentParameter(396, "Color", fp.IdCuentaBancaria.HasValue ? MudBlazor.Color.Info : MudBlazor.Color.Default);
                        b3.CloseComponent();
                        b3.OpenElement(398, "span");
                        b3.AddContent(399, GetFormaPagoDisplayName(fp.IdFormaPago));
                        b3.CloseElement();
                        b3.CloseElement();
                    }));
                    b2.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudSelect<string>>(401);
            builder.AddComponentParameter(402, "Placeholder", "Moneda");
            builder.AddComponentParameter(403, "Value", _selectedMonedaCodigo);
            builder.AddComponentParameter(404, "ValueChanged", EventCallback.Factory.Create<string>(this, OnMonedaPagoChanged));
            builder.AddComponentParameter(405, "Margin", Margin.Dense);
            builder.AddComponentParameter(406, "Variant", Variant.Outlined);
            builder.AddComponentParameter(407, "Dense", true);
            // Methods tied to a bank account lock the currency, which OnFormaPagoChanged has
            // already reset to base. With no method selected the select stays enabled.
            builder.AddComponentParameter(408, "Disabled", _selectedFormaPago?.IdCuentaBancaria.HasValue ?? false);
            builder.AddComponentParameter(409, "Class", "pos-payment-select-dark pos-pay-col-moneda");
            builder.AddComponentParameter(410, "AnchorOrigin", Origin.BottomLeft);
            builder.AddComponentParameter(411, "TransformOrigin", Origin.TopLeft);
            builder.AddAttribute(412, "ChildContent", (RenderFragment)(b2 =>
            {
                // Only currencies in MonedasDisponiblesParaPago are listed.
                foreach (var moneda in MonedasDisponiblesParaPago)
                {
                    b2.OpenComponent<MudSelectItem<string>>(413);
                    b2.AddComponentParameter(414, "Value", moneda.Codigo);
                    b2.AddAttribute(415, "ChildContent", (RenderFragment)(b3 => b3.AddContent(416, moneda.Codigo)));
                    b2.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudNumericField<decimal>>(418);
            builder.AddComponentParameter(419, "Placeholder", "Monto");
            builder.AddComponentParameter(420, "Margin", Margin.Dense);
            builder.AddComponentParameter(421, "Variant", Variant.Outlined);
            builder.AddComponentParameter(422, "HideSpinButtons", true);
            // The amount field and the reference field share HandleMontoKeyUp.
            builder.AddComponentParameter(423, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleMontoKeyUp));
            builder.AddComponentParameter(424, "Adornment", Adornment.Start);
            builder.AddComponentParameter(425, "AdornmentText", _monedasList.FirstOrDefault(m => m.Codigo == _selectedMonedaCodigo)?.Simbolo ?? CurrencyFormatExtensions.SimboloBase);
            builder.AddComponentParameter(426, "Class", "pos-payment-amount-dark pos-pay-col-monto");
            builder.AddComponentParameter(427, "InputClass", "mud-text-align-right");
            builder.AddComponentParameter(428, "InputStyle", "padding-right: 10px !important; text-align: right !important; font-weight: 700;");
            builder.AddComponentParameter(429, "Value", _montoPagoInlineInput);
            builder.AddComponentParameter(430, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _montoPagoInlineInput = value));
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(432);
            // ?? binds tighter than ?:, so a missing method counts as not requiring a reference.
            builder.AddComponentParameter(433, "Placeholder", _selectedFormaPago?.RequiereReferencia ?? false ? "N° Op. / Ref." : "No requerida");
            // The reference input is enabled only when the selected method explicitly requires
            // one. No selection disables it.
            builder.AddComponentParameter(434, "Disabled", _selectedFormaPago?.RequiereReferencia != true);
            builder.AddComponentParameter(435, "Margin", Margin.Dense);
            builder.AddComponentParameter(436, "Variant", Variant.Outlined);
            builder.AddComponentParameter(437, "Class", "pos-payment-select-dark pos-pay-col-ref");
            builder.AddComponentParameter(438, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleMontoKeyUp));
            builder.AddComponentParameter(439, "Value", _numeroOperacionInlineInput);
            builder.AddComponentParameter(440, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _numeroOperacionInlineInput = value));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(442);
            builder.AddComponentParameter(443, "Size", MudBlazor.Size.Small);
            builder.AddComponentParameter(444, "Variant", Variant.Filled);
            builder.AddComponentParameter(445, "Color", MudBlazor.Color.Success);
            builder.AddComponentParameter(446, "StartIcon", Icons.Material.Filled.Add);
            builder.AddComponentParameter(447, "Class", "pos-payment-add-btn pos-pay-col-btn");
            builder.AddComponentParameter(448, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarPagoInline));
            builder.AddAttribute(449, "ChildContent", (RenderFragment)(b2 => b2.AddContent(450, "Agregar")));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(452, "div");
            builder.AddAttribute(453, "class", "pos-payments-table-container");
            builder.OpenComponent<MudTable<OBBETIX.Desktop.Services.State.VentaPagoInlineState>>(454);
            builder.AddComponentParameter(455, "Items", (IEnumerable<OBBETIX.Desktop.Services.State.VentaPagoInlineState>)_pagosInline);
            builder.AddComponentParameter(456, "Dense", true);
            builder.AddComponentParameter(457, "Elevation", 0);
            builder.AddComponentParameter(458, "Height", "100%");
            builder.AddComponentParameter(459, "FixedHeader", true);
            builder.AddComponentParameter(460, "Class", "h-100");
            builder.AddAttribute(461, "HeaderContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudTh>(462);
                b2.AddAttribute(463, "ChildContent", (RenderFragment)(b3 => b3.AddContent(464, "Forma de Pago")));
                b2.CloseComponent();

                b2.OpenComponent<MudTh>(466);
                b2.AddAttribute(467, "ChildContent", (RenderFragment)(b3 => b3.AddContent(468, "Moneda")));
                b2.CloseComponent();

                b2.OpenComponent<MudTh>(470);
                b2.AddAttribute(471, "ChildContent", (RenderFragment)(b3 => b3.AddContent(472, "Tasa")));
                b2.CloseComponent();

                b2.OpenComponent<MudTh>(474);
                b2.AddComponentParameter(475, "Class", "text-right");
                b2.AddAttribute(476, "ChildContent", (RenderFragment)(b3 => b3.AddContent(477, "Monto")));
                b2.CloseComponent();

                b2.OpenComponent<MudTh>(479);
                b2.AddComponentParameter(480, "Class", "text-right");
                b2.AddAttribute(481, "ChildContent", (RenderFragment)(b3 => b3.AddContent(482, "Equiv. Base")));
                b2.CloseComponent();

                b2.OpenComponent<MudTh>(484);
                b2.AddComponentParameter(485, "Class", "app-col-action-icon");
                b2.CloseComponent();
            }));
            builder.AddAttribute(486, "RowTemplate", (RenderFragment<OBBETIX.Desktop.Services.State.VentaPagoInlineState>)(context =>
            {
                var fila = new PagoInlineRowTemplate();
                fila.Owner = this;
                fila.context = context;
                return new RenderFragment(fila.Render);
            }));
            builder.AddAttribute(537, "NoRecordsContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudText>(538);
                b2.AddComponentParameter(539, "Typo", Typo.caption);
                b2.AddComponentParameter(540, "Class", "pa-4 u-text-muted text-center d-block");
                b2.AddAttribute(541, "ChildContent", (RenderFragment)(b3 => b3.AddContent(542, "Sin registros de pago ingresados.")));
                b2.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            // Closes the payments column. The summary column follows as its sibling in the footer.
            builder.CloseElement();

            // Resumen de importes
            builder.OpenElement(544, "div");
            builder.AddAttribute(545, "class", "pos-footer-summary");

            builder.OpenElement(546, "div");
            builder.AddAttribute(547, "class", "pos-summary-table-row");
            builder.AddMarkupContent(548, "<span class=\"pos-summary-label\">SUBTOTAL:</span>");
            builder.OpenComponent<MudNumericField<decimal>>(549);
            builder.AddComponentParameter(550, "Value", Subtotal);
            builder.AddComponentParameter(551, "Format", "N2");
            builder.AddComponentParameter(552, "Margin", Margin.Dense);
            builder.AddComponentParameter(553, "Variant", Variant.Outlined);
            builder.AddComponentParameter(554, "Adornment", Adornment.Start);
            builder.AddComponentParameter(555, "AdornmentText", CurrencyFormatExtensions.SimboloBase);
            builder.AddComponentParameter(556, "ReadOnly", true);
            builder.AddComponentParameter(557, "HideSpinButtons", true);
            builder.AddComponentParameter(558, "InputClass", "mud-text-align-right");
            builder.AddComponentParameter(559, "InputStyle", "padding-right: 10px !important; text-align: right !important;");
            builder.AddComponentParameter(560, "Class", "pos-summary-input-dark");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(562, "div");
            builder.AddAttribute(563, "class", "pos-summary-table-row");
            builder.AddMarkupContent(564, "<span class=\"pos-summary-label\">MONT. DESCUENTO:</span>");
            builder.OpenElement(565, "div");
            builder.AddAttribute(566, "class", "d-flex align-center gap-1 w-100");
            builder.AddAttribute(567, "style", "min-width: 0;");
            builder.OpenElement(568, "div");
            builder.AddAttribute(569, "style", "flex: 0 0 88px; width: 88px;");
            builder.OpenComponent<MudSelect<string>>(570);
            builder.AddComponentParameter(571, "Margin", Margin.Dense);
            builder.AddComponentParameter(572, "Variant", Variant.Outlined);
            builder.AddComponentParameter(573, "Dense", true);
            builder.AddComponentParameter(574, "Class", "pos-summary-input-dark");
            builder.AddComponentParameter(575, "Style", "width: 88px;");
            builder.AddComponentParameter(576, "Value", _tipoDescuento);
            builder.AddComponentParameter(577, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _tipoDescuento = value));
            builder.AddAttribute(578, "ChildContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudSelectItem<string>>(579);
                b2.AddComponentParameter(580, "Value", "PORCENTAJE");
                b2.AddAttribute(581, "ChildContent", (RenderFragment)(b3 => b3.AddMarkupContent(582, "<div class=\"text-center w-100\">%</div>")));
                b2.CloseComponent();

                b2.OpenComponent<MudSelectItem<string>>(584);
                b2.AddComponentParameter(585, "Value", "MONTO");
                b2.AddAttribute(586, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenElement(587, "div");
                    b3.AddAttribute(588, "class", "text-center w-100");
                    b3.AddContent(589, CurrencyFormatExtensions.SimboloBase);
                    b3.CloseElement();
                }));
                b2.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(591, "div");
            builder.AddAttribute(592, "style", "flex: 1; min-width: 0;");
            builder.OpenComponent<MudNumericField<decimal>>(593);
            builder.AddComponentParameter(594, "Format", "N2");
            builder.AddComponentParameter(595, "Margin", Margin.Dense);
            builder.AddComponentParameter(596, "Variant", Variant.Outlined);
            builder.AddComponentParameter(597, "HideSpinButtons", true);
            builder.AddComponentParameter(598, "InputClass", "mud-text-align-right");
            builder.AddComponentParameter(599, "InputStyle", "padding-right: 10px !important; text-align: right !important;");
            // MONTO puts the currency symbol before the value. Any other type, including
            // PORCENTAJE, puts % after it.
            builder.AddComponentParameter(600, "Adornment", _tipoDescuento == "MONTO" ? Adornment.Start : Adornment.End);
            builder.AddComponentParameter(601, "AdornmentText", _tipoDescuento == "MONTO" ? CurrencyFormatExtensions.SimboloBase : "%");
            builder.AddComponentParameter(602, "Class", "pos-summary-input-dark");
            builder.AddComponentParameter(603, "Value", _valorDescuentoInput);
            builder.AddComponentParameter(604, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _valorDescuentoInput = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(606, "div");
            builder.AddAttribute(607, "class", "pos-summary-table-row");
            builder.AddMarkupContent(608, "<span class=\"pos-summary-label\">TOTAL DESCUENTO:</span>");
            builder.OpenComponent<MudNumericField<decimal>>(609);
            builder.AddComponentParameter(610, "Value", TotalDescuentoCalculado);
            builder.AddComponentParameter(611, "Format", "N2");
            builder.AddComponentParameter(612, "Margin", Margin.Dense);
            builder.AddComponentParameter(613, "Variant", Variant.Outlined);
            builder.AddComponentParameter(614, "Adornment", Adornment.Start);
            builder.AddComponentParameter(615, "AdornmentText", CurrencyFormatExtensions.SimboloBase);
            builder.AddComponentParameter(616, "ReadOnly", true);
            builder.AddComponentParameter(617, "HideSpinButtons", true);
            builder.AddComponentParameter(618, "InputClass", "mud-text-align-right");
            builder.AddComponentParameter(619, "InputStyle", "padding-right: 10px !important; text-align: right !important;");
            builder.AddComponentParameter(620, "Class", "pos-summary-input-dark");
            builder.CloseComponent();
            builder.CloseElement();

            // The tax row is drawn only while _impuestoActivo is set. G29 drops trailing zeros, so
            // 18.00 shows as "18" and 12.50 as "12.5".
            if (_impuestoActivo)
            {
                builder.OpenElement(621, "div");
                builder.AddAttribute(622, "class", "pos-summary-table-row");
                builder.OpenElement(623, "span");
                builder.AddAttribute(624, "class", "pos-summary-label");
                builder.AddContent(625, _tipoImpuesto);
                builder.AddContent(626, " (");
                builder.AddContent(627, _porcentajeImpuesto.ToString("G29"));
                builder.AddContent(628, "%):");
                builder.CloseElement();
                builder.OpenComponent<MudNumericField<decimal>>(630);
                builder.AddComponentParameter(631, "Value", ImpuestoTotalCalculado);
                builder.AddComponentParameter(632, "Format", "N2");
                builder.AddComponentParameter(633, "Margin", Margin.Dense);
                builder.AddComponentParameter(634, "Variant", Variant.Outlined);
                builder.AddComponentParameter(635, "Adornment", Adornment.Start);
                builder.AddComponentParameter(636, "AdornmentText", CurrencyFormatExtensions.SimboloBase);
                builder.AddComponentParameter(637, "ReadOnly", true);
                builder.AddComponentParameter(638, "HideSpinButtons", true);
                builder.AddComponentParameter(639, "InputClass", "mud-text-align-right");
                builder.AddComponentParameter(640, "InputStyle", "padding-right: 10px !important; text-align: right !important;");
                builder.AddComponentParameter(641, "Class", "pos-summary-input-dark");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(642, "div");
            builder.AddAttribute(643, "class", "pos-summary-table-row");
            builder.AddMarkupContent(644, "<span class=\"pos-summary-label\">PENDIENTE:</span>");
            builder.OpenComponent<MudNumericField<decimal>>(645);
            builder.AddComponentParameter(646, "Value", MontoPendienteCalculado);
            builder.AddComponentParameter(647, "Format", "N2");
            builder.AddComponentParameter(648, "Margin", Margin.Dense);
            builder.AddComponentParameter(649, "Variant", Variant.Outlined);
            builder.AddComponentParameter(650, "Adornment", Adornment.Start);
            builder.AddComponentParameter(651, "AdornmentText", CurrencyFormatExtensions.SimboloBase);
            builder.AddComponentParameter(652, "ReadOnly", true);
            builder.AddComponentParameter(653, "HideSpinButtons", true);
            builder.AddComponentParameter(654, "InputClass", "mud-text-align-right");
            builder.AddComponentParameter(655, "InputStyle", "padding-right: 10px !important; text-align: right !important;");
            builder.AddComponentParameter(656, "Class", "pos-summary-input-dark");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(658, "div");
            builder.AddAttribute(659, "class", "pos-summary-table-row");
            builder.AddMarkupContent(660, "<span class=\"pos-summary-label\">PAGO (BASE):</span>");
            builder.OpenComponent<MudNumericField<decimal>>(661);
            // The paid total in base currency, the same value the register button compares against
            // the total.
            builder.AddComponentParameter(662, "Value", TotalPagadoInline);
            builder.AddComponentParameter(663, "Format", "N2");
            builder.AddComponentParameter(664, "Margin", Margin.Dense);
            builder.AddComponentParameter(665, "Variant", Variant.Outlined);
            builder.AddComponentParameter(666, "Adornment", Adornment.Start);
            builder.AddComponentParameter(667, "AdornmentText", CurrencyFormatExtensions.SimboloBase);
            builder.AddComponentParameter(668, "ReadOnly", true);
            builder.AddComponentParameter(669, "HideSpinButtons", true);
            builder.AddComponentParameter(670, "InputClass", "mud-text-align-right");
            builder.AddComponentParameter(671, "InputStyle", "padding-right: 10px !important; text-align: right !important;");
            builder.AddComponentParameter(672, "Class", "pos-summary-input-dark");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(674, "div");
            builder.AddAttribute(675, "class", "pos-summary-table-row pos-summary-row--cambio");
            builder.AddMarkupContent(676, "<span class=\"pos-summary-label\">CAMBIO:</span>");
            builder.OpenElement(677, "div");
            builder.AddAttribute(678, "class", "d-flex align-center gap-1 w-100");
            builder.AddAttribute(679, "style", "min-width: 0;");
            builder.OpenElement(680, "div");
            builder.AddAttribute(681, "style", "flex: 1; min-width: 0;");
            builder.OpenComponent<MudNumericField<decimal>>(682);
            builder.AddComponentParameter(683, "Value", VueltoInline);
            builder.AddComponentParameter(684, "Format", "N2");
            builder.AddComponentParameter(685, "Margin", Margin.Dense);
            builder.AddComponentParameter(686, "Variant", Variant.Outlined);
            builder.AddComponentParameter(687, "Adornment", Adornment.Start);
            // The change symbol follows _monedaCambio. A code not in _monedasList shows the base
            // symbol.
            builder.AddComponentParameter(688, "AdornmentText", _monedasList.FirstOrDefault(m => m.Codigo == _monedaCambio)?.Simbolo ?? CurrencyFormatExtensions.SimboloBase);
            builder.AddComponentParameter(689, "ReadOnly", true);
            builder.AddComponentParameter(690, "HideSpinButtons", true);
            builder.AddComponentParameter(691, "InputClass", "mud-text-align-right");
            builder.AddComponentParameter(692, "InputStyle", "padding-right: 10px !important; text-align: right !important;");
            builder.AddComponentParameter(693, "Class", "pos-summary-input-dark");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(695, "div");
            builder.AddAttribute(696, "style", "flex: 0 0 100px; width: 100px;");
            builder.OpenComponent<MudSelect<string>>(697);
            builder.AddComponentParameter(698, "Margin", Margin.Dense);
            builder.AddComponentParameter(699, "Variant", Variant.Outlined);
            builder.AddComponentParameter(700, "Dense", true);
            builder.AddComponentParameter(701, "Class", "pos-summary-input-dark");
            builder.AddComponentParameter(702, "Style", "width: 100px;");
            builder.AddComponentParameter(703, "Value", _monedaCambio);
            builder.AddComponentParameter(704, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _monedaCambio = value));
            builder.AddAttribute(705, "ChildContent", (RenderFragment)(b2 =>
            {
                // Options come from MonedasDisponiblesParaCambio, which lists every currency when
                // no rates are loaded.
                foreach (var moneda in MonedasDisponiblesParaCambio)
                {
                    b2.OpenComponent<MudSelectItem<string>>(706);
                    b2.AddComponentParameter(707, "Value", moneda.Codigo);
                    b2.AddAttribute(708, "ChildContent", (RenderFragment)(b3 =>
                    {
                        b3.OpenElement(709, "div");
                        b3.AddAttribute(710, "class", "text-center w-100");
                        b3.AddContent(711, moneda.Codigo);
                        b3.CloseElement();
                    }));
                    b2.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the summary, the footer section, the main panel and the outer layout div, in
            // that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
