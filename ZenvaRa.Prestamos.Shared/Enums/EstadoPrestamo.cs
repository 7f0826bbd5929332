/*
 * Loan status values, each pinned to an explicit integer from 0 to 3.
 */
namespace ZenvaRa.Prestamos.Shared.Enums;

public enum EstadoPrestamo
{
    Activo = 0,
    Cancelado = 1,
    Refinanciado = 2,
    EnMora = 3
}
