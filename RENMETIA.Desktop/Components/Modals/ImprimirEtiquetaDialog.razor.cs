/*
 * Code-behind for a modal that sends a label print job for one product code. On start it loads the
 * installed printers and the service's remembered label printer, falling back to the first
 * installed printer when none is stored. Choosing a printer writes it back to the service, so the
 * choice outlasts the dialog. Printing builds a request from the parameters and local settings,
 * and the dialog closes with Ok(true) only when the service reports success.
 */
using RENMETIA.Desktop.Models.Printing;
using RENMETIA.Desktop.Services.Printing;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace RENMETIA.Desktop.Components.Modals;

public partial class ImprimirEtiquetaDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IBarcodePrintingService PrintingService { get; set; } = null!;

    [Parameter] public string Titulo { get; set; } = string.Empty;
    [Parameter] public string Subtitulo { get; set; } = string.Empty;
    [Parameter] public string Codigo { get; set; } = string.Empty;
    [Parameter] public decimal? Precio { get; set; }
    [Parameter] public string Simbolo { get; set; } = "$";

    /// <summary>
    /// Sent as CantidadCopias in the request; starts at one copy.
    /// </summary>
    private int _copias = 1;
    private bool _esQrCode = false;
    /// <summary>
    /// True only while a print request is being awaited.
    /// </summary>
    private bool _imprimiendo = false;

    private string _impresoraSeleccionada = string.Empty;
    private List<string> _impresorasDisponibles = [];

    protected override void OnInitialized()
    {
        _impresorasDisponibles = PrintingService.GetInstalledPrinters();
        _impresoraSeleccionada = PrintingService.SelectedLabelPrinter;

        // If no printer is installed either, the selection stays empty.
        if (string.IsNullOrWhiteSpace(_impresoraSeleccionada) && _impresorasDisponibles.Any())
        {
            _impresoraSeleccionada = _impresorasDisponibles.First();
        }
    }

    private void OnImpresoraSeleccionadaChanged(string nuevaImpresora)
    {
        _impresoraSeleccionada = nuevaImpresora;
        // Blank choices are kept locally but are not stored, so the remembered printer is not
        // replaced with an empty name.
        if (!string.IsNullOrWhiteSpace(nuevaImpresora))
        {
            PrintingService.SelectedLabelPrinter = nuevaImpresora;
        }
    }

    private async Task ImprimirAsync()
    {
        if (string.IsNullOrWhiteSpace(Codigo))
        {
            Snackbar.Add("El producto no posee un código válido para imprimir.", Severity.Warning);
            return;
        }

        // Stores the selection here too, so a fallback printer picked in OnInitialized is
        // remembered once a print is attempted.
        if (!string.IsNullOrWhiteSpace(_impresoraSeleccionada))
        {
            PrintingService.SelectedLabelPrinter = _impresoraSeleccionada;
        }

        _imprimiendo = true;
        // Rendered before the await so the busy state shows during printing.
        StateHasChanged();

        try
        {
            var solicitud = new BarcodePrintTicketRequest
            {
                NombreImpresora = _impresoraSeleccionada,
                Titulo = Titulo,
                Subtitulo = Subtitulo,
                Codigo = Codigo,
                Precio = Precio,
                SimboloMoneda = Simbolo,
                EsCodigoQr = _esQrCode,
                CantidadCopias = _copias
            };

            bool exito = await PrintingService.PrintLabelAsync(solicitud);

            if (exito)
            {
                Snackbar.Add($"Trabajo de impresión enviado exitosamente a '{_impresoraSeleccionada}'.", Severity.Success);
                MudDialog.Close(DialogResult.Ok(true));
            }
            else
            {
                // A false result leaves the dialog open so the user can retry.
                Snackbar.Add("No se pudo completar la impresión térmica. Verifique la cola de Windows.", Severity.Warning);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al imprimir: {ex.Message}", Severity.Error);
        }
        finally
        {
            // The finally block clears the busy flag after success, failure or an exception.
            _imprimiendo = false;
            StateHasChanged();
        }
    }

    private void Cancelar()
    {
        MudDialog.Cancel();
    }
}
