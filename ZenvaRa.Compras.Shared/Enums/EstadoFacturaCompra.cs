/*
 * Purchase invoice states, numbered from 1, so zero matches none.
 */
namespace ZenvaRa.Compras.Shared.Enums;

public enum EstadoFacturaCompra
{
    RECIBIDA = 1,
    ANULADA = 2
}
