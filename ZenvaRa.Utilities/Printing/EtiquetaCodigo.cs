using System.Text;
using ZXing;
using ZXing.Rendering;

namespace ZenvaRa.Utilities.Printing;

/// <summary>
/// Etiqueta ESC/POS cruda (Code 128 o QR nativos de la impresora termica) y su vista previa SVG.
/// </summary>
public static class EtiquetaCodigo
{
    private static readonly byte[] Inicializar = { 0x1B, 0x40 };
    private static readonly byte[] Centrar = { 0x1B, 0x61, 0x01 };
    private static readonly byte[] NegritaSi = { 0x1B, 0x45, 0x01 };
    private static readonly byte[] NegritaNo = { 0x1B, 0x45, 0x00 };
    private static readonly byte[] AvanzarYCortar = { 0x1B, 0x64, 0x03, 0x1D, 0x56, 0x42, 0x00 };

    /// <summary>Bytes de una etiqueta; el precio ya viene con su simbolo o es null.</summary>
    public static byte[] Construir(string titulo, string subtitulo, string codigo, string? precio, bool esQr)
    {
        var b = new List<byte>();
        b.AddRange(Inicializar);
        b.AddRange(Centrar);
        if (!string.IsNullOrWhiteSpace(titulo))
        {
            b.AddRange(NegritaSi);
            b.AddRange(Texto(titulo + "\n"));
            b.AddRange(NegritaNo);
        }
        if (!string.IsNullOrWhiteSpace(subtitulo))
            b.AddRange(Texto(subtitulo + "\n"));

        var datos = Encoding.ASCII.GetBytes(codigo);
        if (esQr)
        {
            // GS ( k: modelo 2, modulo 6, correccion M, guardar y luego imprimir el simbolo.
            b.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 });
            b.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x43, 0x06 });
            b.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x45, 0x31 });
            int largo = datos.Length + 3;
            b.AddRange(new byte[] { 0x1D, 0x28, 0x6B, (byte)(largo % 256), (byte)(largo / 256), 0x31, 0x50, 0x30 });
            b.AddRange(datos);
            b.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 0x30 });
            b.AddRange(Texto("\n" + codigo + "\n"));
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

        if (precio != null)
        {
            b.AddRange(NegritaSi);
            b.AddRange(Texto(precio + "\n"));
            b.AddRange(NegritaNo);
        }
        b.AddRange(AvanzarYCortar);
        return b.ToArray();
    }

    /// <summary>La misma etiqueta repetida, de 1 a 50 copias.</summary>
    public static byte[] Copias(byte[] etiqueta, int copias) =>
        Enumerable.Repeat(etiqueta, Math.Clamp(copias, 1, 50)).SelectMany(e => e).ToArray();

    /// <summary>Data URI (SVG en base64) con el QR o el Code 128.</summary>
    public static string VistaPreviaDataUri(string codigo, bool esQr)
    {
        if (string.IsNullOrWhiteSpace(codigo)) return string.Empty;

        var escritor = new BarcodeWriterSvg
        {
            Format = esQr ? BarcodeFormat.QR_CODE : BarcodeFormat.CODE_128,
            Options = new ZXing.Common.EncodingOptions { Width = esQr ? 160 : 260, Height = esQr ? 160 : 80, Margin = 1 }
        };
        SvgRenderer.SvgImage svg = escritor.Write(codigo);
        return "data:image/svg+xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(svg.Content));
    }

    private static byte[] Texto(string texto) => Encoding.Latin1.GetBytes(texto);
}
