/*
 * Loan direction, with Recibido set to 0 and Otorgado set to 1.
 */
namespace ZenvaRa.Prestamos.Shared.Enums;

public enum TipoPrestamo
{
    Recibido = 0,
    Otorgado = 1
}
