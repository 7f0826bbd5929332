/*
 * Computes and caches the permission codes of the signed-in user, then answers permission, module
 * and administrative-access checks from that cache. RecargarPermisosSesionActivaAsync fills the
 * cache. It merges role permissions, or the whole catalog for admin-like users, with per-user
 * grant/deny overrides read from the database. A reload runs when the session raises OnChange, or
 * after saving role or user permissions that affect the current user, and OnPermissionsChanged
 * fires after it. The save methods replace a role's or user's rows as a whole, and
 * SincronizarCatalogoPermisosAsync upserts the shared catalog into Permisos before giving
 * admin-like roles every stored permission.
 */
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Seguridad;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad
{
    public class AuthorizationPermissionService : IAuthorizationPermissionService
    {
        private readonly StoreDbContext _db;
        private readonly IUserSessionService _userSession;
        private readonly IPermisosCatalogRegistry _catalogRegistry;
        /// <summary>
        /// Set while the session-change handler is awaiting a reload, so a second OnChange that
        /// arrives meanwhile is dropped instead of starting an overlapping reload. Direct calls to
        /// RecargarPermisosSesionActivaAsync do not check this flag.
        /// </summary>
        private bool _isReloading = false;

        public event Action? OnPermissionsChanged;

        public IPermisosCatalogRegistry CatalogRegistry => _catalogRegistry;

        /// <summary>
        /// Compares codes case-insensitively, so a check for "caja.gastospos.ver" finds
        /// "Caja.GastosPos.Ver". Only RecargarPermisosSesionActivaAsync fills it, so until the
        /// first reload every check that passes a non-blank code fails, unless an alias rule below
        /// applies.
        /// </summary>
        private readonly HashSet<string> _activeUserPermissions = new(StringComparer.OrdinalIgnoreCase);

        public AuthorizationPermissionService(StoreDbContext db, IUserSessionService userSession, IPermisosCatalogRegistry catalogRegistry)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _userSession = userSession ?? throw new ArgumentNullException(nameof(userSession));
            _catalogRegistry = catalogRegistry ?? throw new ArgumentNullException(nameof(catalogRegistry));

            // The constructor does not load permissions itself; the first load happens when the
            // session raises OnChange or when a caller invokes the reload directly.
            _userSession.OnChange += OnUserSessionChanged;
        }

        /// <summary>
        /// This is async void because it is an event handler, so the catch must swallow failures
        /// here. If the reload throws after clearing the cache, the user is left with no
        /// permissions and OnPermissionsChanged is not raised.
        /// </summary>
        private async void OnUserSessionChanged()
        {
            if (_isReloading) return;
            try
            {
                _isReloading = true;
                await RecargarPermisosSesionActivaAsync();
            }
            catch
            {
                // Ignorar excepciones en handler de UI
            }
            finally
            {
                _isReloading = false;
            }
        }

        public bool HasPermission(string permissionCode)
        {
            // A null, empty or whitespace code is treated as unrestricted. HasAnyPermission relies
            // on this for blank entries.
            if (string.IsNullOrWhiteSpace(permissionCode)) return true; // Sin código no hay restricción
            
            // Check direct match
            if (_activeUserPermissions.Contains(permissionCode)) return true;

            // Evitar bloqueos y UI vacía por renombrado de gastos (Caja.GastosPos -> Inventario.Gastos)
            if (permissionCode == "Caja.GastosPos.Ver" && _activeUserPermissions.Contains("Inventario.Gastos.Ver")) return true;
            if (permissionCode == "Caja.GastosPos.Crear" && _activeUserPermissions.Contains("Inventario.Gastos.Crear")) return true;
            if (permissionCode == "Caja.GastosPos.Editar" && _activeUserPermissions.Contains("Inventario.Gastos.Editar")) return true;
            if (permissionCode == "Caja.GastosPos.Eliminar" && _activeUserPermissions.Contains("Inventario.Gastos.Eliminar")) return true;

            // This is the reverse of the block above, so either the old code or the new one
            // satisfies the other. For example, checking "Inventario.Gastos.Crear" with only
            // "Caja.GastosPos.Crear" cached returns true. These alias comparisons use ==, so the
            // requested code must match the exact casing shown.
            if (permissionCode == "Inventario.Gastos.Ver" && _activeUserPermissions.Contains("Caja.GastosPos.Ver")) return true;
            if (permissionCode == "Inventario.Gastos.Crear" && _activeUserPermissions.Contains("Caja.GastosPos.Crear")) return true;
            if (permissionCode == "Inventario.Gastos.Editar" && _activeUserPermissions.Contains("Caja.GastosPos.Editar")) return true;
            if (permissionCode == "Inventario.Gastos.Eliminar" && _activeUserPermissions.Contains("Caja.GastosPos.Eliminar")) return true;

            return false;
        }

        public bool HasAnyPermission(params string[] permissionCodes)
        {
            // A null or empty list grants access, matching the blank-code rule. Otherwise Any
            // stops at the first code HasPermission accepts.
            if (permissionCodes == null || permissionCodes.Length == 0) return true;
            return permissionCodes.Any(c => HasPermission(c));
        }

        public bool HasAdministrativeAccess()
        {
            var user = _userSession.CurrentUser;
            if (user != null)
            {
                // A user counts as admin-like if flagged super admin, or if their role has the
                // administrator flag or a description containing "Admin" in any case, such as
                // "subadministrador". ObtenerPermisosEfectivosUsuarioAsync repeats the same test,
                // so the two must change together.
                if (user.EsSuperAdmin || (user.Rol != null && (user.Rol.EsAdministrador || user.Rol.Descripcion.Contains("Admin", StringComparison.OrdinalIgnoreCase))))
                    return true;
            }

            // Check if they have any permission in the Sistema area
            var adminModulePermissions = _catalogRegistry.ObtenerCatalogoCompleto().Where(p => p.Area == AreaModulo.Administracion);
            // A non-admin user still passes if the cache holds any catalog permission whose Area
            // is Administracion.
            return adminModulePermissions.Any(p => _activeUserPermissions.Contains(p.Codigo));
        }

        public bool HasModuleAccess(string modulo)
        {
            if (string.IsNullOrWhiteSpace(modulo)) return true;

            // The trimmed name always stays in the search set; the branches below add alias module
            // names.
            var moduloTrimmed = modulo.Trim();
            
            // Normalizar módulo para aceptar variaciones de nombres si es necesario (ej: Tesoreria vs Finanzas)
            var modulosBusqueda = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { moduloTrimmed };
            
            // Alias groups are not symmetric. "FINANZAS" also searches CONTABILIDAD, but "CAJA &
            // FINANZAS" adds only CAJA and FINANZAS. The CAJA branch adds nothing new because the
            // set is already case-insensitive.
            if (moduloTrimmed.Equals("MANTENEDOR", StringComparison.OrdinalIgnoreCase) || moduloTrimmed.Equals("INVENTARIO", StringComparison.OrdinalIgnoreCase))
            {
                modulosBusqueda.Add("INVENTARIO");
                modulosBusqueda.Add("MANTENEDOR");
            }
            else if (moduloTrimmed.Equals("CAJA & FINANZAS", StringComparison.OrdinalIgnoreCase))
            {
                modulosBusqueda.Add("CAJA");
                modulosBusqueda.Add("FINANZAS");
            }
            else if (moduloTrimmed.Equals("FINANZAS", StringComparison.OrdinalIgnoreCase))
            {
                modulosBusqueda.Add("FINANZAS");
                modulosBusqueda.Add("CONTABILIDAD");
            }
            else if (moduloTrimmed.Equals("CAJA", StringComparison.OrdinalIgnoreCase))
            {
                modulosBusqueda.Add("CAJA");
            }
            else if (moduloTrimmed.Equals("NOMINA", StringComparison.OrdinalIgnoreCase) || moduloTrimmed.Equals("NÓMINA", StringComparison.OrdinalIgnoreCase))
            {
                modulosBusqueda.Add("NOMINA");
                modulosBusqueda.Add("NÓMINA");
            }
            else if (moduloTrimmed.Equals("ADMINISTRADOR", StringComparison.OrdinalIgnoreCase) || moduloTrimmed.Equals("ADMIN", StringComparison.OrdinalIgnoreCase))
            {
                modulosBusqueda.Add("ADMINISTRADOR");
                modulosBusqueda.Add("ADMIN");
                modulosBusqueda.Add("SISTEMA");
                modulosBusqueda.Add("SEGURIDAD");
            }

            // Para evitar problemas por espacios o guiones bajos
            string normalizado = moduloTrimmed.Replace(" ", "").Replace("_", "").ToUpperInvariant();

            // A catalog entry matches if its Modulo is in the alias set, or if it equals the
            // requested name once spaces and underscores are stripped and it is uppercased. For
            // example, "caja_finanzas" becomes "CAJAFINANZAS" and matches Modulo "Caja Finanzas".
            // Aliases are not normalized this way. Access needs at least one cached code from any
            // matching entry.
            return _catalogRegistry.ObtenerCatalogoCompleto().Where(p => 
                modulosBusqueda.Contains(p.Modulo) || p.Modulo.Replace(" ", "").Replace("_", "").ToUpperInvariant() == normalizado
            ).Any(p => _activeUserPermissions.Contains(p.Codigo));
        }

        public async Task RecargarPermisosSesionActivaAsync()
        {
            // Clearing first means that with no session user the cache ends empty, and the event
            // still fires so listeners see the revoked state.
            _activeUserPermissions.Clear();
            var user = _userSession.CurrentUser;
            if (user == null)
            {
                OnPermissionsChanged?.Invoke();
                return;
            }

            var codigos = await ObtenerPermisosEfectivosUsuarioAsync(user.IdUsuario);
            foreach (var c in codigos)
                _activeUserPermissions.Add(c);

            OnPermissionsChanged?.Invoke();
        }

        /// <summary>
        /// The role grants, or the full catalog for admin-like users, come first; overrides are
        /// then applied on top. For example, a role with A and B plus overrides A=false and C=true
        /// gives {B, C}. A false override can remove a code even from an admin's full catalog.
        /// </summary>
        public async Task<HashSet<string>> ObtenerPermisosEfectivosUsuarioAsync(int idUsuario)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Refetch user with all relationships from DB to ensure correctness
            var user = await _db.Usuarios
                .AsNoTracking()
                .Include(u => u.Rol)
                .ThenInclude(r => r.Permisos)
                .ThenInclude(rp => rp.Permiso)
                .Include(u => u.PermisosPersonalizados)
                .ThenInclude(up => up.Permiso)
                .FirstOrDefaultAsync(u => u.IdUsuario == idUsuario);

            // An unknown user id yields an empty set.
            if (user == null) return result;

            if (user.EsSuperAdmin || (user.Rol != null && (user.Rol.EsAdministrador || user.Rol.Descripcion.Contains("Admin", StringComparison.OrdinalIgnoreCase))))
            {
                // Admin-like users receive the catalog codes, not their role's rows, so codes that
                // exist only in the database are not included.
                foreach (var p in _catalogRegistry.ObtenerCatalogoCompleto())
                    result.Add(p.Codigo);
            }
            else if (user.Rol != null)
            {
                // A null Permisos collection is treated as empty, and rows with no permission or a
                // blank code are skipped.
                var codigosRol = user.Rol.Permisos?
                    .Where(rp => rp.Permiso != null && !string.IsNullOrWhiteSpace(rp.Permiso.Codigo))
                    .Select(rp => rp.Permiso!.Codigo).ToList() ?? new List<string>();

                foreach (var code in codigosRol) result.Add(code);
            }

            if (user.PermisosPersonalizados != null)
            {
                foreach (var ov in user.PermisosPersonalizados)
                {
                    if (ov.Permiso != null && !string.IsNullOrWhiteSpace(ov.Permiso.Codigo))
                    {
                        // When several overrides target the same code, the last one in enumeration
                        // order decides.
                        if (ov.Otorgado) result.Add(ov.Permiso.Codigo);
                        else result.Remove(ov.Permiso.Codigo);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the codes stored for the role as they are. Only when the role has no rows and is
        /// admin-like does it return the whole catalog instead. An unknown role id yields an empty
        /// list.
        /// </summary>
        public async Task<List<string>> ObtenerCodigosPermisosRolAsync(int idRol)
        {
            var asignados = await _db.RolesPermisos
                .Include(rp => rp.Permiso)
                .Where(rp => rp.IdRol == idRol && rp.Permiso != null)
                .Select(rp => rp.Permiso!.Codigo)
                .ToListAsync();

            // Autoregistro resolutivo: Si el rol es "Administrador" o similar y tiene 0 permisos, le damos de facto todos los del catálogo
            if (asignados.Count == 0)
            {
                var rol = await _db.Roles.FindAsync(idRol);
                if (rol != null && (rol.EsAdministrador || rol.Descripcion.Contains("Admin", StringComparison.OrdinalIgnoreCase)))
                {
                    return _catalogRegistry.ObtenerCatalogoCompleto().Select(p => p.Codigo).ToList();
                }
            }

            return asignados;
        }

        public async Task<Dictionary<string, bool>> ObtenerOverridesUsuarioAsync(int idUsuario)
        {
            var dict = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            // The result is keyed case-insensitively, so two rows whose codes differ only in case
            // collapse to whichever comes last.
            var lista = await _db.UsuariosPermisos
                .Include(up => up.Permiso)
                .Where(up => up.IdUsuario == idUsuario && up.Permiso != null)
                .ToListAsync();

            foreach (var up in lista)
            {
                if (up.Permiso != null && !string.IsNullOrWhiteSpace(up.Permiso.Codigo))
                    dict[up.Permiso.Codigo] = up.Otorgado;
            }

            return dict;
        }

        /// <summary>
        /// Replaces the role's assignments outright. All existing rows are removed and one row is
        /// added per known code, and both steps commit in the single save below. For example,
        /// {"A","a","Z"}, where Z is not in Permisos, stores one row for A.
        /// </summary>
        public async Task GuardarPermisosRolAsync(int idRol, IEnumerable<string> codigosPermisos)
        {
            var codigosSet = codigosPermisos.ToHashSet(StringComparer.OrdinalIgnoreCase);

            var todosPermisos = await _db.Permisos.ToListAsync();
            // ToDictionary throws ArgumentException if two Permisos rows share a code ignoring
            // case, so catalog codes must be unique in that sense.
            var dictCodigoIdPermiso = todosPermisos.ToDictionary(p => p.Codigo, StringComparer.OrdinalIgnoreCase);

            var existentes = await _db.RolesPermisos
                .Where(rp => rp.IdRol == idRol)
                .ToListAsync();

            _db.RolesPermisos.RemoveRange(existentes);

            foreach (var codigo in codigosSet)
            {
                if (dictCodigoIdPermiso.TryGetValue(codigo, out var permiso))
                {
                    _db.RolesPermisos.Add(new RolPermiso
                    {
                        IdRol = idRol,
                        IdPermiso = permiso.IdPermiso,
                        FechaRegistro = DateTime.Now
                    });
                }
            }

            await _db.SaveChangesAsync();

            var sesionUser = _userSession.CurrentUser;
            // Only the signed-in user's cache is refreshed, and only when that user's role is the
            // one just edited.
            if (sesionUser != null && sesionUser.IdRol == idRol)
            {
                await RecargarPermisosSesionActivaAsync();
            }
        }

        /// <summary>
        /// Uses the same replace-all semantics as for roles: an empty dictionary clears every
        /// override, a false value stores an explicit deny row, and unknown codes are ignored.
        /// </summary>
        public async Task GuardarOverridesUsuarioAsync(int idUsuario, Dictionary<string, bool> overrides)
        {
            var todosPermisos = await _db.Permisos.ToListAsync();
            var dictCodigoIdPermiso = todosPermisos.ToDictionary(p => p.Codigo, StringComparer.OrdinalIgnoreCase);

            var existentes = await _db.UsuariosPermisos
                .Where(up => up.IdUsuario == idUsuario)
                .ToListAsync();

            _db.UsuariosPermisos.RemoveRange(existentes);

            foreach (var kvp in overrides)
            {
                if (dictCodigoIdPermiso.TryGetValue(kvp.Key, out var permiso))
                {
                    _db.UsuariosPermisos.Add(new UsuarioPermiso
                    {
                        IdUsuario = idUsuario,
                        IdPermiso = permiso.IdPermiso,
                        Otorgado = kvp.Value,
                        FechaRegistro = DateTime.Now
                    });
                }
            }

            await _db.SaveChangesAsync();

            var sesionUser = _userSession.CurrentUser;
            // The cache is refreshed only if the edited user is the signed-in one.
            if (sesionUser != null && sesionUser.IdUsuario == idUsuario)
            {
                await RecargarPermisosSesionActivaAsync();
            }
        }

        public async Task SincronizarCatalogoPermisosAsync()
        {
            // 1. Obtener los permisos actuales de la base de datos
            var permisosEnBD = await _db.Permisos.ToListAsync();
            var dictBD = permisosEnBD.ToDictionary(p => p.Codigo, StringComparer.OrdinalIgnoreCase);

            var huboCambios = false;

            // 2. Insertar/Actualizar desde el catálogo fuente de Shared
            foreach (var def in _catalogRegistry.ObtenerCatalogoCompleto())
            {
                // Catalog entries are matched to rows by code, case-insensitively. Missing codes
                // are inserted, and database rows absent from the catalog are left in place.
                if (!dictBD.TryGetValue(def.Codigo, out var existente))
                {
                    _db.Permisos.Add(new Permiso
                    {
                        Codigo = def.Codigo,
                        Modulo = def.Modulo,
                        Grupo = def.Grupo,
                        Descripcion = def.Descripcion,
                        EsEspecial = def.EsEspecial,
                        FechaRegistro = DateTime.Now
                    });
                    huboCambios = true;
                }
                else if (existente.Modulo != def.Modulo || existente.Grupo != def.Grupo || existente.Descripcion != def.Descripcion || existente.EsEspecial != def.EsEspecial)
                {
                    // Only the metadata is updated on the tracked entity; Codigo is never
                    // rewritten, so a row keeps its stored casing.
                    existente.Modulo = def.Modulo;
                    existente.Grupo = def.Grupo;
                    existente.Descripcion = def.Descripcion;
                    existente.EsEspecial = def.EsEspecial;
                    huboCambios = true;
                }
            }

            if (huboCambios)
            {
                // Saving before the role seeding gives newly inserted Permisos their IdPermiso
                // values, which the RolPermiso rows below need.
                await _db.SaveChangesAsync();
                huboCambios = false; // Reset para recalcular después
            }

            // 3. Asegurar que los roles administradores tengan todos los permisos (Seed automático de roles)
            var rolesAdmin = await _db.Roles
                .Where(r => r.EsAdministrador || r.Descripcion.Contains("Admin"))
                .ToListAsync();

            // Here Contains("Admin") runs in the database, so its case sensitivity depends on the
            // column collation, unlike the OrdinalIgnoreCase checks used in memory elsewhere.
            if (rolesAdmin.Count > 0)
            {
                // This is every stored permission, including ones just inserted and ones no longer
                // in the catalog.
                var todosPermisos = await _db.Permisos.ToListAsync();

                foreach (var rol in rolesAdmin)
                {
                    var asignadosIds = await _db.RolesPermisos
                        .Where(rp => rp.IdRol == rol.IdRol)
                        .Select(rp => rp.IdPermiso)
                        .ToHashSetAsync();

                    foreach (var permiso in todosPermisos)
                    {
                        // Missing links are added and existing ones are never removed, so running
                        // the sync again adds nothing once roles are complete.
                        if (!asignadosIds.Contains(permiso.IdPermiso))
                        {
                            _db.RolesPermisos.Add(new RolPermiso
                            {
                                IdRol = rol.IdRol,
                                IdPermiso = permiso.IdPermiso,
                                FechaRegistro = DateTime.Now
                            });
                            huboCambios = true;
                        }
                    }
                }

                if (huboCambios)
                {
                    // One save commits the new links for all admin-like roles together.
                    await _db.SaveChangesAsync();
                }
            }
        }
    }
}
