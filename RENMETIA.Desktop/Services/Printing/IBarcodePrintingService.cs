using RENMETIA.Desktop.Models.Printing;

namespace RENMETIA.Desktop.Services.Printing;

public interface IBarcodePrintingService
{
    string SelectedLabelPrinter { get; set; }
    List<string> GetInstalledPrinters();
    Task<bool> PrintLabelAsync(BarcodePrintTicketRequest request);

    /// <summary>Data URI (SVG en base64) con el QR o el Code 128 para la vista previa.</summary>
    string GenerateCodePreviewDataUri(string code, bool isQrCode);
}
