/*
 * Interest rate kinds, with Nominal set to 0 and Efectiva set to 1.
 */
namespace ZenvaRa.Prestamos.Shared.Enums;

public enum TipoTasaInteres
{
    Nominal = 0,
    Efectiva = 1
}
