/*
 * Groups terminal checks and account operations for a system slug, returning typed result models.
 * Startup and offline validation both yield EstadoTerminalResultado. Linking by credentials or by
 * a cloud JWT both yield RespuestaVinculacionResultado. Migration defaults its reason to
 * CambioDeEquipo.
 */
using ZenvaRa.Licensing.Modelos;

namespace ZenvaRa.Licensing.Servicios;

public interface ITelemetriaClienteService
{
    Task<EstadoTerminalResultado> ValidarArranqueAsync(string sistemaSlug, string versionApp = "1.0.0");
    Task<RespuestaVinculacionResultado> VincularCuentaAsync(string sistemaSlug, string email, string password);
    Task<RespuestaDesvinculacionResultado> DesvincularCuentaAsync(string sistemaSlug);
    Task<RespuestaVinculacionResultado> VincularSesionCloudAsync(string sistemaSlug, string jwtToken);
    Task<RespuestaMigracionResultado> MigrarTerminalAsync(string sistemaSlug, string email, string password, string motivo = "CambioDeEquipo");
    Task<EstadoTerminalResultado> ValidarOfflineAsync(string sistemaSlug);
    Task<List<SistemaPlanMonolitoDTO>> ObtenerPlanesAsync(string sistemaSlug);
}
