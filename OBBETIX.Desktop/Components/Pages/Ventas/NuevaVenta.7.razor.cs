/*
 * Loads the lists a new-sale page needs, runs a debounced, paged product search, and turns the
 * cart into either a quotation or a sale. Start-up loads the catalogs, then the bank accounts,
 * then the company data, one after another. Each catalog load catches its own failure and leaves
 * an empty or fallback list, so the page still renders. The text box and the search-by selector
 * each debounce for 350 ms on their own token, reset to page one and refetch through
 * ObtenerProductosPaginadosAsync, which the page buttons also use. Confirming checks
 * PuedeRegistrar, works out the discount fields, and then saves a quotation, a sale with no till
 * of the current user, or a sale with till movements built from the inline payments.
 */
using OBBETIX.Desktop.Extensions;
using OBBETIX.Desktop.Models.Printing;
using OBBETIX.Desktop.Services;
using OBBETIX.Desktop.Services.State;
using OBBETIX.StoreLogic.Entities.Caja;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Inventario;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Services;
using ZenvaRa.Obbetix.StoreLogic.Services;
using ZenvaRa.Inventario.Shared.DTOs;
using ZenvaRa.Moneda.Shared.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace OBBETIX.Desktop.Components.Pages.Ventas;

public partial class NuevaVenta
{
    /// <summary>
    /// Each of the four loads has its own try, so a failure in one source empties only that list
    /// while the others still load. Products come as a single page of up to 2000 with no filter.
    /// </summary>
    private async Task CargarDatosIniciales()
    {
        try
        {
            var response = await _productoClient.ObtenerPaginadoAsync(
                pagina: 1,
                tamano: 2000,
                buscarPor: null,
                buscar: string.Empty,
                incluirInactivos: false);

            // After mapping, the Estado filter runs again on top of incluirInactivos: false.
            _productosActivos = Asignador.Adaptar<List<Producto>>(response.Datos).Where(p => p.Estado).ToList();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error al cargar productos activos: {ex.Message}");
            TrackError(ex);
            _productosActivos = new List<Producto>();
        }

        try
        {
            _formasPagoActivas = (await _formaPagoService.ObtenerActivasAsync()).Where(f => f.Estado).ToList();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error al cargar formas de pago: {ex.Message}");
            TrackError(ex);
            _formasPagoActivas = new List<FormaPago>();
        }

        try
        {
            _clientesActivos = (await _clienteService.ObtenerActivosAsync()).Where(c => c.Estado).ToList();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error al cargar clientes: {ex.Message}");
            TrackError(ex);
            _clientesActivos = new List<Cliente>();
        }

        try
        {
            _monedasActivas = (await _monedaService.ObtenerTodasAsync()).Where(m => m.Estado).ToList();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error al cargar monedas: {ex.Message}");
            TrackError(ex);
            // When currencies fail to load, a single base currency COP at rate 1 is put in place
            // and also chosen as _monedaCambio, so currency pickers still have one option.
            _monedasActivas = new List<ZenvaRa.Moneda.Shared.DTOs.MonedaDto>
            {
                new ZenvaRa.Moneda.Shared.DTOs.MonedaDto { Codigo = "COP", Nombre = "Peso Colombiano", Estado = true, EsMonedaBase = true, TasaCambioReferencial = 1m }
            };
            _monedaCambio = "COP";
        }
    }

    /// <summary>
    /// Bank accounts are kept as returned, with no Estado filter, unlike the other lists. A failure
    /// leaves an empty list.
    /// </summary>
    private async Task CargarCuentasBancariasAsync()
    {
        try
        {
            _cuentasBancariasActivas = await _cuentaBancariaService.ObtenerTodasAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error al cargar cuentas bancarias: {ex.Message}");
            TrackError(ex);
            _cuentasBancariasActivas = new List<ZenvaRa.Tesoreria.Shared.DTOs.CuentaBancariaDto>();
        }
    }

    /// <summary>
    /// The loads are awaited in sequence. _empresa is read later for the sale's currency, and the
    /// permission notice is sent only after all loads have run.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CargarDatosIniciales();
        await CargarCuentasBancariasAsync();

