/*
 * Implements the IRbacRepository port over the store's Entity Framework Core context, translating
 * between the local Seguridad entities and the shared Rbac entities in both directions. Reads use
 * AsNoTracking and pass their results through the private static mappers at the end. Writes either
 * build a new local entity or load a tracked one, change it, and save straight away. Users can be
 * read in basic form, with only their role, or with full access data, meaning role permissions
 * plus per-user overrides. The access form depends on the nested Includes that
 * MapearUsuarioConAcceso dereferences.
 */
using OBBETIX.StoreLogic.Data;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Rbac.Shared.Entities;
using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad
{
    public class StoreRbacRepository : IRbacRepository
    {
        /// <summary>
        /// The only state in the class. Every method shares this one context, so entities loaded
        /// for update or delete stay attached to it after the call returns.
        /// </summary>
        private readonly StoreDbContext _db;

        public StoreRbacRepository(StoreDbContext db)
        {
            _db = db;
        }

        // --- ROLES ---
        public async Task<List<Rol>> ObtenerRolesAsync(bool soloActivos, CancellationToken ct = default)
        {
            // Loads every role row as it stands; soloActivos plays no part in this query.
            var entities = await _db.Roles.AsNoTracking().ToListAsync(ct);
            return entities.Select(MapearRol).ToList();
        }

        public async Task<Rol?> ObtenerRolPorIdAsync(int id, CancellationToken ct = default)
        {
            var e = await _db.Roles.AsNoTracking().FirstOrDefaultAsync(x => x.IdRol == id, ct);
            return e == null ? null : MapearRol(e);
        }

        public async Task<Rol?> ObtenerRolPorNombreAsync(string nombre, CancellationToken ct = default)
        {
            // The shared Nombre is stored in the local Descripcion column, so the lookup by name
            // compares against Descripcion.
            var e = await _db.Roles.AsNoTracking().FirstOrDefaultAsync(x => x.Descripcion == nombre, ct);
            return e == null ? null : MapearRol(e);
        }

        public async Task<Rol> CrearRolAsync(Rol rol, CancellationToken ct = default)
        {
            var entity = new StoreLogic.Entities.Seguridad.Rol
            {
                Descripcion = rol.Nombre,
                EsAdministrador = rol.EsAdministrador
            };
            _db.Roles.Add(entity);
            await _db.SaveChangesAsync(ct);
            // Mapping after SaveChangesAsync means the returned Rol carries the IdRol that Entity
            // Framework fills in on insert.
            return MapearRol(entity);
        }

        public async Task ActualizarRolAsync(Rol rol, CancellationToken ct = default)
        {
            // This query is tracked (no AsNoTracking), so assigning properties below is enough for
            // SaveChangesAsync to write an UPDATE. A missing id throws instead of silently doing
            // nothing.
            var entity = await _db.Roles.FirstOrDefaultAsync(x => x.IdRol == rol.IdRol, ct)
                ?? throw new KeyNotFoundException($"No existe el rol con Id {rol.IdRol}.");

            entity.Descripcion = rol.Nombre;
            entity.EsAdministrador = rol.EsAdministrador;
            await _db.SaveChangesAsync(ct);
        }

        public async Task EliminarRolAsync(int id, CancellationToken ct = default)
        {
            // An unknown id is a no-op, unlike the update methods, which throw. This method does
            // not check ExistenUsuariosEnRolAsync itself.
            var entity = await _db.Roles.FirstOrDefaultAsync(x => x.IdRol == id, ct);
            if (entity != null)
            {
                _db.Roles.Remove(entity);
                await _db.SaveChangesAsync(ct);
            }
        }

        /// <summary>
        /// Returns the Entity Framework task directly. It is true as soon as one user row, active
        /// or not, points at the role.
        /// </summary>
        public Task<bool> ExistenUsuariosEnRolAsync(int idRol, CancellationToken ct = default)
        {
            return _db.Usuarios.AnyAsync(u => u.IdRol == idRol, ct);
        }

        // --- PERMISOS ---
        public async Task<List<Permiso>> ObtenerPermisosAsync(CancellationToken ct = default)
        {
            var entities = await _db.Permisos.AsNoTracking().ToListAsync(ct);
            return entities.Select(MapearPermiso).ToList();
        }

        public async Task<Permiso?> ObtenerPermisoPorCodigoAsync(string codigo, CancellationToken ct = default)
        {
            var e = await _db.Permisos.AsNoTracking().FirstOrDefaultAsync(x => x.Codigo == codigo, ct);
            return e == null ? null : MapearPermiso(e);
        }

        public async Task<Permiso?> ObtenerPermisoPorIdAsync(int id, CancellationToken ct = default)
        {
            var e = await _db.Permisos.AsNoTracking().FirstOrDefaultAsync(x => x.IdPermiso == id, ct);
            return e == null ? null : MapearPermiso(e);
        }

        public async Task<Permiso> CrearPermisoAsync(Permiso permiso, CancellationToken ct = default)
        {
            var entity = new StoreLogic.Entities.Seguridad.Permiso
            {
                Codigo = permiso.Codigo,
                Modulo = permiso.Modulo,
                Grupo = permiso.Grupo,
                Descripcion = permiso.Descripcion,
                EsEspecial = permiso.EsEspecial
            };
            _db.Permisos.Add(entity);
            await _db.SaveChangesAsync(ct);
            return MapearPermiso(entity);
        }

        // --- USUARIOS ---
        public async Task<List<Usuario>> ObtenerUsuariosAsync(bool soloActivos, CancellationToken ct = default)
        {
            // When soloActivos is false the Where condition is always true, so every user comes
            // back. When it is true, only users with Estado set are returned. The role is included
            // so MapearUsuarioBasico can fill Usuario.Rol.
            var entities = await _db.Usuarios.AsNoTracking()
                .Include(u => u.Rol)
                .Where(u => !soloActivos || u.Estado)
                .ToListAsync(ct);
            return entities.Select(MapearUsuarioBasico).ToList();
        }

        public async Task<Usuario?> ObtenerUsuarioPorIdAsync(int id, CancellationToken ct = default)
        {
            var e = await _db.Usuarios.AsNoTracking()
                .Include(x => x.Rol)
                .FirstOrDefaultAsync(x => x.IdUsuario == id, ct);
            return e == null ? null : MapearUsuarioBasico(e);
        }

        public async Task<Usuario?> ObtenerUsuarioConAccesoAsync(int id, CancellationToken ct = default)
        {
            // Loads both paths that decide access: role to RolPermiso to Permiso, and the user's
            // own UsuarioPermiso overrides to Permiso. MapearUsuarioConAcceso reads these
            // collections without null checks, so they must stay included.
            var e = await _db.Usuarios.AsNoTracking()
                .Include(x => x.Rol)
                    .ThenInclude(r => r.Permisos)
                        .ThenInclude(rp => rp.Permiso)
                .Include(x => x.PermisosPersonalizados)
                    .ThenInclude(up => up.Permiso)
                .FirstOrDefaultAsync(x => x.IdUsuario == id, ct);
            return e == null ? null : MapearUsuarioConAcceso(e);
        }

        public async Task<Usuario?> ObtenerUsuarioPorDocumentoAsync(string documento, CancellationToken ct = default)
        {
            var e = await _db.Usuarios.AsNoTracking()
                .Include(x => x.Rol)
                .FirstOrDefaultAsync(x => x.Documento == documento, ct);
            return e == null ? null : MapearUsuarioBasico(e);
        }

        public async Task<Usuario> CrearUsuarioAsync(Usuario usuario, CancellationToken ct = default)
        {
            var entity = new StoreLogic.Entities.Seguridad.Usuario
            {
                Documento = usuario.Documento,
                NombreCompleto = usuario.NombreCompleto,
                Correo = usuario.Correo,
                Contrasena = usuario.Contrasena,
                IdRol = usuario.IdRol,
                Estado = usuario.Estado,
                EsSuperAdmin = usuario.EsSuperAdmin
            };
            _db.Usuarios.Add(entity);
            await _db.SaveChangesAsync(ct);

            // The caller's object is returned, not a new one, with IdUsuario and FechaRegistro
            // copied back from the entity once it has been saved.
            usuario.IdUsuario = entity.IdUsuario;
            usuario.FechaRegistro = entity.FechaRegistro;
            return usuario;
        }

        public async Task ActualizarUsuarioAsync(Usuario usuario, CancellationToken ct = default)
        {
            // Tracked load, as in ActualizarRolAsync. A missing user throws KeyNotFoundException.
            var entity = await _db.Usuarios.FirstOrDefaultAsync(x => x.IdUsuario == usuario.IdUsuario, ct)
                ?? throw new KeyNotFoundException($"No existe el usuario con Id {usuario.IdUsuario}.");

            // Contrasena is not among the copied fields, so this method leaves the stored password
            // unchanged.
            entity.Documento = usuario.Documento;
            entity.NombreCompleto = usuario.NombreCompleto;
            entity.Correo = usuario.Correo;
            entity.IdRol = usuario.IdRol;
            entity.Estado = usuario.Estado;
            entity.EsSuperAdmin = usuario.EsSuperAdmin;

            await _db.SaveChangesAsync(ct);
        }

        public async Task EliminarUsuarioAsync(int id, CancellationToken ct = default)
        {
            var entity = await _db.Usuarios.FirstOrDefaultAsync(x => x.IdUsuario == id, ct);
            if (entity != null)
            {
                _db.Usuarios.Remove(entity);
                await _db.SaveChangesAsync(ct);
            }
        }

        /// <summary>
        /// Replaces a role's permission set wholesale rather than diffing it. For example, role 3
        /// holding permissions {1, 2} and called with {2, 5} loses both rows, gains new rows for 2
        /// and 5, and ends with {2, 5}.
        /// </summary>
        public async Task ReemplazarPermisosDeRolAsync(int idRol, IEnumerable<int> idsPermiso, CancellationToken ct = default)
        {
            var permisosActuales = await _db.RolesPermisos
                .Where(rp => rp.IdRol == idRol)
                .ToListAsync(ct);

            // Removals are only marked here and are written together with the additions by the
            // single SaveChangesAsync below. An empty idsPermiso leaves the role with no
            // permissions.
            _db.RolesPermisos.RemoveRange(permisosActuales);

            // Ids are not checked or de-duplicated. Each entry, repeats included, becomes its own
            // RolPermiso row.
            foreach (var idPermiso in idsPermiso)
            {
                _db.RolesPermisos.Add(new StoreLogic.Entities.Seguridad.RolPermiso
                {
                    IdRol = idRol,
                    IdPermiso = idPermiso
                });
            }

            await _db.SaveChangesAsync(ct);
        }

        /// <summary>
        /// Upserts one override keyed on the pair (IdUsuario, IdPermiso). Calling it twice for user
        /// 7 and permission 4, first with Otorgado true and then false, leaves a single row with
        /// Otorgado false.
        /// </summary>
        public async Task EstablecerOverrideAsync(UsuarioPermiso overridePermiso, CancellationToken ct = default)
        {
            var existente = await _db.UsuariosPermisos
                .FirstOrDefaultAsync(up => up.IdUsuario == overridePermiso.IdUsuario && up.IdPermiso == overridePermiso.IdPermiso, ct);

            // An existing row is tracked, so changing Otorgado is enough for SaveChangesAsync to
            // update it.
            if (existente != null)
            {
                existente.Otorgado = overridePermiso.Otorgado;
            }
            else
            {
                _db.UsuariosPermisos.Add(new StoreLogic.Entities.Seguridad.UsuarioPermiso
                {
                    IdUsuario = overridePermiso.IdUsuario,
                    IdPermiso = overridePermiso.IdPermiso,
                    Otorgado = overridePermiso.Otorgado
                });
            }

            await _db.SaveChangesAsync(ct);
        }

        /// <summary>
        /// Saves whatever the shared context is tracking. The other write methods already save
        /// themselves, so this only matters for changes made to tracked entities outside them.
        /// </summary>
        public Task GuardarCambiosAsync(CancellationToken ct = default)
        {
            return _db.SaveChangesAsync(ct);
        }

        // --- MAPPERS (Entidades locales a Entidades del Portal Shared) ---

        private static Rol MapearRol(StoreLogic.Entities.Seguridad.Rol r) => new()
        {
            IdRol = r.IdRol,
            Nombre = r.Descripcion,
            EsAdministrador = r.EsAdministrador,
            FechaRegistro = r.FechaRegistro
        };

        private static Permiso MapearPermiso(StoreLogic.Entities.Seguridad.Permiso p) => new()
        {
            IdPermiso = p.IdPermiso,
            Codigo = p.Codigo,
            Modulo = p.Modulo,
            Grupo = p.Grupo,
            Descripcion = p.Descripcion,
            EsEspecial = p.EsEspecial,
            FechaRegistro = p.FechaRegistro
        };

        /// <summary>
        /// The nested Permiso is mapped only when it was loaded. Otherwise it is left null.
        /// </summary>
        private static RolPermiso MapearRolPermiso(StoreLogic.Entities.Seguridad.RolPermiso rp) => new()
        {
            IdRolPermiso = rp.IdRolPermiso,
            IdRol = rp.IdRol,
            IdPermiso = rp.IdPermiso,
            Permiso = rp.Permiso != null ? MapearPermiso(rp.Permiso) : null
        };

        /// <summary>
        /// Carries Otorgado, the flag that grants or withholds this one permission for the user,
        /// plus the Permiso when it was loaded.
        /// </summary>
        private static UsuarioPermiso MapearUsuarioPermiso(StoreLogic.Entities.Seguridad.UsuarioPermiso up) => new()
        {
            IdUsuarioPermiso = up.IdUsuarioPermiso,
            IdUsuario = up.IdUsuario,
            IdPermiso = up.IdPermiso,
            Otorgado = up.Otorgado,
            Permiso = up.Permiso != null ? MapearPermiso(up.Permiso) : null
        };

        /// <summary>
        /// Used wherever only the role was included. Rol is mapped when present, but permissions
        /// and overrides stay unset.
        /// </summary>
        private static Usuario MapearUsuarioBasico(StoreLogic.Entities.Seguridad.Usuario u) => new()
        {
            IdUsuario = u.IdUsuario,
            Documento = u.Documento,
            NombreCompleto = u.NombreCompleto,
            Correo = u.Correo,
            Contrasena = u.Contrasena,
            IdRol = u.IdRol,
            Estado = u.Estado,
            EsSuperAdmin = u.EsSuperAdmin,
            FechaRegistro = u.FechaRegistro,
            Rol = u.Rol != null ? MapearRol(u.Rol) : null
        };

        /// <summary>
        /// Builds the role inline instead of calling MapearRol, because MapearRol does not fill
        /// Permisos. Both Rol.Permisos and PermisosPersonalizados are enumerated unconditionally,
        /// so this mapper needs the entity as loaded by ObtenerUsuarioConAccesoAsync.
        /// </summary>
        private static Usuario MapearUsuarioConAcceso(StoreLogic.Entities.Seguridad.Usuario u) => new()
        {
            IdUsuario = u.IdUsuario,
            Documento = u.Documento,
            NombreCompleto = u.NombreCompleto,
            Correo = u.Correo,
            Contrasena = u.Contrasena,
            IdRol = u.IdRol,
            Estado = u.Estado,
            EsSuperAdmin = u.EsSuperAdmin,
            FechaRegistro = u.FechaRegistro,
            Rol = u.Rol != null ? new Rol
            {
                IdRol = u.Rol.IdRol,
                Nombre = u.Rol.Descripcion,
                EsAdministrador = u.Rol.EsAdministrador,
                FechaRegistro = u.Rol.FechaRegistro,
                Permisos = u.Rol.Permisos.Select(MapearRolPermiso).ToList()
            } : null,
            PermisosPersonalizados = u.PermisosPersonalizados.Select(MapearUsuarioPermiso).ToList()
        };
    }
}
