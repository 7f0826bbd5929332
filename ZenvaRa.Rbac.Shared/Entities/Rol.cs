/*
 * Role entity that links users and permission grants; each new instance starts as
 * non-administrator, with a UTC registration time and empty collections.
 */
namespace ZenvaRa.Rbac.Shared.Entities;

public class Rol
{
    public int IdRol { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public bool EsAdministrador { get; set; } = false;
    public DateTime FechaRegistro { get; set; } = DateTime.UtcNow;
    public List<Usuario> Usuarios { get; set; } = new();
    public List<RolPermiso> Permisos { get; set; } = new();
}
