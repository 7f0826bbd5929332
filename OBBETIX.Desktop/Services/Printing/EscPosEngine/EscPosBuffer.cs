/*
 * Collects ESC/POS commands and PC850-encoded text for one ticket in a body list. BuildBytes then
 * puts the printer reset, the code-page selection and an optional 1-bit logo in front of that
 * body. Each text method sets alignment before writing and leaves it on the left afterwards, so
 * calls can follow one another in any order. Every line goes through Linea, which strips carriage
 * returns, turns newlines into spaces and wraps at the paper width in characters.
 */
using System.Globalization;
using System.Text;
using SkiaSharp;

namespace OBBETIX.Desktop.Services.Printing.EscPosEngine;

/// <summary>
/// Arma un ticket ESC/POS linea a linea; el ancho en caracteres lo da ThermalPaperWidth (32 o 48).
/// El texto va en la pagina de codigos PC850 (ESC t 2) para tildes y eñes.
/// </summary>
public class EscPosBuffer
{
    private static readonly byte[] Inicializar = { 0x1B, 0x40 };
    private static readonly byte[] PaginaPc850 = { 0x1B, 0x74, 0x02 };
    private static readonly byte[] AlinearIzquierda = { 0x1B, 0x61, 0x00 };
    private static readonly byte[] AlinearCentro = { 0x1B, 0x61, 0x01 };
    private static readonly byte[] NegritaSi = { 0x1B, 0x45, 0x01 };
    private static readonly byte[] NegritaNo = { 0x1B, 0x45, 0x00 };
    private static readonly byte[] AvanzarYCortar = { 0x1B, 0x64, 0x04, 0x1D, 0x56, 0x42, 0x00 };

    private static readonly Encoding Codificacion;

    private readonly List<byte> _cuerpo = new();
    private readonly int _ancho;

    static EscPosBuffer()
    {
        // .NET does not provide code page 850 until this provider is registered; registering it
        // once in the static constructor covers every instance.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Codificacion = Encoding.GetEncoding(850);
    }

    public EscPosBuffer(ThermalPaperWidth width)
    {
        _ancho = (int)width;
    }

    public byte[]? LogoBytes { get; set; }

    public void TextoIzquierda(string texto)
    {
        _cuerpo.AddRange(AlinearIzquierda);
        Linea(texto);
    }

    public void TextoCentro(string texto)
    {
        _cuerpo.AddRange(AlinearCentro);
        Linea(texto);
        _cuerpo.AddRange(AlinearIzquierda);
    }

    public void TextoCentroNegrita(string texto)
    {
        _cuerpo.AddRange(NegritaSi);
        TextoCentro(texto);
        _cuerpo.AddRange(NegritaNo);
    }

    public void TextoExtremos(string izquierda, string derecha)
    {
        _cuerpo.AddRange(AlinearIzquierda);
        // Right-justifies by filling the gap with spaces: on 32 columns, "TOTAL" and "150.00" get
        // 21 spaces. When the gap is zero or negative, the two texts are joined by one space and
        // Linea wraps the overflow onto the next lines.
        int espacios = _ancho - izquierda.Length - derecha.Length;
        Linea(espacios > 0 ? izquierda + new string(' ', espacios) + derecha : izquierda + " " + derecha);
    }

    public void lineasGuio() => TextoIzquierda(new string('-', _ancho));

    public void lineasAsteriscos() => TextoIzquierda(new string('*', _ancho));

    public void EncabezadoVenta() => TextoExtremos("CANT x P.UNIT  DESCRIPCION", "IMPORTE");

    public void AgregaArticulo(string nombre, decimal precioUnitario, int cantidad, decimal subtotal)
    {
        TextoIzquierda(nombre.ToUpper());
        TextoExtremos($"{cantidad} x {Monto(precioUnitario)}", Monto(subtotal));
    }

    public void AgregarTotales(string etiqueta, decimal valor) => TextoExtremos(etiqueta, Monto(valor));

