namespace ZenvaRa.Licensing.Modelos;

/// <summary>
/// Define el tipo de vínculo de un usuario desktop de ZenvaRa.
/// </summary>
public enum TipoUsuarioDesktop
{
    /// <summary>
    /// Dueño vinculado a la nube de ZenvaRa (Monolito / Cloud).
    /// </summary>
    DuenoNube = 0,

    /// <summary>
    /// Operador local vinculado a un Dueño Madre en la red local (LAN / Zero Config).
    /// </summary>
    OperadorLocal = 1
}
