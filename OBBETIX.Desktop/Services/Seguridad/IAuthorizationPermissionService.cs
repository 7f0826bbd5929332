/*
 * Combines synchronous permission checks for the current session with asynchronous reads and
 * writes of role permission codes and per-user overrides, catalog synchronization and a reload of
 * the active session's permissions. OnPermissionsChanged lets the UI show or hide elements when
 * they change.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad;

public interface IAuthorizationPermissionService
{
    // Evento para que la UI sepa cuándo ocultar/mostrar elementos
    event Action OnPermissionsChanged;

    IPermisosCatalogRegistry CatalogRegistry { get; }

    bool HasPermission(string permissionCode);

    bool HasAnyPermission(params string[] permissionCodes);

    bool HasModuleAccess(string modulo);

    bool HasAdministrativeAccess();


    /// <summary>
    /// Returned as a set, so each permission code appears at most once.
    /// </summary>
    Task<HashSet<string>> ObtenerPermisosEfectivosUsuarioAsync(int idUsuario);



    Task<List<string>> ObtenerCodigosPermisosRolAsync(int idRol);

    Task<Dictionary<string, bool>> ObtenerOverridesUsuarioAsync(int idUsuario);

    Task GuardarPermisosRolAsync(
        int idRol,
        IEnumerable<string> codigosPermisos);

    Task GuardarOverridesUsuarioAsync(
        int idUsuario,
        Dictionary<string, bool> overrides);

    Task SincronizarCatalogoPermisosAsync();

    Task RecargarPermisosSesionActivaAsync();
}
