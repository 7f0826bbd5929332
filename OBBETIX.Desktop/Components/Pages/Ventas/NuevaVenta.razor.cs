/*
 * Backs the new-sale page. Nearly every form field is a property that reads and writes through
 * AppState.Ventas, so the sale being built is held in that shared state object. Customer input
 * (search box, typed document, search dialog, new-customer dialog) ends in AutocompletarCliente or
 * LimpiarCliente, which fill or clear all customer fields together. Every cart change (add, quote
 * sync, quantity edit, removal) checks stock in base units across all lines of the same product,
 * then calls CalcularAutoMontoPago and asks the product selector to refresh its stock. Subtotal,
 * discount, taxable base, tax, total, amount pending and change are recomputed on every read.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.Desktop.Extensions;
using OBBETIX.Desktop.Services;
using OBBETIX.Desktop.Services.State;
using OBBETIX.Desktop.Components.Forms.Common;
using OBBETIX.Desktop.Components.Forms.Ventas;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.DTOs;

namespace OBBETIX.Desktop.Components.Pages.Ventas;

[Route("/ventas/nueva")]
public partial class NuevaVenta : ComponentBase, IDisposable
{
    private Cliente? _clienteSeleccionado;
    /// <summary>
    /// Every call on this reference uses ?., so cart handlers still work while it is null and only
    /// skip the selector's stock refresh.
    /// </summary>
    private OBBETIX.Desktop.Components.Forms.Common.SelectorProductoControl? _selectorProductoControl;

    /// <summary>
    /// This and the similar wrapper properties below store nothing in the component; every get and
    /// set goes straight to AppState.Ventas, so values stay as long as that state object keeps
    /// them.
    /// </summary>
    private int? _idCotizacionCargada
    {
        get => AppState.Ventas.IdCotizacionCargada;
        set => AppState.Ventas.IdCotizacionCargada = value;
    }

    private string _cotizacionNumeroReferencia
    {
        get => AppState.Ventas.CotizacionNumeroReferencia;
        set => AppState.Ventas.CotizacionNumeroReferencia = value;
    }

    private string TipoDocumento
    {
        get => AppState.Ventas.TipoDocumento;
        set => AppState.Ventas.TipoDocumento = value;
    }
    private string NumeroComprobante
    {
        get => AppState.Ventas.NumeroComprobante;
        set => AppState.Ventas.NumeroComprobante = value;
    }
    private string TipoVenta
    {
        get => AppState.Ventas.TipoVenta;
        set => AppState.Ventas.TipoVenta = value;
    }
    private DateTime? _fechaVenta
    {
        get => AppState.Ventas.FechaVenta;
        set => AppState.Ventas.FechaVenta = value;
    }
    private DateTime? FechaVencimiento
    {
        get => AppState.Ventas.FechaVencimiento;
        set => AppState.Ventas.FechaVencimiento = value;
    }

    private int _clienteId
    {
        get => AppState.Ventas.ClienteId;
        set => AppState.Ventas.ClienteId = value;
    }
    private string _clienteDocumento
    {
        get => AppState.Ventas.ClienteDocumento;
        set => AppState.Ventas.ClienteDocumento = value;
    }
    private string _clienteNombre
    {
        get => AppState.Ventas.ClienteNombre;
        set => AppState.Ventas.ClienteNombre = value;
    }
    private string _clienteTelefono
    {
        get => AppState.Ventas.ClienteTelefono;
        set => AppState.Ventas.ClienteTelefono = value;
    }
    private string _clienteCorreo
    {
        get => AppState.Ventas.ClienteCorreo;
        set => AppState.Ventas.ClienteCorreo = value;
    }
    private string _clienteDireccion
    {
        get => AppState.Ventas.ClienteDireccion;
        set => AppState.Ventas.ClienteDireccion = value;
    }

    /// <summary>
    /// The search runs over the in-memory _clientesList. An empty or whitespace term returns the
    /// first 15 clients. Otherwise the trimmed term is matched as a case-insensitive substring of
    /// name or document, with at most 20 results, so "ana" finds "Mariana".
    /// </summary>
    private async Task<IEnumerable<Cliente>> SearchClienteAsync(string? value, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(value))
            return _clientesList.Take(15);

        var term = value.Trim();

        return _clientesList
            .Where(c => (!string.IsNullOrWhiteSpace(c.NombreCompleto) && c.NombreCompleto.Contains(term, StringComparison.OrdinalIgnoreCase))
                     || (!string.IsNullOrWhiteSpace(c.Documento) && c.Documento.Contains(term, StringComparison.OrdinalIgnoreCase)))
            .Take(20);
    }

    /// <summary>
    /// A null selection (the picker was cleared) empties every customer field, not just the
    /// selection.
    /// </summary>
    private void OnClienteSelectedChanged(Cliente? c)
    {
        _clienteSeleccionado = c;
        if (c != null)
        {
            AutocompletarCliente(c);
        }
        else
        {
            LimpiarCliente();
        }
    }

    /// <summary>
    /// The typed text is stored first, so the field keeps it even when no client matches.
    /// Whitespace-only input stops there and leaves the id and selection as they were.
    /// </summary>
    private void OnClienteDocumentoChanged(string doc)
    {
        _clienteDocumento = doc;
        if (string.IsNullOrWhiteSpace(doc))
            return;

        // Only a whole-document match, ignoring case, fills the form. A partial document is
        // treated as an unknown client.
        var cliente = _clientesList.FirstOrDefault(c => c.Documento.Equals(doc, StringComparison.OrdinalIgnoreCase));
        if (cliente != null)
        {
            AutocompletarCliente(cliente);
        }
        else
        {
            // With no match, only the id and selection are reset. Name, phone, mail and address
            // keep what was typed, so a sale can carry data for a client not in the list.
            _clienteId = 0;
            _clienteSeleccionado = null;
        }
    }

    /// <summary>
    /// Sets all customer fields from one record so they cannot disagree. Null phone, mail or
    /// address become empty strings because the wrapped state fields are plain strings.
    /// </summary>
    private void AutocompletarCliente(Cliente c)
    {
        _clienteSeleccionado = c;
        _clienteId = c.IdCliente;
        _clienteDocumento = c.Documento;
        _clienteNombre = c.NombreCompleto;
        _clienteTelefono = c.Telefono ?? string.Empty;
        _clienteCorreo = c.Correo ?? string.Empty;
        _clienteDireccion = c.Direccion ?? string.Empty;
    }

    private void LimpiarCliente()
    {
        _clienteSeleccionado = null;
        _clienteId = 0;
        _clienteDocumento = string.Empty;
        _clienteNombre = string.Empty;
        _clienteTelefono = string.Empty;
        _clienteCorreo = string.Empty;
        _clienteDireccion = string.Empty;
    }

    /// <summary>
    /// A cancelled dialog, a null result, or data that is not a Cliente leaves the form unchanged.
    /// On success the list is reloaded with only clients whose Estado is true before the chosen
    /// client fills the form.
    /// </summary>
    private async Task OpenBuscarClienteAsync()
    {
        var dlg = await DialogService.ShowAsync<BuscarClienteDialog>("Buscar Cliente");
        var res = await dlg.Result;
        if (res != null && !res.Canceled && res.Data is Cliente c)
        {
            // Recargar directorio localmente
            var clientes = await ComercialCrudService.GetClientesAsync();
            _clientesList = clientes.Where(cl => cl.Estado).ToList();
            AutocompletarCliente(c);
        }
    }

    /// <summary>
    /// The dialog's client is saved with UpsertClienteAsync and the active list is reloaded. The
    /// client is then found again by document, ignoring case, so the form gets the stored record
    /// with its IdCliente. If no active client matches, nothing is filled, yet the success message
    /// still shows.
    /// </summary>
    private async Task OpenNuevoClienteModalAsync()
    {
        var dlg = await DialogService.ShowAsync<ClienteFormDialog>("Registrar Nuevo Cliente");
        var res = await dlg.Result;
        if (res != null && !res.Canceled && res.Data is Cliente nuevoCliente)
        {
            await ComercialCrudService.UpsertClienteAsync(nuevoCliente);
            var clientes = await ComercialCrudService.GetClientesAsync();
            _clientesList = clientes.Where(c => c.Estado).ToList();
            var seleccionado = _clientesList.FirstOrDefault(c => c.Documento.Equals(nuevoCliente.Documento, StringComparison.OrdinalIgnoreCase));
            if (seleccionado != null)
            {
                AutocompletarCliente(seleccionado);
            }
            Snackbar.Add("Cliente registrado y seleccionado exitosamente", Severity.Success);
        }
    }

    /// <summary>
    /// The cart list lives in AppState.Ventas. Handlers below mutate it in place rather than
    /// replacing it.
    /// </summary>
    private List<VentaCartLineItemState> CartLines => AppState.Ventas.CartLines;
    
    private decimal Subtotal => CartLines.Sum(c => c.Subtotal);

    private string _tipoDescuento
    {
        get => AppState.Ventas.TipoDescuento;
        set => AppState.Ventas.TipoDescuento = value;
    }
    private decimal _valorDescuentoInput
    {
        get => AppState.Ventas.ValorDescuentoInput;
        set => AppState.Ventas.ValorDescuentoInput = value;
    }

    /// <summary>
    /// Only the exact string "PORCENTAJE" treats the input as a percent. Any other type uses it as
    /// a fixed amount. Example: subtotal 250 at 10 gives 25.00.
    /// </summary>
    private decimal TotalDescuentoCalculado => _tipoDescuento == "PORCENTAJE"
        ? Math.Round(Subtotal * (_valorDescuentoInput / 100m), 2)
        : _valorDescuentoInput;

    /// <summary>
    /// Floored at 0, so a discount larger than the subtotal yields a zero base instead of a
    /// negative one.
    /// </summary>
    private decimal BaseImponible => Math.Max(0m, Subtotal - TotalDescuentoCalculado);

    /// <summary>
    /// Tax applies only when _impuestoActivo is set. Example: base 225 at 18 percent gives 40.50,
    /// rounded to 2 decimals.
    /// </summary>
    private decimal ImpuestoTotalCalculado => _impuestoActivo
        ? Math.Round(BaseImponible * (_porcentajeImpuesto / 100m), 2)
        : 0m;

    private decimal TotalFinalCalculado => BaseImponible + ImpuestoTotalCalculado;

    /// <summary>
    /// Floored at 0, so overpayment shows as change (VueltoBase), never as a negative pending
    /// amount.
    /// </summary>
    private decimal MontoPendienteCalculado => Math.Max(0m, TotalFinalCalculado - TotalPagadoInline);

    private string _monedaCambio
    {
        get => AppState.Ventas.MonedaCambio;
        set => AppState.Ventas.MonedaCambio = value;
    }
    private string _selectedMonedaCodigo
    {
        get => AppState.Ventas.SelectedMonedaCodigo;
        set => AppState.Ventas.SelectedMonedaCodigo = value;
    }
    private int _selectedFormaPagoId
    {
        get => AppState.Ventas.SelectedFormaPagoId;
        set => AppState.Ventas.SelectedFormaPagoId = value;
    }

    /// <summary>
    /// An unknown id gives an empty string. A method tied to an existing bank account shows as
    /// "Nombre (Banco)". If the linked account is missing, the plain name is used.
    /// </summary>
    private string GetFormaPagoDisplayName(int idFormaPago)
    {
        var fp = _formasPagoList.FirstOrDefault(f => f.IdFormaPago == idFormaPago);
        if (fp == null) return string.Empty;

        if (fp.IdCuentaBancaria != null)
        {
            var cta = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == fp.IdCuentaBancaria.Value);
            if (cta != null)
            {
                return fp.Nombre + " (" + cta.Banco + ")";
            }
        }

        return fp.Nombre;
    }

    /// <summary>
    /// When the selected payment method is tied to an account with a currency code, only that
    /// currency is offered. If the code is blank, the account is missing, or no listed currency
    /// matches, every currency except USDT is offered.
    /// </summary>
    private IEnumerable<MonedaDto> MonedasDisponiblesParaPago
    {
        get
        {
            if (_selectedFormaPago?.IdCuentaBancaria != null)
            {
                var cta = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == _selectedFormaPago.IdCuentaBancaria.Value);
                if (cta != null && !string.IsNullOrWhiteSpace(cta.MonedaCodigo))
                {
                    var filtradas = _monedasList.Where(m => string.Equals(m.Codigo, cta.MonedaCodigo, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (filtradas.Any())
                    {
                        return filtradas;
                    }
                }
            }

            return _monedasList.Where(m => !string.Equals(m.Codigo, "USDT", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The currencies offered for giving change always exclude USDT.
    /// </summary>
    private IEnumerable<MonedaDto> MonedasDisponiblesParaCambio =>
        _monedasList.Where(m => !string.Equals(m.Codigo, "USDT", StringComparison.OrdinalIgnoreCase));

    private decimal _montoPagoInlineInput
    {
        get => AppState.Ventas.MontoPagoInlineInput;
        set => AppState.Ventas.MontoPagoInlineInput = value;
    }
    private string _numeroOperacionInlineInput
    {
        get => AppState.Ventas.NumeroOperacionInlineInput;
        set => AppState.Ventas.NumeroOperacionInlineInput = value;
    }
    private List<VentaPagoInlineState> _pagosInline => AppState.Ventas.PagosInline;

    /// <summary>
    /// Sums MontoBase, so every inline payment counts in base currency whatever currency it was
    /// taken in.
    /// </summary>
    private decimal TotalPagadoInline => _pagosInline.Sum(p => p.MontoBase);
    /// <summary>
    /// Example: total 265.50 and 300 paid gives 34.50. Any shortfall gives 0, and
    /// MontoPendienteCalculado covers that case.
    /// </summary>
    private decimal VueltoBase => TotalPagadoInline >= TotalFinalCalculado
        ? TotalPagadoInline - TotalFinalCalculado
        : 0m;

    /// <summary>
    /// Converts the base-currency change into _monedaCambio. The rate comes from that currency,
    /// else from _monedaBase, else 0.1, and 2 is passed as the last argument to the converter.
    /// </summary>
    private decimal VueltoInline
    {
        get
        {
            if (VueltoBase <= 0) return 0m;
            var m = _monedasList.FirstOrDefault(mm => mm.Codigo == _monedaCambio);
            decimal tasa = m?.TasaCambio ?? _monedaBase?.TasaCambio ?? 0.1m;
            return Conversor.ConvertirDesdeMonedaBase(VueltoBase, tasa, 2);
        }
    }

    private Divisa? _monedaBase;
    private bool _impuestoActivo;
    private FormaPago? _selectedFormaPago;
    private int? _ultimaVentaId;
    private Venta? _ultimaVentaEmitida;

    /// <summary>
    /// InvokeAsync runs the reload on the component's dispatcher, so the event may be raised from
    /// any thread. The returned task is not awaited.
    /// </summary>
    private void HandleCurrencyChanged() { InvokeAsync(RecargarMonedasAsync); }

    /// <summary>
    /// TipoDocumento is set before the number is requested, so the consecutive number is generated
    /// for the new type.
    /// </summary>
    private async Task OnTipoDocumentoChanged(string tipo)
    {
        TipoDocumento = tipo;
        NumeroComprobante = await ComercialCrudService.GenerarConsecutivoComprobanteAsync(TipoDocumento);
    }

    private void OnTipoVentaChanged(string tipo)
    {
        TipoVenta = tipo;
    }

    /// <summary>
    /// Counts units in base terms across all lines of the product. A presentation with Unidades 0
    /// or less counts as 1. Example: 2 boxes of 12 plus 3 singles gives 27.
    /// </summary>
    private int CalcularUnidadesEnCarrito(int idProducto)
    {
        return CartLines.Where(c => c.Producto.IdProducto == idProducto)
                        .Sum(c => c.Cantidad * (c.Presentacion.Unidades > 0 ? c.Presentacion.Unidades : 1));
    }

    /// <summary>
    /// Lines merge on product plus presentation. Other presentations of the same product, in base
    /// units, are subtracted from StockActual. The remainder is divided by this presentation's
    /// factor with integer division. Example: stock 30 with 6 units used elsewhere and boxes of 12
    /// gives 24 / 12 = 2 boxes at most.
    /// </summary>
    private void OnProductoAgregadoDesdeControl(SelectorProductoControl.ProductoSeleccionadoResult item)
    {
        var itemExistente = CartLines.FirstOrDefault(c => c.Producto.IdProducto == item.Producto.IdProducto && c.Presentacion.IdPresentacion == item.Presentacion.IdPresentacion);
        var factorNuevo = item.Presentacion.Unidades > 0 ? item.Presentacion.Unidades : 1;

        var restoCarrito = CartLines.Where(c => c != itemExistente && c.Producto.IdProducto == item.Producto.IdProducto)
                                    .Sum(c => c.Cantidad * (c.Presentacion.Unidades > 0 ? c.Presentacion.Unidades : 1));

        var stockDisponibleBase = Math.Max(0, item.Producto.StockActual - restoCarrito);
        int maxCantidadAgregarPresentacion = stockDisponibleBase / factorNuevo;

        var cantidadActualEnPres = itemExistente?.Cantidad ?? 0;

        // If the request does not fit, the cart is filled up to the maximum. When there is no room
        // at all, only a warning is shown and the cart is unchanged.
        if (cantidadActualEnPres + item.Cantidad > maxCantidadAgregarPresentacion)
        {
            int espacioDisponible = maxCantidadAgregarPresentacion - cantidadActualEnPres;
            if (espacioDisponible <= 0)
            {
                Snackbar.Add($"Stock insuficiente para {item.Producto.NombreProducto}. No hay más unidades disponibles.", Severity.Warning);
                return;
            }

            if (itemExistente != null)
            {
                // An existing line is raised to the maximum. A new line gets espacioDisponible,
                // which equals the maximum because its current quantity is 0.
                itemExistente.Cantidad = maxCantidadAgregarPresentacion;
            }
            else
            {
                CartLines.Add(new VentaCartLineItemState(item.Producto, item.Presentacion, item.PrecioUnitario, espacioDisponible));
            }
            Snackbar.Add($"Se ajustó la cantidad al stock disponible ({maxCantidadAgregarPresentacion} de {item.Presentacion.Descripcion}).", Severity.Warning);
        }
        else
        {
            if (itemExistente != null)
                itemExistente.Cantidad += item.Cantidad;
            else
                CartLines.Add(new VentaCartLineItemState(item.Producto, item.Presentacion, item.PrecioUnitario, item.Cantidad));
        }

        // Runs after every successful add so the suggested payment amount and the selector's
        // remaining stock follow the cart.
        CalcularAutoMontoPago();
        _selectorProductoControl?.RecalcularStock();
    }

    /// <summary>
    /// Quoted quantities replace, not add to, existing lines, and quoted prices overwrite line
    /// prices. Items are processed in order, so an earlier item's quantity counts against later
    /// items of the same product.
    /// </summary>
    private void OnCotizacionSincronizada(List<SelectorProductoControl.ProductoSeleccionadoResult> itemsCotizados)
    {
        foreach (var item in itemsCotizados)
        {
            var itemExistente = CartLines.FirstOrDefault(c => c.Producto.IdProducto == item.Producto.IdProducto && c.Presentacion.IdPresentacion == item.Presentacion.IdPresentacion);
            var factorNuevo = item.Presentacion.Unidades > 0 ? item.Presentacion.Unidades : 1;

            var restoCarrito = CartLines.Where(c => c != itemExistente && c.Producto.IdProducto == item.Producto.IdProducto)
                                        .Sum(c => c.Cantidad * (c.Presentacion.Unidades > 0 ? c.Presentacion.Unidades : 1));

            var stockDisponibleBase = Math.Max(0, item.Producto.StockActual - restoCarrito);
            int maxCantidadAgregarPresentacion = stockDisponibleBase / factorNuevo;
            var cantidadCotizada = Math.Min(item.Cantidad, maxCantidadAgregarPresentacion);

            // A quoted item that no longer fits at all removes its existing line rather than
            // leaving a stale quantity.
            if (cantidadCotizada <= 0)
            {
                if (itemExistente != null)
                {
                    CartLines.Remove(itemExistente);
                }
                continue;
            }

            if (itemExistente != null)
            {
                itemExistente.Cantidad = cantidadCotizada;
                itemExistente.PrecioUnitario = item.PrecioUnitario;
            }
            else
            {
                CartLines.Add(new VentaCartLineItemState(item.Producto, item.Presentacion, item.PrecioUnitario, cantidadCotizada));
            }
        }

        CalcularAutoMontoPago();
        _selectorProductoControl?.RecalcularStock();
        // Unlike the other cart handlers, this one forces a re-render explicitly.
        StateHasChanged();
    }

    /// <summary>
    /// Zero or negative input is ignored and the line keeps its quantity; removal goes through
    /// RemoverDelCarrito.
    /// </summary>
    private void OnCantidadCarritoChanged(VentaCartLineItemState item, int nuevaCantidad)
    {
        if (nuevaCantidad <= 0) return;

        var factor = item.Presentacion.Unidades > 0 ? item.Presentacion.Unidades : 1;

        var restoCarrito = CartLines.Where(c => c != item && c.Producto.IdProducto == item.Producto.IdProducto)
                                    .Sum(c => c.Cantidad * (c.Presentacion.Unidades > 0 ? c.Presentacion.Unidades : 1));

        var stockDisponibleBase = Math.Max(0, item.Producto.StockActual - restoCarrito);

        if (nuevaCantidad * factor > stockDisponibleBase)
        {
            var maxPermitido = stockDisponibleBase / factor;
            // Math.Max keeps the line at 1 even when maxPermitido is 0.
            item.Cantidad = Math.Max(1, maxPermitido);
            Snackbar.Add($"Stock insuficiente. Solo quedan {stockDisponibleBase} unidades base ({maxPermitido} de {item.Presentacion.Descripcion}).", Severity.Warning);
        }
        else
        {
            item.Cantidad = nuevaCantidad;
        }

        CalcularAutoMontoPago();
        _selectorProductoControl?.RecalcularStock();
    }

    /// <summary>
    /// Removal frees stock for other lines of the product, so the selector's stock and the
    /// suggested payment are recalculated right after.
    /// </summary>
    private void RemoverDelCarrito(VentaCartLineItemState item)
    {
        CartLines.Remove(item);
        CalcularAutoMontoPago();
        _selectorProductoControl?.RecalcularStock();
    }
}
