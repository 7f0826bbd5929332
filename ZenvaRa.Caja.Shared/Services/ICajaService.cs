/*
 * Contract for listing, opening and closing cash sessions, implemented by CajaService and
 * registered by AddCaja.
 */
using ZenvaRa.Caja.Shared.DTOs;

namespace ZenvaRa.Caja.Shared.Services;

public interface ICajaService
{
    Task<List<SesionCajaDto>> ObtenerSesionesAsync(FiltroCajaDto filtro, CancellationToken ct = default);
    Task<SesionCajaDto> AbrirAsync(AbrirCajaDto dto, CancellationToken ct = default);
    Task<SesionCajaDto> CerrarAsync(int idSesion, CerrarCajaDto dto, CancellationToken ct = default);
}
