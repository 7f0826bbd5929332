namespace ZenvaRa.Caja.Shared.Ports;

/// <summary>
/// Proveedor nulo por defecto: devuelve siempre <c>0</c> cuando no hay un proveedor
/// real registrado.
/// </summary>
public sealed class TotalEsperadoCajaProviderNulo : ITotalEsperadoCajaProvider
{
    /// <summary>
    /// With this provider, the expected total is 0, so the difference equals the full counted
    /// amount.
    /// </summary>
    public Task<decimal> ObtenerTotalEsperadoAsync(int idSesion, CancellationToken ct = default)
        => Task.FromResult(0m);
}
