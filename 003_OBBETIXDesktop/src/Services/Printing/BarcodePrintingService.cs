using System.Text;
using OBBETIX.Desktop.Models.Printing;
using ZXing;
using ZXing.Rendering;

namespace OBBETIX.Desktop.Services.Printing;

/// <summary>
/// Etiquetas ESC/POS crudas (Code 128 o QR nativos de la impresora termica) y su vista previa SVG.
/// </summary>
public class BarcodePrintingService : IBarcodePrintingService
{
    private static readonly byte[] Inicializar = { 0x1B, 0x40 };
    private static readonly byte[] Centrar = { 0x1B, 0x61, 0x01 };
    private static readonly byte[] NegritaSi = { 0x1B, 0x45, 0x01 };
    private static readonly byte[] NegritaNo = { 0x1B, 0x45, 0x00 };
    private static readonly byte[] AvanzarYCortar = { 0x1B, 0x64, 0x03, 0x1D, 0x56, 0x42, 0x00 };

    public string? SelectedLabelPrinter { get; set; }

    public List<string> GetInstalledPrinters() => ThermalPrinterHelper.GetInstalledPrinters();

    public async Task<bool> PrintLabelAsync(BarcodePrintTicketRequest request)
    {
        var impresora = string.IsNullOrWhiteSpace(request.NombreImpresora) ? SelectedLabelPrinter : request.NombreImpresora;
        if (string.IsNullOrWhiteSpace(request.Codigo) || string.IsNullOrWhiteSpace(impresora))
            return false;

        var etiqueta = ConstruirEtiqueta(request);
        var trabajo = new List<byte>();
        for (int i = 0; i < Math.Max(1, request.CantidadCopias); i++)
            trabajo.AddRange(etiqueta);

        return await ThermalPrinterHelper.SendRawAsync(impresora, trabajo.ToArray());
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

    public string GenerateCodePreviewDataUri(string code, bool isQrCode)
    {
        if (string.IsNullOrWhiteSpace(code)) return string.Empty;

        var escritor = new BarcodeWriterSvg
        {
            Format = isQrCode ? BarcodeFormat.QR_CODE : BarcodeFormat.CODE_128,
            Options = new ZXing.Common.EncodingOptions { Width = isQrCode ? 160 : 260, Height = isQrCode ? 160 : 80, Margin = 1 }
        };
        SvgRenderer.SvgImage svg = escritor.Write(code);
        return "data:image/svg+xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(svg.Content));
    }

    private static byte[] ConstruirEtiqueta(BarcodePrintTicketRequest r)
    {
        var b = new List<byte>();
        b.AddRange(Inicializar);
        b.AddRange(Centrar);
        if (!string.IsNullOrWhiteSpace(r.Titulo))
        {
            b.AddRange(NegritaSi);
            b.AddRange(Texto(r.Titulo + "\n"));
            b.AddRange(NegritaNo);
        }
        if (!string.IsNullOrWhiteSpace(r.Subtitulo))
            b.AddRange(Texto(r.Subtitulo + "\n"));

        var datos = Encoding.ASCII.GetBytes(r.Codigo);
        if (r.EsCodigoQr)
        {
            // GS ( k: modelo 2, modulo 6, correccion M, guardar y luego imprimir el simbolo.
            b.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 });
            b.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x43, 0x06 });
            b.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x45, 0x31 });
            int largo = datos.Length + 3;
            b.AddRange(new byte[] { 0x1D, 0x28, 0x6B, (byte)(largo % 256), (byte)(largo / 256), 0x31, 0x50, 0x30 });
            b.AddRange(datos);
            b.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 0x30 });
            b.AddRange(Texto("\n" + r.Codigo + "\n"));
        }
        else
        {
            // GS h alto, GS w ancho, GS H texto debajo, GS k 73: Code 128 juego B.
            b.AddRange(new byte[] { 0x1D, 0x68, 0x50, 0x1D, 0x77, 0x02, 0x1D, 0x48, 0x02 });
            var code128 = new List<byte> { 0x7B, 0x42 };
            code128.AddRange(datos);
            b.AddRange(new byte[] { 0x1D, 0x6B, 0x49, (byte)code128.Count });
            b.AddRange(code128);
            b.AddRange(Texto("\n"));
        }

        if (r.Precio.HasValue)
        {
            b.AddRange(NegritaSi);
            b.AddRange(Texto($"{Extensions.CurrencyFormatExtensions.SimboloBase} {r.Precio.Value:N2}\n"));
            b.AddRange(NegritaNo);
        }
        b.AddRange(AvanzarYCortar);
        return b.ToArray();
    }

    private static byte[] Texto(string texto) => Encoding.Latin1.GetBytes(texto);
}