    public void CortaTicket() => _cuerpo.AddRange(AvanzarYCortar);

    /// <summary>
    /// The logo is added after the reset and code page but before the body, so it prints at the top
    /// no matter when LogoBytes was set.
    /// </summary>
    public byte[] BuildBytes()
    {
        var bytes = new List<byte>();
        bytes.AddRange(Inicializar);
        bytes.AddRange(PaginaPc850);
        if (LogoBytes != null && LogoBytes.Length > 0)
        {
            bytes.AddRange(LogoRaster(LogoBytes));
        }
        bytes.AddRange(_cuerpo);
        return bytes.ToArray();
    }

    /// <summary>
    /// El logo va centrado como imagen raster de 1 bit (GS v 0), a lo sumo la mitad del ancho del papel
    /// (8 puntos por caracter). Una imagen que no se puede leer no imprime nada.
    /// </summary>
    private byte[] LogoRaster(byte[] imagen)
    {
        using var original = SKBitmap.Decode(imagen);
        if (original == null) return Array.Empty<byte>();

        // Width is capped at half the paper in dots, at eight dots per character: 192 dots on 48
        // columns, 128 on 32. Smaller images are not enlarged, and height keeps the aspect ratio,
        // so a 400x200 image on 48 columns becomes 192x96.
        int anchoMax = _ancho * 8 / 2;
        int ancho = Math.Min(original.Width, anchoMax);
        int alto = Math.Max(1, original.Height * ancho / original.Width);
        using var logo = original.Resize(new SKImageInfo(ancho, alto), SKSamplingOptions.Default) ?? original;

        // Each row packs eight pixels per byte with the leftmost pixel in the highest bit. The GS
        // v 0 header gives bytes per row and row count as low/high byte pairs, so 192 dots give 24
        // bytes per row.
        int bytesPorFila = (logo.Width + 7) / 8;
        var raster = new List<byte>(AlinearCentro)
        {
            0x1D, 0x76, 0x30, 0x00,
            (byte)(bytesPorFila % 256), (byte)(bytesPorFila / 256),
            (byte)(logo.Height % 256), (byte)(logo.Height / 256)
        };
        for (int y = 0; y < logo.Height; y++)
        {
            for (int bx = 0; bx < bytesPorFila; bx++)
            {
                byte octeto = 0;
                for (int bit = 0; bit < 8; bit++)
                {
                    int x = bx * 8 + bit;
                    // Padding bits past the image width in the last byte of a row stay white.
                    if (x >= logo.Width) continue;
                    var c = logo.GetPixel(x, y);
                    // Negro donde el pixel es opaco y oscuro.
                    if (c.Alpha > 127 && (c.Red * 299 + c.Green * 587 + c.Blue * 114) / 1000 < 128)
                        octeto |= (byte)(0x80 >> bit);
                }
                raster.Add(octeto);
            }
        }
        // A line feed after the raster moves past the image before alignment goes back to left.
        raster.Add(0x0A);
        raster.AddRange(AlinearIzquierda);
        return raster.ToArray();
    }

    private void Linea(string texto)
    {
        // Las lineas mas largas que el papel se parten en trozos del ancho.
        var limpio = texto.Replace("\r", string.Empty).Replace("\n", " ");
        // An empty text still sends one space and a line feed, so the paper advances one row.
        if (limpio.Length == 0) limpio = " ";
        for (int i = 0; i < limpio.Length; i += _ancho)
        {
            _cuerpo.AddRange(Codificacion.GetBytes(limpio.Substring(i, Math.Min(_ancho, limpio.Length - i))));
            _cuerpo.Add(0x0A);
        }
    }

    /// <summary>
    /// Invariant culture keeps amounts in the form 1,234.50 whatever the machine locale.
    /// </summary>
    private static string Monto(decimal valor) => valor.ToString("N2", CultureInfo.InvariantCulture);
}
