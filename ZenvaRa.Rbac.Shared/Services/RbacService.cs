/*
 * Manages roles, permissions, users and per-user permission overrides, with every read and write
 * going through the injected repository port. Each write first validates and normalizes its input,
 * then checks through repository lookups that the referenced records exist and that names, codes
 * or documents are unique, then persists the entity and maps it to a DTO. Missing records raise
 * KeyNotFoundException, duplicates and blocked deletions raise InvalidOperationException, and
 * blank required input raises ArgumentException. TienePermisoAsync decides access in three tiers:
 * super admin or admin role, then the user's own override, then the role's permissions.
 */
using ZenvaRa.Rbac.Shared.DTOs;
using ZenvaRa.Rbac.Shared.Entities;
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Rbac.Shared.Services;

/// <summary>Lógica de negocio del módulo RBAC. Trabaja sobre el puerto IRbacRepository.</summary>
public class RbacService : IRbacService
{
    /// <summary>
    /// The service's only state; every method reaches storage solely through this port.
    /// </summary>
    private readonly IRbacRepository _repo;

    public RbacService(IRbacRepository repo) => _repo = repo;

    // -------------------------------------------------------------------------
    // Roles
    // -------------------------------------------------------------------------
    public async Task<List<RolDto>> ObtenerRolesAsync(bool soloActivos = true, CancellationToken ct = default)
    {
        var roles = await _repo.ObtenerRolesAsync(soloActivos, ct);
        // Sorting by name happens here after loading, so callers get a name order whatever order
        // the repository returns.
        return roles.OrderBy(r => r.Nombre).Select(Mapear).ToList();
    }

    public async Task<RolDto> CrearRolAsync(CrearRolDto dto, CancellationToken ct = default)
    {
        var nombre = ValidarNombre(dto.Nombre);

        // The duplicate check runs on the trimmed name, so "Ventas " and "Ventas" count as the
        // same name.
        if (await _repo.ObtenerRolPorNombreAsync(nombre, ct) is not null)
            throw new InvalidOperationException($"Ya existe un rol con el nombre '{nombre}'.");

        var rol = new Rol { Nombre = nombre, EsAdministrador = dto.EsAdministrador };
        // The entity returned by the repository replaces the local one, so the DTO carries the
        // values the store assigned, such as IdRol and FechaRegistro.
        rol = await _repo.CrearRolAsync(rol, ct);
        return Mapear(rol);
    }

    public async Task<RolDto> ActualizarRolAsync(int id, ActualizarRolDto dto, CancellationToken ct = default)
    {
        var rol = await ObtenerRolOExcepcionAsync(id, ct);
        var nombre = ValidarNombre(dto.Nombre);

        // A name match on the role being edited is allowed: renaming role 5 to its current name
        // finds role 5 itself and passes.
        var existente = await _repo.ObtenerRolPorNombreAsync(nombre, ct);
        if (existente is not null && existente.IdRol != id)
            throw new InvalidOperationException($"Ya existe un rol con el nombre '{nombre}'.");

        // The tracked entity loaded above is changed in place and then handed back to the
        // repository.
        rol.Nombre = nombre;
        rol.EsAdministrador = dto.EsAdministrador;
        await _repo.ActualizarRolAsync(rol, ct);
        return Mapear(rol);
    }

    public async Task EliminarRolAsync(int id, CancellationToken ct = default)
    {
        // The existence check comes first, so an unknown id reports "not found" rather than a
        // user-count result.
        await ObtenerRolOExcepcionAsync(id, ct);

        // Integridad: no se eliminan roles con usuarios asignados.
        if (await _repo.ExistenUsuariosEnRolAsync(id, ct))
            throw new InvalidOperationException("No se puede eliminar un rol que tiene usuarios asignados.");

        await _repo.EliminarRolAsync(id, ct);
    }

    public async Task EstablecerPermisosRolAsync(int idRol, List<int> idsPermiso, CancellationToken ct = default)
    {
        await ObtenerRolOExcepcionAsync(idRol, ct);

        // A null list is treated as empty, which replaces the role's permissions with none;
        // duplicates are dropped, so [3, 3, 7] becomes [3, 7].
        var ids = (idsPermiso ?? new List<int>()).Distinct().ToList();

        // Every id is verified before any write, so one unknown id aborts the call and leaves the
        // current assignments unchanged.
        foreach (var id in ids)
            if (await _repo.ObtenerPermisoPorIdAsync(id, ct) is null)
                throw new KeyNotFoundException($"No existe el permiso con Id {id}.");

        // Replaces the whole set rather than merging with the permissions the role already has.
        await _repo.ReemplazarPermisosDeRolAsync(idRol, ids, ct);
    }

