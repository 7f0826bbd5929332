namespace ZenvaRa.Caja.Shared.Enums;

/// <summary>
/// Values start at 1, so an uninitialised 0 matches neither state.
/// </summary>
public enum EstadoSesionCaja
{
    ABIERTA = 1,
    CERRADA = 2
}
