/*
 * Builds a receipt byte stream with a 32-character line width by appending control sequences and
 * encoded text to one MemoryStream. Iniciar resets it, the fluent methods append in call order,
 * and ObtenerBytes copies the result.
 */
using System;
using System.IO;
using System.Text;

namespace ZenvaRa.Utilities.Printing;

public class ThermalTicketBuilder : IThermalTicketBuilder
{
    private readonly MemoryStream _buffer = new();

    private static readonly byte[] EscInit = new byte[] { 0x1B, 0x40 };
    private static readonly byte[] EscAlignLeft = new byte[] { 0x1B, 0x61, 0x00 };
    private static readonly byte[] EscAlignCenter = new byte[] { 0x1B, 0x61, 0x01 };
    private static readonly byte[] EscCutPaper = new byte[] { 0x1D, 0x56, 0x42, 0x00 };

    public IThermalTicketBuilder Iniciar()
    {
        // Truncating discards any earlier ticket, so Iniciar must come first; anything appended
        // before it is lost.
        _buffer.SetLength(0);
        _buffer.Write(EscInit, 0, EscInit.Length);
        return this;
    }

    public IThermalTicketBuilder CentrarTexto(string texto)
    {
        _buffer.Write(EscAlignCenter, 0, EscAlignCenter.Length);

        var bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(texto + "\n");
        _buffer.Write(bytes, 0, bytes.Length);

        // Restores left alignment so later lines are not centered.
        _buffer.Write(EscAlignLeft, 0, EscAlignLeft.Length);
        return this;
    }

    public IThermalTicketBuilder AgregarLinea(string texto)
    {
        var bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(texto + "\n");
        _buffer.Write(bytes, 0, bytes.Length);
        return this;
    }

    public IThermalTicketBuilder AgregarSeparador(char caracter = '-')
    {
        // The separator is 32 characters wide, the same width the two-column rows pad to.
        string linea = new string(caracter, 32) + "\n";
        var bytes = Encoding.ASCII.GetBytes(linea);
        _buffer.Write(bytes, 0, bytes.Length);
        return this;
    }

    public IThermalTicketBuilder AgregarFilaDosColumnas(string izquierda, string derecha)
    {
        // Only the left column is cut, to 20 characters; the right column is kept whole.
        string columnaIzquierda = izquierda.Length > 20 ? izquierda.Substring(0, 20) : izquierda;
        string columnaDerecha = derecha;

        // Pads the row to 32 characters with at least one space. For example, "Total" and "12.50"
        // get 22 spaces, while a 20-character left and a 15-character right get 1 space, which
        // gives a 36-character row.
        int espacios = Math.Max(1, 32 - columnaIzquierda.Length - columnaDerecha.Length);
        string fila = columnaIzquierda + new string(' ', espacios) + columnaDerecha + "\n";

        var bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(fila);
        _buffer.Write(bytes, 0, bytes.Length);
        return this;
    }

    public IThermalTicketBuilder CortarPapel()
    {
        _buffer.Write(Encoding.ASCII.GetBytes("\n\n\n"));
        _buffer.Write(EscCutPaper, 0, EscCutPaper.Length);
        return this;
    }

    public byte[] ObtenerBytes()
    {
        // Copies the whole buffer without clearing it, so it can be called more than once.
        return _buffer.ToArray();
    }
}