    // -------------------------------------------------------------------------
    // Permisos
    // -------------------------------------------------------------------------
    public async Task<List<PermisoDto>> ObtenerPermisosAsync(CancellationToken ct = default)
    {
        var permisos = await _repo.ObtenerPermisosAsync(ct);
        return permisos.OrderBy(p => p.Codigo).Select(Mapear).ToList();
    }

    public async Task<PermisoDto> CrearPermisoAsync(CrearPermisoDto dto, CancellationToken ct = default)
    {
        // Codes are trimmed and upper-cased before the duplicate check, so "ventas.ver " and
        // "VENTAS.VER" collide.
        var codigo = ValidarCodigo(dto.Codigo);

        if (await _repo.ObtenerPermisoPorCodigoAsync(codigo, ct) is not null)
            throw new InvalidOperationException($"Ya existe un permiso con el código '{codigo}'.");

        var permiso = new Permiso
        {
            Codigo = codigo,
            Modulo = dto.Modulo.Trim().ToUpperInvariant(),
            Grupo = dto.Grupo.Trim(),
            Descripcion = dto.Descripcion.Trim(),
            EsEspecial = dto.EsEspecial
        };

        permiso = await _repo.CrearPermisoAsync(permiso, ct);
        return Mapear(permiso);
    }

    // -------------------------------------------------------------------------
    // Usuarios
    // -------------------------------------------------------------------------
    public async Task<List<UsuarioDto>> ObtenerUsuariosAsync(bool soloActivos = true, CancellationToken ct = default)
    {
        var usuarios = await _repo.ObtenerUsuariosAsync(soloActivos, ct);
        return usuarios.OrderBy(u => u.NombreCompleto).Select(Mapear).ToList();
    }

    public async Task<UsuarioDto> CrearUsuarioAsync(CrearUsuarioDto dto, CancellationToken ct = default)
    {
        // The document is normalized to upper case before the uniqueness check, so case variants
        // of one document are rejected as duplicates.
        var documento = ValidarDocumento(dto.Documento);
        var nombre = ValidarNombre(dto.NombreCompleto);

        // Only presence is checked; a password made only of whitespace is rejected.
        if (string.IsNullOrWhiteSpace(dto.Contrasena))
            throw new ArgumentException("La contraseña es obligatoria.");

        if (await _repo.ObtenerUsuarioPorDocumentoAsync(documento, ct) is not null)
            throw new InvalidOperationException($"Ya existe un usuario con el documento '{documento}'.");

        // The role is checked after the document, so a call with both a duplicate document and a
        // bad role reports the duplicate.
        await ObtenerRolOExcepcionAsync(dto.IdRol, ct);

        // New users always start active; a null email is stored as an empty string.
        var usuario = new Usuario
        {
            Documento = documento,
            NombreCompleto = nombre,
            Correo = dto.Correo?.Trim() ?? string.Empty,
            Contrasena = ContrasenaHasher.Hashear(dto.Contrasena),
            IdRol = dto.IdRol,
            EsSuperAdmin = dto.EsSuperAdmin,
            Estado = true
        };

        // The repository's return value is not used; the DTO is built from the local object, and
        // since Rol is not set here, NombreRol is whatever that object holds after the call.
        await _repo.CrearUsuarioAsync(usuario, ct);
        return Mapear(usuario);
    }

    public async Task<UsuarioDto> ActualizarUsuarioAsync(int id, ActualizarUsuarioDto dto, CancellationToken ct = default)
    {
        // Updates never touch the stored password; only the fields assigned below change.
        var usuario = await ObtenerUsuarioOExcepcionAsync(id, ct);
        var documento = ValidarDocumento(dto.Documento);
        var nombre = ValidarNombre(dto.NombreCompleto);

        var existente = await _repo.ObtenerUsuarioPorDocumentoAsync(documento, ct);
        if (existente is not null && existente.IdUsuario != id)
            throw new InvalidOperationException($"Ya existe un usuario con el documento '{documento}'.");

        await ObtenerRolOExcepcionAsync(dto.IdRol, ct);

        usuario.Documento = documento;
        usuario.NombreCompleto = nombre;
        usuario.Correo = dto.Correo?.Trim() ?? string.Empty;
        usuario.IdRol = dto.IdRol;
        // Estado comes from the DTO, so an update can reactivate a user that was soft-deleted.
        usuario.Estado = dto.Estado;
        usuario.EsSuperAdmin = dto.EsSuperAdmin;

        await _repo.ActualizarUsuarioAsync(usuario, ct);
        return Mapear(usuario);
    }

    public async Task EliminarUsuarioAsync(int id, CancellationToken ct = default)
    {
        // Baja lógica: se marca el usuario como inactivo (queda en BD).
        var usuario = await ObtenerUsuarioOExcepcionAsync(id, ct);
        usuario.Estado = false;
        await _repo.ActualizarUsuarioAsync(usuario, ct);
    }

