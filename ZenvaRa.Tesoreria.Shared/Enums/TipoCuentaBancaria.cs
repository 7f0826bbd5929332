/*
 * Enum of six account kinds; Corriente is value 0 and thus the default.
 */
namespace ZenvaRa.Tesoreria.Shared.Enums;

public enum TipoCuentaBancaria
{
    Corriente,
    Ahorros,
    BilleteraDigital,
    PasarelaPago,
    PuntoDeVenta,
    FondoFijo
}
