/*
 * Link row that gives one role one permission by their ids, with an optional loaded Permiso.
 */
namespace ZenvaRa.Rbac.Shared.Entities;

public class RolPermiso
{
    public int IdRolPermiso { get; set; }
    public int IdRol { get; set; }
    public int IdPermiso { get; set; }
    public Permiso? Permiso { get; set; }
}
