/*
 * Persistence port used by CajaService to look up a session by id or the active one, list filtered
 * sessions, create sessions and update them.
 */
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Entities;

namespace ZenvaRa.Caja.Shared.Ports;

public interface ICajaRepository
{
    Task<SesionCaja?> ObtenerSesionAsync(int idSesion, CancellationToken ct = default);
    Task<SesionCaja?> ObtenerSesionActivaAsync(int? idUsuario = null, CancellationToken ct = default);
    Task<List<SesionCaja>> ObtenerSesionesAsync(FiltroCajaDto filtro, CancellationToken ct = default);
    Task<SesionCaja> CrearSesionAsync(SesionCaja sesion, CancellationToken ct = default);
    Task ActualizarSesionAsync(SesionCaja sesion, CancellationToken ct = default);
    Task GuardarCambiosAsync(CancellationToken ct = default);
}
