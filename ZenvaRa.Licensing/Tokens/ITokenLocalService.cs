namespace ZenvaRa.Licensing.Tokens;

/// <summary>
/// Callers that omit appName all share the "ZenvaRa_Apps" folder and therefore one token file.
/// </summary>
public interface ITokenLocalService
{
    /// <summary>
    /// Guarda el token en AppData/Local/ZenvaRa/[AppName]/.zenvara_license.dat encriptado usando el hardware del equipo.
    /// </summary>
    Task GuardarTokenAsync(string token, string appName = "ZenvaRa_Apps");

    /// <summary>
    /// Obtiene el token desencriptado desde AppData/Local/ZenvaRa/[AppName]/.zenvara_license.dat.
    /// </summary>
    Task<string?> ObtenerTokenAsync(string appName = "ZenvaRa_Apps");

    /// <summary>
    /// Valida el token local y extrae su estructura y perfil de licencia (Offline).
    /// </summary>
    Task<InfoTokenLocal> ValidarTokenLocalAsync(string appName = "ZenvaRa_Apps");
}
