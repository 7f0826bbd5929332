/*
 * A user account with a document, name, optional email, password field and one role. It also has a
 * super-admin flag and per-user permission overrides in PermisosPersonalizados that apply on top
 * of the role.
 */
namespace OBBETIX.StoreLogic.Entities.Seguridad;

public class Usuario
{
    public int IdUsuario { get; set; }
    public string Documento { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public string? Correo { get; set; }
    public string Contrasena { get; set; } = string.Empty;
    public int IdRol { get; set; }
    public bool EsSuperAdmin { get; set; }
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public Rol Rol { get; set; } = null!;
    public ICollection<UsuarioPermiso> PermisosPersonalizados { get; set; } = new List<UsuarioPermiso>();
}