        _empresa = await _empresaService.ObtenerEmpresaAsync();
        _authService.NotificarCambioPermiso();
    }

    /// <summary>
    /// The parameterless overload forwards the current _productoSeleccionado. Both overloads end in
    /// AlSeleccionarProductoParaAgregar.
    /// </summary>
    private Task AlSeleccionarProducto()
    {
        return AlSeleccionarProducto(_productoSeleccionado);
    }

    private Task AlSeleccionarProducto(Producto? producto)
    {
        return AlSeleccionarProductoParaAgregar(producto);
    }

    /// <summary>
    /// State of the paged search. _paginaActual is 1-based and kept between 1 and _totalPaginas by
    /// the page buttons, and each page holds TamanoPagina rows.
    /// </summary>
    private List<Producto> _productosCachePaginado = new();
    private int _totalProductosPaginados;
    private int _paginaActual = 1;
    private int _totalPaginas = 1;
    private string _productoFiltrado = string.Empty;
    private const int TamanoPagina = 7;
    /// <summary>
    /// Two separate sources, so typing text and changing the search-by field each cancel only their
    /// own pending search.
    /// </summary>
    private CancellationTokenSource? _buscadorDebounceTokenFiltro;
    private CancellationTokenSource? _buscadorDebounceTokenBuscarPor;

    private async Task OnBuscarProductoSearchChanged(string value)
    {
        // Cancelling the previous source makes its pending Task.Delay throw TaskCanceledException,
        // which the catch swallows. As a result, only the last change within 350 ms reaches the
        // fetch.
        _buscadorDebounceTokenFiltro?.Cancel();
        _buscadorDebounceTokenFiltro = new CancellationTokenSource();
        var token = _buscadorDebounceTokenFiltro.Token;

        try
        {
            await Task.Delay(350, token);
            if (token.IsCancellationRequested)
                return;

            // A null value becomes an empty string. Non-blank text forces _buscarPorProducto to
            // "1", so the request carries a search-by value of 1.
            _productoFiltrado = value?.Trim() ?? string.Empty;

            if (!string.IsNullOrWhiteSpace(_productoFiltrado))
            {
                _buscarPorProducto = "1";
            }

            // A new filter always starts at page one. The fetch and the re-render run through
            // InvokeAsync so they go back to the component's dispatcher after the delay.
            _paginaActual = 1;
            await InvokeAsync(async () =>
            {
                await ObtenerProductosPaginadosAsync();
                StateHasChanged();
            });
        }
        catch (TaskCanceledException) { }
    }

    private async Task OnBuscarPorChanged(string value)
    {
        _buscadorDebounceTokenBuscarPor?.Cancel();
        _buscadorDebounceTokenBuscarPor = new CancellationTokenSource();
        var token = _buscadorDebounceTokenBuscarPor.Token;

        try
        {
            await Task.Delay(350, token);
            if (token.IsCancellationRequested)
                return;

            // Refetches page one using the current _buscarPorProducto and _productoFiltrado
            // fields.
            _paginaActual = 1;
            await InvokeAsync(async () =>
            {
                await ObtenerProductosPaginadosAsync();
                StateHasChanged();
            });
        }
        catch (TaskCanceledException) { }
    }

    private async Task ObtenerProductosPaginadosAsync()
    {
        try
        {
            // _buscarPorProducto is parsed as an int, and anything that does not parse, including
            // null or empty, sends null.
            var response = await _productoClient.ObtenerPaginadoAsync(
                pagina: _paginaActual,
                tamano: TamanoPagina,
                buscarPor: int.TryParse(_buscarPorProducto, out var bp) ? bp : null,
                buscar: _productoFiltrado,
                incluirInactivos: false);

            _productosCachePaginado = Asignador.Adaptar<List<Producto>>(response.Datos);
            _totalProductosPaginados = response.Total;
            // The page count rounds up and never drops below 1. For example, 15 results / 7 =
            // 2.14, giving 3 pages, and 0 results give 1 page.
            _totalPaginas = Math.Max(1, (int)Math.Ceiling((double)_totalProductosPaginados / TamanoPagina));
        }
        catch (Exception ex)
        {
            // On failure the page is emptied and the count is set to one page, so the next-page
            // guard blocks further paging.
            Console.WriteLine($"Error al obtener productos paginados: {ex.Message}");
            TrackError(ex);
            _productosCachePaginado = new();
            _totalProductosPaginados = 0;
            _totalPaginas = 1;
        }
    }

    private async Task AnteriorPaginaAsync()
    {
        // Stops at the first page; otherwise it steps back and refetches. It does not call
        // StateHasChanged itself.
        if (_paginaActual <= 1) return;
        _paginaActual--;
        await ObtenerProductosPaginadosAsync();
    }

    private async Task SiguientePaginaAsync()
    {
        // The guard relies on _totalPaginas from the last successful or failed fetch.
        if (_paginaActual >= _totalPaginas) return;
        _paginaActual++;
        await ObtenerProductosPaginadosAsync();
    }


    private async Task AlConfirmarVenta()
    {
        if (!this.PuedeRegistrar())
        {
            // When PuedeRegistrar refuses, an amount received below the total gets its own
            // warning; any other reason gets the generic one.
            if (_montoRecibido < _totalVenta)
            {
                _snackbar.Add("El monto recibido es menor al total de la venta.", Severity.Warning);
            }
            else
            {
                _snackbar.Add("Verifique los datos para registrar la venta (Stock, Cliente, etc.).", Severity.Warning);
            }
            return;
        }

        // _procesando stays true for the whole operation and is cleared in finally on every path,
        // including the early returns.
        _procesando = true;
        try
        {
            var turnoGuardado = await AbrirEstado<AperturaCajaState>(_navigationStateService);
            // A till counts only when a saved opening state exists and belongs to the current
            // user. Otherwise the sale takes the no-till path and a quotation gets a null IdCaja.
            var tieneCaja = turnoGuardado != null && turnoGuardado.IdUsuario == _authService.IdUsuarioActual;

            // Line-level discounts come from the totals breakdown; the document-level discount is
            // worked out separately below.
            var desglose = ObtenerDesgloseTotales();
            decimal descuentoMonto = desglose.DescuentoMonto;
            decimal descuentoPorcentaje = desglose.PctPromedio;

            decimal descDocMonto = 0;
            decimal descDocPorcentaje = 0;
            decimal? porcentajeDescuento = null;

            // For example, PORCENTAJE with input 10 on a gross subtotal of 200 gives an amount of
            // 20, a percentage of 10 and PorcentajeDescuento 10. Otherwise the input is an amount:
            // 30 on 200 gives 15.0000 percent, rounded to 4 places away from zero. A zero subtotal
            // gives 0 percent, and PorcentajeDescuento stays null.
            if (_tipoDescuento == "PORCENTAJE")
            {
                porcentajeDescuento = _valorDescuentoInput;
                descDocPorcentaje = _valorDescuentoInput;
                descDocMonto = (_subtotalBrutoTotal * _valorDescuentoInput) / 100m;
            }
            else
            {
                porcentajeDescuento = null;
                descDocMonto = _valorDescuentoInput;
                descDocPorcentaje = _subtotalBrutoTotal > 0 ? decimal.Round((descDocMonto * 100m) / _subtotalBrutoTotal, 4, MidpointRounding.AwayFromZero) : 0m;
            }

            // A quotation is saved with the details from _cotizacionVentaDetalles and placed in
            // navigation state for the completion page. It returns before any payment or till
            // work, and blank observations are stored as null, while a sale uses "VENTA DIRECTA".
            if (_esCotizacion)
            {
                var cot = new CotizacionVenta
                {
                    IdCliente = _clienteSeleccionado!.IdCliente,
                    IdUsuario = _authService.IdUsuarioActual,
                    IdCaja = tieneCaja ? turnoGuardado!.IdCaja : null,
                    IdSucursal = await _sucursalService.ObtenerSucursalPrincipalAsync(),
                    FechaCotizacion = DateTime.Now,
                    TipoVenta = "PRODUCTO",
                    Moneda = string.IsNullOrWhiteSpace(_empresa.MonedaPredeterminada) ? "COP" : _empresa.MonedaPredeterminada!,
                    TasaCambio = 1m,
                    PorcentajeDescuento = porcentajeDescuento,
                    Observaciones = string.IsNullOrWhiteSpace(_observaciones) ? null : _observaciones,
                    DescuentoMonto = descuentoMonto,
                    DescuentoPorcentaje = descuentoPorcentaje,
                    DescuentoDocumentoMonto = descDocMonto,
                    DescuentoDocumentoPorcentaje = descDocPorcentaje,
                    CotizacionVentaDetalles = _cotizacionVentaDetalles
                };

                await _cotizacionVentaService.InsertarAsync(cot);

                _navigationStateService?.Set(cot);

                this.Navigate("/ventas/cotizaciones/completado");
                return;
            }

            // Currency falls back to COP when the company has none, and the rate is fixed at 1.
            // The draft flag decides between the BORRADOR and CONFIRMADA states.
            var venta = new VentaProducto
            {
                IdCliente = _clienteSeleccionado!.IdCliente,
                IdUsuario = _authService.IdUsuarioActual,
                IdCaja = tieneCaja ? turnoGuardado!.IdCaja : null,
                IdSucursal = await _sucursalService.ObtenerSucursalPrincipalAsync(),
                FechaVenta = DateTime.Now,
                TipoVenta = "PRODUCTO",
                Moneda = string.IsNullOrWhiteSpace(_empresa.MonedaPredeterminada) ? "COP" : _empresa.MonedaPredeterminada!,
                TasaCambio = 1m,
                PorcentajeDescuento = porcentajeDescuento,
                Observaciones = string.IsNullOrWhiteSpace(_observaciones) ? "VENTA DIRECTA" : _observaciones,
                Honorario = false,
                Gastos = 0m,
                Estado = _ventaBorrador ? EstadoVenta.BORRADOR : EstadoVenta.CONFIRMADA,
                DescuentoMonto = descuentoMonto,
                DescuentoPorcentaje = descuentoPorcentaje,
                DescuentoDocumentoMonto = descDocMonto,
                DescuentoDocumentoPorcentaje = descDocPorcentaje,
                Detalles = _detalles.Select(c => new DetalleVenta
                {
                    IdProducto = c.Producto.IdProducto,
                    IdPresentacion = c.Presentacion.IdPresentacion,
                    DescripcionPresentacion = c.Presentacion.Descripcion ?? string.Empty,
                    CantidadPresentacion = c.Cantidad,
                    Cantidad = c.Cantidad * (c.Presentacion.Unidades > 0 ? c.Presentacion.Unidades : 1),
                    PrecioUnitario = c.PrecioUnitario,
                    Subtotal = c.Subtotal
                }).ToList()
            };

            // Without a till of the current user, the sale goes through the no-till service and no
            // payment movements are built.
            if (!tieneCaja)
            {
                var resultado = await _ventaService.ProcesarVentaSinCajaAsync(venta);
                
                if (resultado.Exitoso)
                {
                    _snackbar.Add("Venta completada exitosamente. El caja asistió la recepción del efectivo el cajero iniciar día.", Severity.Success);

                    this.Navigate("/ventas/completado");
                    return;
                }

                _snackbar.Add("No fue posible completar la venta: " + resultado.Mensaje, Severity.Error);
                return;
            }

            // Each inline payment becomes one INGRESO movement tied to the till opening. It is
            // paired with a DetalleMovimiento carrying the same amount, currency, rate and base
            // amount, and both lists are built in the same order from _pagosInlineList.
            var movimientos = _pagosInlineList.Select(p => new MovimientoFinanciero
            {
                IdAperturaCaja = turnoGuardado!.IdAperturaCaja,
                IdUsuario = _authService.IdUsuarioActual,
                IdFormaPago = p.FormaPagoId,
                IdCuenta = p.IdCuentaBancaria,
                Tipo = TipoMovimientoFinanciero.INGRESO,
                Moneda = p.Moneda,
                Monto = p.Monto,
                TasaCambio = p.TasaCambio,
                MontoBase = p.MontoBase,
                FechaMovimiento = DateTime.Now,
                Referencia = "VENTA PROD MASIVA",
                Estado = ConceptosFinancieros.EstadoMovimiento.CONTABILIZADO
            }).ToList();

            var detallesMovimientos = _pagosInlineList.Select(p => new DetalleMovimiento
            {
                IdFormaPago = p.FormaPagoId,
                Monto = p.Monto,
                Moneda = p.Moneda,
                TasaCambio = p.TasaCambio,
                MontoBase = p.MontoBase,
                NumeroOperacion = p.NumeroOperacion
            }).ToList();

            var resultadoVenta = await _ventaService.ProcesarVentaConCajaAsync(venta, movimientos, detallesMovimientos);

            // A failed result shows its message and stays on the page. A successful result with a
            // non-blank message shows it as info before navigating.
            if (!resultadoVenta.Exitoso)
            {
                _snackbar.Add("No fue posible completar la venta: " + resultadoVenta.Mensaje, Severity.Error);
                return;
            }

            if (!string.IsNullOrWhiteSpace(resultadoVenta.Mensaje))
            {
                _snackbar.Add(resultadoVenta.Mensaje, Severity.Info);
            }

            this.Navigate("/ventas/completado");
        }
        catch (Exception ex)
        {
            // Any exception is reported through the snackbar, the console and TrackError, and the
            // user stays on the page.
            _snackbar.Add($"Error al confirmar la venta: {ex.Message}", Severity.Error);
            Console.WriteLine($"[ERROR GLOBAL] Falló intención de cerrar venta: {ex.Message}");
            TrackError(ex);
        }
        finally
        {
            _procesando = false;
        }
    }
}
