namespace ZenvaRa.Caja.Shared.Ports;

/// <summary>
/// Implementación nula del proveedor de operador de caja: devuelve siempre el
/// usuario por defecto (id=1).
/// </summary>
public sealed class OperadorCajaProviderNulo : IOperadorCajaProvider
{
    /// <summary>
    /// Id del usuario por defecto usado cuando no hay autenticación integrada.
    /// </summary>
    public const int IdOperadorPorDefecto = 1;

    /// <summary>
    /// Every operation is attributed to user 1 unless a real provider is registered.
    /// </summary>
    public Task<int> ObtenerIdOperadorAsync(CancellationToken ct = default) => Task.FromResult(IdOperadorPorDefecto);

    /// <summary>
    /// Gives a display name built from the id alone, with no lookup.
    /// </summary>
    public Task<string> ObtenerNombreOperadorAsync(int idUsuario, CancellationToken ct = default)
        => Task.FromResult($"Operador #{idUsuario}");
}
