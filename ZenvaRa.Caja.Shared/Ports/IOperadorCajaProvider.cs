namespace ZenvaRa.Caja.Shared.Ports;

/// <summary>
/// Proveedor del Id del operador/usuario que ejecuta una operación de caja.
/// </summary>
public interface IOperadorCajaProvider
{
    /// <summary>
    /// Id of the user running the current operation.
    /// </summary>
    Task<int> ObtenerIdOperadorAsync(CancellationToken ct = default);

    /// <summary>
    /// Devuelve el nombre del operador de caja por su Id.
    /// </summary>
    Task<string> ObtenerNombreOperadorAsync(int idUsuario, CancellationToken ct = default)
        => Task.FromResult($"Operador #{idUsuario}");
}