    public async Task EstablecerOverrideAsync(int idUsuario, int idPermiso, bool otorgado, CancellationToken ct = default)
    {
        // Both the user and the permission must exist before the override record is passed to the
        // repository.
        await ObtenerUsuarioOExcepcionAsync(idUsuario, ct);

        if (await _repo.ObtenerPermisoPorIdAsync(idPermiso, ct) is null)
            throw new KeyNotFoundException($"No existe el permiso con Id {idPermiso}.");

        await _repo.EstablecerOverrideAsync(new UsuarioPermiso
        {
            IdUsuario = idUsuario,
            IdPermiso = idPermiso,
            Otorgado = otorgado
        }, ct);
    }

    // -------------------------------------------------------------------------
    // Consulta de permiso
    // -------------------------------------------------------------------------
    public async Task<bool> TienePermisoAsync(int idUsuario, string codigoPermiso, CancellationToken ct = default)
    {
        // Uses a separate loader than the other user methods, because the checks below need the
        // role, its permissions and the user's overrides.
        var usuario = await _repo.ObtenerUsuarioConAccesoAsync(idUsuario, ct)
            ?? throw new KeyNotFoundException($"No existe el usuario con Id {idUsuario}.");

        // Acceso total: admin o super admin.
        if (usuario.EsSuperAdmin || (usuario.Rol?.EsAdministrador ?? false))
            return true;

        // Override individual del usuario tiene precedencia sobre el rol.
        var ov = usuario.PermisosPersonalizados?.FirstOrDefault(up =>
            string.Equals(up.Permiso?.Codigo, codigoPermiso, StringComparison.OrdinalIgnoreCase));
        if (ov is not null)
            return ov.Otorgado;

        // Falls back to the role's permissions, so a missing role or permission list yields false.
        return usuario.Rol?.Permisos?.Any(rp =>
            string.Equals(rp.Permiso?.Codigo, codigoPermiso, StringComparison.OrdinalIgnoreCase)) ?? false;
    }

    // -------------------------------------------------------------------------
    // Auxiliares
    // -------------------------------------------------------------------------
    private static string ValidarNombre(string nombre)
    {
        // Shared by role names and user full names; the text is only trimmed and its case is kept.
        if (string.IsNullOrWhiteSpace(nombre))
            throw new ArgumentException("El nombre es obligatorio.");
        return nombre.Trim();
    }

    private static string ValidarDocumento(string documento)
    {
        if (string.IsNullOrWhiteSpace(documento))
            throw new ArgumentException("El documento es obligatorio.");
        // Unlike names, documents are also upper-cased with the invariant culture, so comparisons
        // do not depend on the server locale.
        return documento.Trim().ToUpperInvariant();
    }

    private static string ValidarCodigo(string codigo)
    {
        if (string.IsNullOrWhiteSpace(codigo))
            throw new ArgumentException("El código es obligatorio.");
        return codigo.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Shared existence guard that turns a null repository result into KeyNotFoundException with
    /// the requested id.
    /// </summary>
    private async Task<Rol> ObtenerRolOExcepcionAsync(int id, CancellationToken ct) =>
        await _repo.ObtenerRolPorIdAsync(id, ct)
        ?? throw new KeyNotFoundException($"No existe el rol con Id {id}.");

    private async Task<Usuario> ObtenerUsuarioOExcepcionAsync(int id, CancellationToken ct) =>
        await _repo.ObtenerUsuarioPorIdAsync(id, ct)
        ?? throw new KeyNotFoundException($"No existe el usuario con Id {id}.");

    // -------------------------------------------------------------------------
    // Mapeo
    // -------------------------------------------------------------------------
    private static RolDto Mapear(Rol r) => new()
    {
        IdRol = r.IdRol,
        Nombre = r.Nombre,
        EsAdministrador = r.EsAdministrador,
        FechaRegistro = r.FechaRegistro
    };

    private static PermisoDto Mapear(Permiso p) => new()
    {
        IdPermiso = p.IdPermiso,
        Codigo = p.Codigo,
        Modulo = p.Modulo,
        Grupo = p.Grupo,
        Descripcion = p.Descripcion,
        EsEspecial = p.EsEspecial
    };

    /// <summary>
    /// NombreRol is null whenever the user's Rol navigation is not loaded.
    /// </summary>
    private static UsuarioDto Mapear(Usuario u) => new()
    {
        IdUsuario = u.IdUsuario,
        Documento = u.Documento,
        NombreCompleto = u.NombreCompleto,
        Correo = u.Correo,
        IdRol = u.IdRol,
        NombreRol = u.Rol?.Nombre,
        Estado = u.Estado,
        EsSuperAdmin = u.EsSuperAdmin,
        FechaRegistro = u.FechaRegistro
    };
}
