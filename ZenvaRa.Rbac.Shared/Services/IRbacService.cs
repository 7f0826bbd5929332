/*
 * Application contract for administering roles, permissions and users and for checking
 * permissions, exchanging DTOs instead of entities. Unlike the repository port, the listing
 * methods default soloActivos to true, and none of the methods looks up a single item by id.
 */
using ZenvaRa.Rbac.Shared.DTOs;

namespace ZenvaRa.Rbac.Shared.Services;

public interface IRbacService
{
    // Roles
    Task<List<RolDto>> ObtenerRolesAsync(bool soloActivos = true, CancellationToken ct = default);
    Task<RolDto> CrearRolAsync(CrearRolDto dto, CancellationToken ct = default);
    Task<RolDto> ActualizarRolAsync(int id, ActualizarRolDto dto, CancellationToken ct = default);
    Task EliminarRolAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Accepts a List of permission ids, which fits the repository's replace method because that
    /// method takes an IEnumerable.
    /// </summary>
    Task EstablecerPermisosRolAsync(int idRol, List<int> idsPermiso, CancellationToken ct = default);

    // Permisos
    Task<List<PermisoDto>> ObtenerPermisosAsync(CancellationToken ct = default);
    Task<PermisoDto> CrearPermisoAsync(CrearPermisoDto dto, CancellationToken ct = default);

    // Usuarios
    Task<List<UsuarioDto>> ObtenerUsuariosAsync(bool soloActivos = true, CancellationToken ct = default);
    Task<UsuarioDto> CrearUsuarioAsync(CrearUsuarioDto dto, CancellationToken ct = default);
    Task<UsuarioDto> ActualizarUsuarioAsync(int id, ActualizarUsuarioDto dto, CancellationToken ct = default);
    Task EliminarUsuarioAsync(int id, CancellationToken ct = default);

    // Overrides
    Task EstablecerOverrideAsync(int idUsuario, int idPermiso, bool otorgado, CancellationToken ct = default);

    // Consulta
    Task<bool> TienePermisoAsync(int idUsuario, string codigoPermiso, CancellationToken ct = default);
}
