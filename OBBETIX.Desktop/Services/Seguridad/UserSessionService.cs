/*
 * Tracks the signed-in user for the desktop app, using the store database and a device preference
 * that remembers one user id across launches. InitializeAsync restores that remembered user once.
 * CrearAdministradorInicialAsync creates the first super-admin and signs it in.
 * SetCurrentUserAsync and ClearCurrentUserAsync switch or end the session. Each of these paths,
 * except an early return in InitializeAsync, raises OnChange so listeners can refresh.
 */
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Seguridad;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.Storage;

namespace OBBETIX.Desktop.Services.Seguridad
{
    public class UserSessionService : IUserSessionService
    {
        /// <summary>
        /// Preference key holding the remembered IdUsuario; a missing key reads as 0, meaning no
        /// remembered user.
        /// </summary>
        private const string PREF_KEY_REMEMBERED_USER = "zenvara_remember_user_id";

        private readonly StoreDbContext _dbContext;

        public UserSessionService(StoreDbContext dbContext)
        {
            _dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
        }

        /// <summary>
        /// Null means no active session.
        /// </summary>
        public Usuario? CurrentUser { get; private set; }

        public event Action? OnChange;

        // ************ Verificar si hay Usuarios en la tabla ************
        public async Task<bool> HasAnyUserAsync()
        {
            return await _dbContext.Usuarios.AnyAsync();
        }

        // ************ Restaura la sesion recordada ************
        public async Task InitializeAsync()
        {
            // A repeated call keeps an already signed-in user and raises no OnChange.
            if (CurrentUser != null)
            {
                return;
            }

            var rememberedUserId = Preferences.Default.Get(PREF_KEY_REMEMBERED_USER, 0);
            if (rememberedUserId > 0)
            {
                // Rol is loaded with the user, and the Estado filter makes an inactive remembered
                // user yield null, so no session starts.
                var usuario = await _dbContext.Usuarios
                    .Include(u => u.Rol)
                    .FirstOrDefaultAsync(u => u.IdUsuario == rememberedUserId && u.Estado);
                CurrentUser = usuario;
            }

            // Raised even when nothing was restored.
            NotifyStateChanged();
        }

        // ************ Registra usuario Admin ************
        public async Task<Usuario> CrearAdministradorInicialAsync(string documento, string nombreCompleto, string correo, string contrasena)
        {
            // Verificar si existe un rol de administrador, si no, crear uno
            var rol = await _dbContext.Roles.FirstOrDefaultAsync(r => r.EsAdministrador || r.Descripcion.ToLower() == "administrador");
            // A role found only by its description is promoted to administrator. A new role is
            // saved first so its key exists before IdRol uses it.
            if (rol == null)
            {
                rol = new Rol
                {
                    Descripcion = "Administrador",
                    EsAdministrador = true,
                    FechaRegistro = DateTime.Now
                };
                _dbContext.Roles.Add(rol);
                await _dbContext.SaveChangesAsync();
            }
            else if (!rol.EsAdministrador)
            {
                rol.EsAdministrador = true;
                await _dbContext.SaveChangesAsync();
            }

            var nuevoAdmin = new Usuario
            {
                Documento = documento.Trim(),
                NombreCompleto = nombreCompleto.Trim(),
                Correo = correo.Trim(),
                Contrasena = ZenvaRa.Rbac.Shared.Services.ContrasenaHasher.Hashear(contrasena.Trim()),
                IdRol = rol.IdRol,
                Estado = true,
                EsSuperAdmin = true,
                FechaRegistro = DateTime.Now
            };

            _dbContext.Usuarios.Add(nuevoAdmin);
            // After saving, IdUsuario holds the stored key that is written to the preference
            // below.
            await _dbContext.SaveChangesAsync();

            // Asignar el rol para facilitar la vista en la sesión actual
            nuevoAdmin.Rol = rol;

            CurrentUser = nuevoAdmin;
            Preferences.Default.Set(PREF_KEY_REMEMBERED_USER, nuevoAdmin.IdUsuario);
            NotifyStateChanged();

            return nuevoAdmin;
        }

        public async Task SetCurrentUserAsync(Usuario? usuario)
        {
            // The remembered preference is left as is, so the next InitializeAsync restores
            // whatever id was stored before.
            CurrentUser = usuario;
            NotifyStateChanged();
            await Task.CompletedTask;
        }

        public async Task ClearCurrentUserAsync()
        {
            // With the key removed, the next InitializeAsync reads 0 and restores nobody.
            Preferences.Default.Remove(PREF_KEY_REMEMBERED_USER);
            CurrentUser = null;
            NotifyStateChanged();
            await Task.CompletedTask;
        }

        public void NotifyStateChanged() => OnChange?.Invoke();
    }
}
