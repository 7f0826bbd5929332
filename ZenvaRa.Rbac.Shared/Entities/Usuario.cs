/*
 * Stored user that belongs to one role through IdRol. A new user starts active, not superadmin,
 * and stamped with the UTC creation time. Its per-user permission overrides live in
 * PermisosPersonalizados, which is an empty list by default.
 */
namespace ZenvaRa.Rbac.Shared.Entities;

public class Usuario
{
    public int IdUsuario { get; set; }
    public string Documento { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public string Correo { get; set; } = string.Empty;
    public string Contrasena { get; set; } = string.Empty;
    public int IdRol { get; set; }
    public Rol? Rol { get; set; }
    public bool EsSuperAdmin { get; set; } = false;
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.UtcNow;
    public List<UsuarioPermiso> PermisosPersonalizados { get; set; } = new();
}
