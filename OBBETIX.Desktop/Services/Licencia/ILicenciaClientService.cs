/*
 * License client contract. Access check, sign-in and sign-up each return an EstadoAccesoApp, and
 * it also lists active plans. It returns URLs for a per-plan checkout session and for a portal
 * session.
 */
namespace OBBETIX.Desktop.Services.Licencia;

public interface ILicenciaClientService
{
    Task<EstadoAccesoApp> VerificarAccesoInicialAsync();
    Task<EstadoAccesoApp> IniciarSesionAsync(string email, string password);
    Task<EstadoAccesoApp> RegistrarCuentaAsync(string email, string password, string nombreNegocio);
    Task<List<PlanInfoItem>> ObtenerPlanesActivosAsync();
    Task<string> CrearCheckoutSessionUrlAsync(Guid planId);
    Task<string> CrearPortalSessionUrlAsync();
}
