using System.Globalization;
using System.Text;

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

    public byte[] BuildBytes()
    {
        var bytes = new List<byte>();
        bytes.AddRange(Inicializar);
        bytes.AddRange(PaginaPc850);
        bytes.AddRange(_cuerpo);
        return bytes.ToArray();
    }

    private void Linea(string texto)
    {
        // Las lineas mas largas que el papel se parten en trozos del ancho.
        var limpio = texto.Replace("\r", string.Empty).Replace("\n", " ");
        if (limpio.Length == 0) limpio = " ";
        for (int i = 0; i < limpio.Length; i += _ancho)
        {
            _cuerpo.AddRange(Codificacion.GetBytes(limpio.Substring(i, Math.Min(_ancho, limpio.Length - i))));
            _cuerpo.Add(0x0A);
        }
    }

    private static string Monto(decimal valor) => valor.ToString("N2", CultureInfo.InvariantCulture);
}
