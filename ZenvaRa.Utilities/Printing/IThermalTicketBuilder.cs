/*
 * Fluent contract for composing a receipt as printer bytes: each method appends to the ticket and
 * returns the builder, and ObtenerBytes ends the chain.
 */
namespace ZenvaRa.Utilities.Printing;

public interface IThermalTicketBuilder
{
    IThermalTicketBuilder Iniciar();

    IThermalTicketBuilder CentrarTexto(string texto);

    IThermalTicketBuilder AgregarLinea(string texto);

    IThermalTicketBuilder AgregarSeparador(char caracter = '-');

    IThermalTicketBuilder AgregarFilaDosColumnas(string izquierda, string derecha);

    IThermalTicketBuilder CortarPapel();

    byte[] ObtenerBytes();
}
