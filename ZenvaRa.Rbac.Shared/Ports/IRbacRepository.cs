/*
 * Persistence port for roles, permissions, users and the links between them, working with entities
 * rather than DTOs. Lookups by id, name, code or document have nullable results, and callers must
 * handle the no-match case. Every method takes an optional cancellation token. GuardarCambiosAsync
 * is declared separately from the individual writes.
 */
using ZenvaRa.Rbac.Shared.Entities;

namespace ZenvaRa.Rbac.Shared.Ports;

public interface IRbacRepository
{
    // Roles
    Task<List<Rol>> ObtenerRolesAsync(bool soloActivos, CancellationToken ct = default);
    Task<Rol?> ObtenerRolPorIdAsync(int id, CancellationToken ct = default);
    Task<Rol?> ObtenerRolPorNombreAsync(string nombre, CancellationToken ct = default);
    Task<Rol> CrearRolAsync(Rol rol, CancellationToken ct = default);
    Task ActualizarRolAsync(Rol rol, CancellationToken ct = default);
    Task EliminarRolAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Answers only whether the role has any users at all, not how many.
    /// </summary>
    Task<bool> ExistenUsuariosEnRolAsync(int idRol, CancellationToken ct = default);

    // Permisos
    Task<List<Permiso>> ObtenerPermisosAsync(CancellationToken ct = default);
    Task<Permiso?> ObtenerPermisoPorCodigoAsync(string codigo, CancellationToken ct = default);
    Task<Permiso?> ObtenerPermisoPorIdAsync(int id, CancellationToken ct = default);
    Task<Permiso> CrearPermisoAsync(Permiso permiso, CancellationToken ct = default);

    // Usuarios
    Task<List<Usuario>> ObtenerUsuariosAsync(bool soloActivos, CancellationToken ct = default);
    Task<Usuario?> ObtenerUsuarioPorIdAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Kept separate from ObtenerUsuarioPorIdAsync; both return a nullable Usuario for a single id.
    /// </summary>
    Task<Usuario?> ObtenerUsuarioConAccesoAsync(int id, CancellationToken ct = default);
    Task<Usuario?> ObtenerUsuarioPorDocumentoAsync(string documento, CancellationToken ct = default);
    Task<Usuario> CrearUsuarioAsync(Usuario usuario, CancellationToken ct = default);
    Task ActualizarUsuarioAsync(Usuario usuario, CancellationToken ct = default);
    Task EliminarUsuarioAsync(int id, CancellationToken ct = default);

    // Relaciones
    Task ReemplazarPermisosDeRolAsync(int idRol, IEnumerable<int> idsPermiso, CancellationToken ct = default);
    /// <summary>
    /// Takes a whole UsuarioPermiso entity, so the caller builds the per-user override record
    /// before the call.
    /// </summary>
    Task EstablecerOverrideAsync(UsuarioPermiso overridePermiso, CancellationToken ct = default);
    Task GuardarCambiosAsync(CancellationToken ct = default);
}
