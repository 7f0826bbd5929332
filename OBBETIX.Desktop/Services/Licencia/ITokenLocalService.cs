/*
 * Saves, reads and deletes a locally stored token, and validates it into an InfoTokenLocal.
 */
namespace OBBETIX.Desktop.Services.Licencia;

public interface ITokenLocalService
{
    Task GuardarTokenAsync(string token);
    Task<string?> ObtenerTokenAsync();
    Task<InfoTokenLocal?> ValidarTokenLocalAsync();
    Task EliminarTokenAsync();
}
