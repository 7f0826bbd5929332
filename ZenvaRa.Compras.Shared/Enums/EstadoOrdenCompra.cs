/*
 * Purchase order lifecycle from draft to completed or cancelled, numbered from 1.
 */
namespace ZenvaRa.Compras.Shared.Enums;

public enum EstadoOrdenCompra
{
    BORRADOR = 1,
    APROBADA = 2,
    EN_TRANSITO = 3,
    EN_ADUANA = 4,
    RECIBIDA_PARCIAL = 5,
    COMPLETADA = 6,
    CANCELADA = 7
}
