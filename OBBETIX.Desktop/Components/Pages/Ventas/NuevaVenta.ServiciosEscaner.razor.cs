/*
 * Handles barcode scans on the new-sale page. When auto-add is off, the code goes to the product
 * selector for review. When it is on, the handler looks up an exact catalog match and picks a
 * presentation. It checks remaining stock against units already in the cart, then adds one unit of
 * that presentation through the same path the selector uses. Dispose detaches the currency and
 * scanner handlers so a disposed page stops reacting to those events.
 */
using ClosedXML.Excel;
using OBBETIX.Desktop.Components.Forms.Common;
using OBBETIX.Desktop.Models;
using OBBETIX.Desktop.Services.Printing;
using OBBETIX.Desktop.Services.State;
using OBBETIX.Desktop.Services.Storage;
using OBBETIX.Desktop.Services.Seguridad;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Logistica;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Moneda.Shared.Services;
using ZenvaRa.Tesoreria.Shared.Ports;
using QRCoder;
using System.Linq;

namespace OBBETIX.Desktop.Components.Pages.Ventas;

public partial class NuevaVenta : ComponentBase, IDisposable
{
    [Inject] private ZenvaRa.Licensing.Servicios.ILicenciaStateService LicenciaState { get; set; } = default!;
    [Inject] private OBBETIX.Desktop.Services.State.IAppStateStore AppState { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IFileStorageService FileStorageService { get; set; } = default!;
    [Inject] private OBBETIX.Desktop.Services.Seguridad.IUserSessionService UserSession { get; set; } = default!;
    [Inject] private OBBETIX.Desktop.Services.Finanzas.ICurrencyStateService CurrencyStateService { get; set; } = default!;
    [Inject] private OBBETIX.Desktop.Services.Configuracion.IEmpresaService EmpresaService { get; set; } = default!;
    [Inject] private OBBETIX.Desktop.Services.Printing.IPrinterConfigurationService PrinterConfigurationService { get; set; } = default!;
    [Inject] private OBBETIX.Desktop.Services.Printing.ISaleTicketService SaleTicketService { get; set; } = default!;
    /// <summary>
    /// The scanner service supplies both the scan event and the auto-add setting, which is read
    /// again on every scan.
    /// </summary>
    [Inject] private OBBETIX.Desktop.Services.Hardware.IBarcodeScannerService BarcodeScannerService { get; set; } = default!;
    
    [Inject] private IConversorMoneda Conversor { get; set; } = default!;
    [Inject] private IMonedaCrudService MonedasService { get; set; } = default!;
    [Inject] private ICajaRepository CajaRepository { get; set; } = default!;
    [Inject] private ITesoreriaService TesoreriaService { get; set; } = default!;
    [Inject] private OBBETIX.Desktop.Services.Finanzas.IFinanzasCrudService FinanzasCrudService { get; set; } = default!;
    [Inject] private OBBETIX.Desktop.Services.Inventario.IProductoSearchService ProductoSearchService { get; set; } = default!;
    [Inject] private OBBETIX.Desktop.Services.Inventario.IInventarioCrudService InventarioCrudService { get; set; } = default!;
    [Inject] private OBBETIX.Desktop.Services.Comercial.IComercialCrudService ComercialCrudService { get; set; } = default!;


    /// <summary>
    /// Blank or whitespace-only codes are dropped before any dispatch or lookup.
    /// </summary>
    private async Task HandleBarcodeScannedAsync(string barcode)
    {
        if (string.IsNullOrWhiteSpace(barcode)) return;
        
        // The work runs through InvokeAsync on the component's dispatcher, so Snackbar and
        // StateHasChanged calls happen there whatever raised the event.
        await InvokeAsync(async () =>
        {
            // Normalizes the code before any search, e.g. " ABC'123 " becomes "ABC-123".
            barcode = barcode.Trim().Replace('\'', '-');

            // 🚀 MODO INTELIGENTE: Si el auto-agregado está desactivado, se usa el buscador tradicional
            if (!BarcodeScannerService.AutoAgregarAlEscanearVentas)
            {
                // If the selector control is not yet bound, nothing is searched, but the page
                // still re-renders and returns.
                if (_selectorProductoControl is not null)
                {
                    await _selectorProductoControl.BuscarYSeleccionarAsync(barcode);
                    Snackbar.Add("Producto seleccionado en el formulario para revisión.", Severity.Info);
                }
                StateHasChanged();
                return;
            }

            // 🚀 MODO AUTO-AGREGADO: Se agrega directamente al carrito al escanear
            var resultados = await ProductoSearchService.BuscarCoincidenciaExactaAsync(barcode, true);
            var exacto = resultados;

            // A null result means no exact match and falls through to the not-found warning.
            if (exacto is not null)
            {
                var p = exacto.Producto;
                // Prefers the presentation that matched the code; otherwise it takes the first
                // presentation whose Estado is true. If neither exists, the scan is reported as
                // not found.
                var pres = exacto.PresentacionCoincidente ?? p.Presentaciones.FirstOrDefault(x => x.Estado);

                if (pres is not null)
                {
                    // Stock is counted in base units, so a presentation with Unidades 12 consumes
                    // 12. Zero or negative values count as 1.
                    int unidadesAgregar = pres.Unidades > 0 ? pres.Unidades : 1;
                    int unidadesEnCarrito = CalcularUnidadesEnCarrito(p.IdProducto);

                    // Example: stock 20 with 10 already in the cart leaves 10, which is less than
                    // 12, so a 12-unit box is rejected.
                    if (p.StockActual - unidadesEnCarrito < unidadesAgregar)
                    {
                        Snackbar.Add(
                            $"¡Stock Agotado / Insuficiente! El producto '{p.NombreProducto}' tiene {p.StockActual} un. en inventario y ya tiene {unidadesEnCarrito} un. en el carrito.",
                            Severity.Error);
                        StateHasChanged();
                        return;
                    }

                    // Adds quantity 1 of the presentation at its PrecioVentaFinal, reusing the
                    // handler used for manual selection.
                    OnProductoAgregadoDesdeControl(new SelectorProductoControl.ProductoSeleccionadoResult(
                        p,
                        pres,
                        pres.PrecioVentaFinal,
                        1));
                    
                    Snackbar.Add($"Producto '{p.NombreProducto} ({pres.Descripcion})' escaneado y agregado al carrito.", Severity.Success);
                    StateHasChanged();
                    return;
                }
            }

            // Reached both when nothing matched and when the match had no usable presentation.
            Snackbar.Add($"Código de barras '{barcode}' no encontrado en el catálogo.", Severity.Warning);
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        CurrencyStateService.OnCurrencyChanged -= HandleCurrencyChanged;
        BarcodeScannerService.OnBarcodeScanned -= HandleBarcodeScannedAsync;
    }
}
