using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.Desktop.Services.Seguridad;

/// <summary>
/// Servicio de conveniencia para el CRUD del panel de Configuración.
/// </summary>
public interface ISeguridadCrudService
{
    // ---- Roles ----
    Task<List<Rol>> GetRolesAsync();
    /// <summary>
    /// One call serves both creating and editing a role.
    /// </summary>
    Task UpsertRolAsync(Rol rol);
    Task<bool> DeleteRolAsync(int idRol);

    // ---- Usuarios ----
    Task<List<Usuario>> GetUsuariosAsync();
    Task UpsertUsuarioAsync(Usuario usuario);
    /// <summary>
    /// Delete outcome comes back as a bool, as for roles.
    /// </summary>
    Task<bool> DeleteUsuarioAsync(int idUsuario);
}
