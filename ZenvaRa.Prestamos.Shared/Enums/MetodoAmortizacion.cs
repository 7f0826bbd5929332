/*
 * Amortization schemes a schedule can use, numbered explicitly from 0 to 2.
 */
namespace ZenvaRa.Prestamos.Shared.Enums;

public enum MetodoAmortizacion
{
    Frances = 0,
    Aleman = 1,
    Bullet = 2
}
