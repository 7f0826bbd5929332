/*
 * Session states; CerrarAsync only closes sessions that are Abierta.
 */
namespace ZenvaRa.Caja.Shared.Enums;

public enum EstadoSesionCaja
{
    Abierta = 1,
    Cerrada = 2
}
