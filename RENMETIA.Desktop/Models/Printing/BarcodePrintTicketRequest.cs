/*
 * Data for printing one barcode or QR label: target printer, title, subtitle, code, an optional
 * price with a symbol defaulting to $, and the copy count, default 1.
 */
namespace RENMETIA.Desktop.Models.Printing;

public class BarcodePrintTicketRequest
{
    public string NombreImpresora { get; set; } = string.Empty;
    public string Titulo { get; set; } = string.Empty;
    public string Subtitulo { get; set; } = string.Empty;
    public string Codigo { get; set; } = string.Empty;
    public decimal? Precio { get; set; }
    public string SimboloMoneda { get; set; } = "$";
    public bool EsCodigoQr { get; set; }
    public int CantidadCopias { get; set; } = 1;
}
