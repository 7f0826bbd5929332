using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Services;

namespace OBBETIX.Desktop.Services.Caja;

/// <summary>
/// Implementación de <see cref="ITotalEsperadoCajaProvider"/> para Obbetix Desktop.
/// Delega el cálculo del total efectivo en movimientos a <see cref="IMovimientoFinancieroService"/>.
/// </summary>
public class TotalEsperadoCajaProvider : ITotalEsperadoCajaProvider
{
    private readonly ICajaRepository _caja;
    private readonly IMovimientoFinancieroService _finanzas;

    public TotalEsperadoCajaProvider(ICajaRepository caja, IMovimientoFinancieroService finanzas)
    { _caja = caja; _finanzas = finanzas; }

    public async Task<decimal> ObtenerTotalEsperadoAsync(int idSesion, CancellationToken ct = default)
    {
        var sesion = await _caja.ObtenerSesionAsync(idSesion, ct);
        // An unknown session yields 0 instead of throwing.
        if (sesion is null) return 0m;
        var movimientos = await _finanzas.CalcularTotalEsperadoCajaAsync(idSesion, ct);
        // Expected total is float plus net movements, for example 500 + 1200 = 1700.
        return sesion.MontoInicial + movimientos;
    }
}
