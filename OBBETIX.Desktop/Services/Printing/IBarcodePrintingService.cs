using OBBETIX.Desktop.Models.Printing;

namespace OBBETIX.Desktop.Services.Printing;

public interface IBarcodePrintingService
{
    string? SelectedLabelPrinter { get; set; }
    List<string> GetInstalledPrinters();
    Task<bool> PrintLabelAsync(BarcodePrintTicketRequest request);
    /// <summary>
    /// isQrCode defaults to true and copies to 1. price is optional.
    /// </summary>
    Task<bool> PrintDirectLabelAsync(string title, string subtitle, string code, decimal? price, bool isQrCode = true, int copies = 1);

    /// <summary>
    /// Genera una imagen de data URI en base64 con el código QR o código de barras Code 128.
    /// Usado por GridGenerar.razor para mostrar el «ticket etiqueta» en el tab Preview
    /// ANTES de ejecutar la impresión cruda (RAW ESC/POS).
    /// </summary>
    string GenerateCodePreviewDataUri(string code, bool isQrCode);
}
