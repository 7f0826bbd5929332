using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.Desktop.Services.Seguridad;

public interface IUserSessionService
{
    /// <summary>
    /// May be null; callers must cope with no signed-in user.
    /// </summary>
    Usuario? CurrentUser { get; }
    event Action? OnChange;

    /// <summary>
    /// Tells whether any user exists, which decides if initial admin setup applies.
    /// </summary>
    Task<bool> HasAnyUserAsync();
    Task InitializeAsync();

    /// <summary>
    /// Crea el usuario Administrador inicial para habilitar el login
    /// y autentica a la sesión recién creada en un solo paso.
    /// </summary>
    Task<Usuario> CrearAdministradorInicialAsync(
        string documento,
        string nombreCompleto,
        string correo,
        string contrasena);

    Task SetCurrentUserAsync(Usuario usuario);
    Task ClearCurrentUserAsync();
    void NotifyStateChanged();
}
