namespace ZenvaRa.Caja.Shared.Ports;

/// <summary>
/// Proveedor externo de efectivo esperado en caja al cerrar una sesión:
/// dado el <c>IdSesion</c>, devuelve cuánto efectivo se espera encontrar en la caja física.
/// </summary>
public interface ITotalEsperadoCajaProvider
{
    /// <summary>
    /// Obtiene el efectivo esperado para la sesión indicada.
    /// </summary>
    Task<decimal> ObtenerTotalEsperadoAsync(int idSesion, CancellationToken ct = default);
}
