/*
 * Join record granting one Permiso to one Rol, with the local creation time and references to
 * both.
 */
namespace OBBETIX.StoreLogic.Entities.Seguridad;

public class RolPermiso
{
    public int IdRolPermiso { get; set; }
    public int IdRol { get; set; }
    public int IdPermiso { get; set; }
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public Rol Rol { get; set; } = null!;
    public Permiso Permiso { get; set; } = null!;
}
