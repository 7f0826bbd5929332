/*
 * Turns a print request into an ESC/POS label, sends it raw to a printer queue, and produces
 * preview images of codes.
 */
using Impresoras;
using RENMETIA.Desktop.Models.Printing;
using ZenvaRa.Utilities.Printing;

namespace RENMETIA.Desktop.Services.Printing;

/// <summary>
/// Etiquetas ESC/POS (ZenvaRa.Utilities.Printing) enviadas a la cola de impresion.
/// </summary>
public class BarcodePrintingService : IBarcodePrintingService
{
    public string SelectedLabelPrinter { get; set; } = string.Empty;

    public List<string> GetInstalledPrinters() => ColaImpresion.ObtenerImpresoras();

    public async Task<bool> PrintLabelAsync(BarcodePrintTicketRequest request)
    {
        // A blank printer name in the request falls back to SelectedLabelPrinter. If both are
        // blank, or the code is blank, nothing is sent and the method returns false.
        var impresora = string.IsNullOrWhiteSpace(request.NombreImpresora) ? SelectedLabelPrinter : request.NombreImpresora;
        if (string.IsNullOrWhiteSpace(request.Codigo) || string.IsNullOrWhiteSpace(impresora))
            return false;

        // The price reads as symbol, space and amount with two decimals in the current culture,
        // for example 12.5 gives "$ 12.50"; with no price, null is passed.
        var precio = request.Precio.HasValue ? $"{request.SimboloMoneda} {request.Precio.Value:N2}" : null;
        var etiqueta = EtiquetaCodigo.Construir(request.Titulo, request.Subtitulo, request.Codigo, precio, request.EsCodigoQr);
        return await ColaImpresion.EnviarRawAsync(impresora, EtiquetaCodigo.Copias(etiqueta, request.CantidadCopias));
    }

    public string GenerateCodePreviewDataUri(string code, bool isQrCode) =>
        EtiquetaCodigo.VistaPreviaDataUri(code, isQrCode);
}
