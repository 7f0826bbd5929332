/*
 * Ways to spread extra costs: by value, volume or quantity.
 */
namespace ZenvaRa.Compras.Shared.Enums;

public enum MetodoProrrateo
{
    VALOR = 1,
    CBM = 2,
    CANTIDAD = 3
}
