/*
 * A Blazor page that searches sales through VentaService using one shared filter object, shows the
 * selected sale's product lines and payments, and offers per-sale actions: printing a thermal
 * ticket, exporting a PDF, and opening dialogs for a payment, a credit extension or voiding. On
 * start it presets the filter when the credits route is active, subscribes to navigation changes,
 * loads clients and then runs the first search. Sorting, paging, route changes and any dialog
 * closed without cancelling all go back through EjecutarBusquedaAsync, which refetches, keeps or
 * replaces the selection and reloads that sale's details. Loading flags are set before each await
 * and cleared in finally so the view redraws around the work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using OBBETIX.StoreLogic.DTOs.Ventas;
using OBBETIX.StoreLogic.Services.Comercial;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.Desktop.Services.Comercial;
using OBBETIX.Desktop.Components.Forms.Ventas;
using OBBETIX.Desktop.Models.Printing;
using OBBETIX.Desktop.Services.Storage;
using OBBETIX.Desktop.Services.Configuracion;
using OBBETIX.Desktop.Services.Printing;

namespace OBBETIX.Desktop.Components.Pages.Ventas
{
    [Route("/ventas/historial")]
    [Route("/ventas/ver")]
    [Route("/ventas/creditos")]
    public partial class VerVentas : ComponentBase, IDisposable
    {
        /// <summary>
        /// Injected services are marked null! because the framework assigns them before
        /// OnInitializedAsync runs.
        /// </summary>
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private ISnackbar Snackbar { get; set; } = null!;

        [Inject]
        private IDialogService DialogService { get; set; } = null!;

        [Inject]
        private Services.Finanzas.ICurrencyStateService CurrencyStateService { get; set; } = null!;

        [Inject]
        private IFileStorageService FileStorageService { get; set; } = null!;

        [Inject]
        private IEmpresaService EmpresaService { get; set; } = null!;

        [Inject]
        private IPrinterConfigurationService PrinterConfigurationService { get; set; } = null!;

        [Inject]
        private ISaleTicketService SaleTicketService { get; set; } = null!;

        [Inject]
        private Services.Finanzas.IFinanzasCrudService FinanzasCrudService { get; set; } = null!;

        [Inject]
        private IComercialCrudService ComercialCrudService { get; set; } = null!;

        [Inject]
        private IVentaService VentaService { get; set; } = null!;

        /// <summary>
        /// Holds every search criterion plus sort column, direction, page and page size; sort and
        /// page handlers change it in place, while LimpiarFiltrosAsync swaps in a new instance.
        /// </summary>
        private VerVentasFiltroDTO _filtro = new();
        private VerVentasResultadoDTO _resultado = new();
        /// <summary>
        /// Null when the last search returned no rows; the two detail lists below are loaded for
        /// this sale.
        /// </summary>
        private VerVentasItemDTO? _ventaSeleccionada;
        private List<VerVentasDetalleProductoDTO> _detallesProductos = new();
        private List<VerVentasDetalleCobroDTO> _detallesCobros = new();
        /// <summary>
        /// Loaded once at start; if loading fails it stays an empty list.
        /// </summary>
        private List<Cliente> _clientes = new();

        /// <summary>
        /// Starts true so the first render shows the loading state until the initial search
        /// finishes.
        /// </summary>
        private bool _cargando = true;
        private bool _cargandoDetalles = false;
        private bool _cargandoCobros = false;

        protected override async Task OnInitializedAsync()
        {
            // The credits route narrows the list to pending credit sales; LimpiarFiltrosAsync
            // applies the same three values, so both places must be changed together.
            if (NavigationManager.Uri.Contains("/ventas/creditos", StringComparison.OrdinalIgnoreCase))
            {
                _filtro.SoloCreditos = true;
                _filtro.TipoVenta = "CREDITO";
                _filtro.EstadoPago = "PENDIENTE";
            }

            // Removed again in Dispose; without that the NavigationManager would keep calling back
            // into a page that is gone.
            NavigationManager.LocationChanged += OnLocationChanged;

            // A client load failure only shows a warning, so the search below still runs.
            await CargarClientesAsync();
            await EjecutarBusquedaAsync();
        }

        // Moving between this page's routes keeps the same instance, so the filter is set again for the new route.
        private void OnLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            // Paths are compared relative to the base URI and by prefix, so "ventas/ver?pagina=2"
            // still matches; navigation to any other route is ignored.
            var ruta = NavigationManager.ToBaseRelativePath(e.Location);
            if (new[] { "ventas/historial", "ventas/ver", "ventas/creditos" }.Any(r => ruta.StartsWith(r, StringComparison.OrdinalIgnoreCase)))
                _ = InvokeAsync(LimpiarFiltrosAsync);
        }

        public void Dispose() => NavigationManager.LocationChanged -= OnLocationChanged;

        private async Task CargarClientesAsync()
        {
            try
            {
                // Replaced only on success; on failure the previous list stays.
                _clientes = await ComercialCrudService.GetClientesAsync();
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al cargar clientes: {ex.Message}", Severity.Warning);
            }
        }

        private async Task EjecutarBusquedaAsync()
        {
            // Rendering before the await lets the spinner appear while the query runs.
            _cargando = true;
            StateHasChanged();

            try
            {
                var resultado = await VentaService.BuscarVentasAsync(_filtro);
                _resultado = resultado;

                // Keeps the same sale selected if it is still in the new page of results,
                // otherwise falls back to the first row. Example: sale 42 is selected and the user
                // moves to page 2; 42 is not there, so the first row of page 2 is selected, or
                // null if the page is empty.
                if (_ventaSeleccionada != null)
                {
                    var actualizada = _resultado.Items.FirstOrDefault(v => v.IdVenta == _ventaSeleccionada.IdVenta);
                    _ventaSeleccionada = actualizada ?? _resultado.Items.FirstOrDefault();
                }
                else
                {
                    _ventaSeleccionada = _resultado.Items.FirstOrDefault();
                }

                // A null id clears both detail lists instead of calling the service.
                await CargarDetallesAsync(_ventaSeleccionada?.IdVenta);
            }
            catch (Exception ex)
            {
                // On failure the previous result and selection remain on screen.
                Snackbar.Add($"Error al consultar ventas: {ex.Message}", Severity.Error);
            }
            finally
            {
                // Runs on success and failure so the loading state never stays stuck.
                _cargando = false;
                StateHasChanged();
            }
        }

        private async Task LimpiarFiltrosAsync()
        {
            // A new DTO resets criteria, sort and page to the DTO's defaults before the route
            // preset is applied again.
            _filtro = new VerVentasFiltroDTO();
            if (NavigationManager.Uri.Contains("/ventas/creditos", StringComparison.OrdinalIgnoreCase))
            {
                _filtro.SoloCreditos = true;
                _filtro.TipoVenta = "CREDITO";
                _filtro.EstadoPago = "PENDIENTE";
            }
            await EjecutarBusquedaAsync();
        }

        private async Task OnVentaSeleccionadaChangedAsync(VerVentasItemDTO venta)
        {
            // The handler allows a null sale, which clears the details through
            // CargarDetallesAsync.
            _ventaSeleccionada = venta;
            await CargarDetallesAsync(venta?.IdVenta);
        }

        private async Task CargarDetallesAsync(int? idVenta)
        {
            // Null, zero or negative ids skip the service and empty both lists in place.
            if (idVenta == null || idVenta <= 0)
            {
                _detallesProductos.Clear();
                _detallesCobros.Clear();
                return;
            }

            _cargandoDetalles = true;
            _cargandoCobros = true;
            StateHasChanged();

            try
            {
                // Both requests start before either is awaited, so they run at the same time;
                // WhenAll faults if either fails, and awaiting the finished tasks afterwards only
                // unwraps their results.
                var productosTask = VentaService.ObtenerDetalleProductosAsync(idVenta.Value);
                var cobrosTask = VentaService.ObtenerCobrosVentaAsync(idVenta.Value);

                await Task.WhenAll(productosTask, cobrosTask);

                _detallesProductos = await productosTask;
                _detallesCobros = await cobrosTask;
            }
            catch (Exception ex)
            {
                // On failure the lists keep whatever they held before this call.
                Snackbar.Add($"Error al cargar detalles de la venta: {ex.Message}", Severity.Error);
            }
            finally
            {
                _cargandoDetalles = false;
                _cargandoCobros = false;
                StateHasChanged();
            }
        }

        private async Task OnOrdenarAsync(string columna)
        {
            // Clicking the current sort column flips the direction; a new column starts ascending.
            // Example: sorted by Fecha ascending, clicking Fecha gives descending, then clicking
            // Total gives Total ascending.
            if (_filtro.OrdenarPor == columna)
            {
                _filtro.OrdenDescendente = !_filtro.OrdenDescendente;
            }
            else
            {
                _filtro.OrdenarPor = columna;
                _filtro.OrdenDescendente = false;
            }

            // The order changed, so going back to the first page avoids showing an arbitrary
            // middle slice.
            _filtro.Pagina = 1;
            await EjecutarBusquedaAsync();
        }

        private async Task OnPaginaCambiadaAsync(int nuevaPagina)
        {
            _filtro.Pagina = nuevaPagina;
            await EjecutarBusquedaAsync();
        }

        private async Task OnTamanoPaginaCambiadoAsync(int nuevoTamano)
        {
            _filtro.TamanoPagina = nuevoTamano;
            // A larger page size can leave fewer pages than the current number, so paging restarts
            // at 1.
            _filtro.Pagina = 1;
            await EjecutarBusquedaAsync();
        }

        private async Task ImprimirTicketAsync(VerVentasItemDTO ventaSummary)
        {
            try
            {
                // The full entity is fetched because the ticket needs the user, client and line
                // data that the summary row does not carry.
                var ventaCompleta = await ComercialCrudService.GetVentaByIdAsync(ventaSummary.IdVenta);
                if (ventaCompleta == null)
                {
                    Snackbar.Add($"No se encontró la venta #{ventaSummary.IdVenta}", Severity.Warning);
                    return;
                }

                var config = await PrinterConfigurationService.GetConfiguracionAsync();
                var empresa = await EmpresaService.GetEmpresaAsync();

                // Empty company fields fall back to fixed defaults or empty text so the ticket
                // builder never gets null strings.
                var nombreNegocio = !string.IsNullOrWhiteSpace(empresa.NombreComercial) ? empresa.NombreComercial : "OBBETIX Soft";
                var direccion = empresa.Direccion ?? string.Empty;
                var telefono = empresa.Telefono ?? string.Empty;
                var tipoDocEmpresa = !string.IsNullOrWhiteSpace(empresa.TipoDocumento) ? empresa.TipoDocumento : "RUC";
                var numDocEmpresa = empresa.NumeroDocumento ?? string.Empty;
                var nombreCajero = ventaCompleta.Usuario?.NombreCompleto ?? "Cajero";
                var telefonoCliente = ventaCompleta.Cliente?.Telefono ?? string.Empty;

                // The logo is optional; a missing file or a failed read leaves it null and the
                // ticket prints without it.
                byte[]? logoBytes = null;
                if (!string.IsNullOrWhiteSpace(empresa.LogoRuta))
                {
                    string fullPath = FileStorageService.ObtenerRutaAbsoluta(empresa.LogoRuta);
                    if (!string.IsNullOrWhiteSpace(fullPath) && System.IO.File.Exists(fullPath))
                    {
                        try { logoBytes = await System.IO.File.ReadAllBytesAsync(fullPath); }
                        catch { }
                    }
                }

                // Only the exact text "80mm" selects the wide paper; any other value, including
                // null, prints at 58 mm.
                var anchoPapel = config.AnchoPapelTicket == "80mm"
                    ? Services.Printing.EscPosEngine.ThermalPaperWidth.Mm80
                    : Services.Printing.EscPosEngine.ThermalPaperWidth.Mm58;

                // Only "PAGADO" counts as CONTADO; any other payment state is printed as CRÉDITO.
                var request = SaleTicketService.BuildRequest(
                    venta: ventaCompleta,
                    printerName: config.ImpresoraTicketVenta,
                    width: anchoPapel,
                    nombreNegocio: nombreNegocio,
                    direccion: direccion,
                    telefono: telefono,
                    logoBytes: logoBytes,
                    tipoDocEmpresa: tipoDocEmpresa,
                    numDocEmpresa: numDocEmpresa,
                    telefonoCliente: telefonoCliente,
                    nombreCajero: nombreCajero,
                    tipoVenta: ventaCompleta.EstadoPago == "PAGADO" ? "CONTADO" : "CRÉDITO",
                    simboloMoneda: CurrencyStateService.SimboloBase);

                // Payments recorded for this sale override the sale's stored amount. Example:
                // received 50 and 30 with change 0 and 5 gives MontoPagado 80 and Cambio 5; if no
                // change was recorded and 100 was paid on a total of 85, Cambio is computed as 15.
                var movimientos = await FinanzasCrudService.GetMovimientosByModuloAsync("VENTA", ventaCompleta.IdVenta);
                if (movimientos.Any())
                {
                    var montoRecibidoTotal = movimientos.Sum(m => m.MontoRecibido);
                    var vueltoTotal = movimientos.Sum(m => m.Vuelto);
                    request.MontoPagado = montoRecibidoTotal > 0 ? montoRecibidoTotal : ventaCompleta.MontoPagado;
                    request.Cambio = vueltoTotal > 0 ? vueltoTotal : (request.MontoPagado > request.TotalFinal ? request.MontoPagado - request.TotalFinal : 0);
                    
                    // One ticket payment line per detail across all movements, with "PAGO" when
                    // the method has no name.
                    request.FormasDePago = movimientos.SelectMany(m => m.Detalles).Select(d => new SaleTicketPaymentLine
                    {
                        FormaPago = d.FormaPago?.Nombre ?? "PAGO",
                        Monto = d.MontoBase
                    }).ToList();
                }
                else
                {
                    // With no movements, the stored amount is used, no change is shown and no
                    // payment lines are set here.
                    request.MontoPagado = ventaCompleta.MontoPagado;
                    request.Cambio = 0;
                }

                var response = await SaleTicketService.PrintSaleTicketAsync(request);
                // A false result means the service could not print; exceptions fall to the catch
                // below instead.
                if (response)
                {
                    Snackbar.Add($"Ticket de venta N° {ventaCompleta.NumeroComprobante} enviado a '{request.NombreImpresora}' ({config.AnchoPapelTicket})", Severity.Success);
                }
                else
                {
                    Snackbar.Add($"No se pudo imprimir el ticket. Verifique la impresora '{request.NombreImpresora}' en Configuración.", Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al emitir ticket de venta: {ex.Message}", Severity.Error);
            }
        }

        private async Task ExportarPdfAsync(VerVentasItemDTO venta)
        {
            try
            {
                var pdfBytes = await VentaService.ExportarVentaPdfAsync(venta.IdVenta);
                // A null or empty result stops before any file is written.
                if (pdfBytes == null || pdfBytes.Length == 0)
                {
                    Snackbar.Add("No se pudo generar el documento PDF.", Severity.Error);
                    return;
                }

                var tempDir = System.IO.Path.GetTempPath();
                // The name combines receipt number and id, so exporting the same sale again
                // overwrites the same temp file.
                var fileName = $"Venta_{venta.NumeroComprobante}_{venta.IdVenta}.pdf";
                var filePath = System.IO.Path.Combine(tempDir, fileName);

                await System.IO.File.WriteAllBytesAsync(filePath, pdfBytes);

                // On Windows the shell opens the file with its default application; other
                // platforms use the MAUI launcher.
                if (System.OperatingSystem.IsWindows())
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = filePath,
                        UseShellExecute = true
                    });
                }
                else
                {
                    await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Microsoft.Maui.ApplicationModel.OpenFileRequest
                    {
                        File = new Microsoft.Maui.Storage.ReadOnlyFile(filePath)
                    });
                }
                
                Snackbar.Add($"PDF de " + venta.NumeroComprobante + " generado correctamente.", Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al exportar venta en PDF: {ex.Message}", Severity.Error);
            }
        }

        private async Task AbrirModalAbonoAsync(VerVentasItemDTO venta)
        {
            // The dialog receives the full sale entity rather than the summary row.
            var ventaCompleta = await ComercialCrudService.GetVentaByIdAsync(venta.IdVenta);
            if (ventaCompleta == null)
            {
                Snackbar.Add($"No se encontró la venta #{venta.IdVenta}", Severity.Warning);
                return;
            }

            var parameters = new DialogParameters<AbonoVentaDialog>
            {
                { x => x.Venta, ventaCompleta }
            };

            var options = new DialogOptions
            {
                MaxWidth = MaxWidth.Medium,
                FullWidth = true,
                CloseButton = true
            };

            var dialog = await DialogService.ShowAsync<AbonoVentaDialog>("Registrar Abono a Venta", parameters, options);
            var result = await dialog.Result;

            // The list is refreshed only when the dialog closes with a result; a cancel leaves the
            // current rows and selection untouched.
            if (result != null && !result.Canceled)
            {
                await EjecutarBusquedaAsync();
            }
        }

        private async Task AbrirModalProrrogaAsync(VerVentasItemDTO venta)
        {
            // Same flow as the payment dialog, with a smaller window and the extension dialog.
            var ventaCompleta = await ComercialCrudService.GetVentaByIdAsync(venta.IdVenta);
            if (ventaCompleta == null)
            {
                Snackbar.Add($"No se encontró la venta #{venta.IdVenta}", Severity.Warning);
                return;
            }

            var parameters = new DialogParameters<ProrrogaVentaDialog>
            {
                { x => x.Venta, ventaCompleta }
            };

            var options = new DialogOptions
            {
                MaxWidth = MaxWidth.Small,
                FullWidth = true,
                CloseButton = true
            };

            var dialog = await DialogService.ShowAsync<ProrrogaVentaDialog>("Otorgar Prórroga a Crédito", parameters, options);
            var result = await dialog.Result;

            if (result != null && !result.Canceled)
            {
                await EjecutarBusquedaAsync();
            }
        }

        private async Task AbrirModalAnularAsync(VerVentasItemDTO venta)
        {
            // The void dialog receives the summary row directly, with no refetch of the full sale.
            var parameters = new DialogParameters<Ventas.Modals.ModalConfirmarAnularVenta>
            {
                { x => x.Venta, venta }
            };

            var options = new DialogOptions
            {
                MaxWidth = MaxWidth.Small,
                FullWidth = true,
                CloseButton = true
            };

            var dialog = await DialogService.ShowAsync<Ventas.Modals.ModalConfirmarAnularVenta>("Anular Venta", parameters, options);
            var result = await dialog.Result;

            // A confirmed void re-runs the search so the row's new state and its details are
            // reloaded.
            if (result != null && !result.Canceled)
            {
                await EjecutarBusquedaAsync();
            }
        }
    }
}
