/*
 * Turns a label request into raw ESC/POS bytes and sends them to a thermal printer. The printer
 * name comes from the request, or falls back to SelectedLabelPrinter. EtiquetaCodigo builds one
 * label and repeats it for the copy count, and ThermalPrinterHelper spools the result. The SVG
 * preview goes through EtiquetaCodigo alone and never touches a printer.
 */
using OBBETIX.Desktop.Models.Printing;
using ZenvaRa.Utilities.Printing;

namespace OBBETIX.Desktop.Services.Printing;

/// <summary>
/// Etiquetas ESC/POS crudas (Code 128 o QR nativos de la impresora termica) y su vista previa SVG.
/// </summary>
public class BarcodePrintingService : IBarcodePrintingService
{
    public string? SelectedLabelPrinter { get; set; }

    public List<string> GetInstalledPrinters() => ThermalPrinterHelper.GetInstalledPrinters();

    public async Task<bool> PrintLabelAsync(BarcodePrintTicketRequest request)
    {
        var impresora = string.IsNullOrWhiteSpace(request.NombreImpresora) ? SelectedLabelPrinter : request.NombreImpresora;
        // A blank code, or no usable printer after the fallback, returns false before anything is
        // built or sent.
        if (string.IsNullOrWhiteSpace(request.Codigo) || string.IsNullOrWhiteSpace(impresora))
            return false;

        // The price text is the base currency symbol, a space and the amount with two decimals in
        // the current culture; with no price, null goes to the label.
        var precio = request.Precio.HasValue ? $"{Extensions.CurrencyFormatExtensions.SimboloBase} {request.Precio.Value:N2}" : null;
        var etiqueta = EtiquetaCodigo.Construir(request.Titulo, request.Subtitulo, request.Codigo, precio, request.EsCodigoQr);
        return await ThermalPrinterHelper.SendRawAsync(impresora, EtiquetaCodigo.Copias(etiqueta, request.CantidadCopias));
    }

    public Task<bool> PrintDirectLabelAsync(string title, string subtitle, string code, decimal? price, bool isQrCode = true, int copies = 1)
    {
        return PrintLabelAsync(new BarcodePrintTicketRequest
        {
            NombreImpresora = SelectedLabelPrinter,
            Titulo = title,
            Subtitulo = subtitle,
            Codigo = code,
            Precio = price,
            EsCodigoQr = isQrCode,
            CantidadCopias = copies
        });
    }

    public string GenerateCodePreviewDataUri(string code, bool isQrCode) =>
        EtiquetaCodigo.VistaPreviaDataUri(code, isQrCode);
}
