/*
 * A role with a description, an administrator flag and its permissions held through RolPermiso
 * join records.
 */
namespace OBBETIX.StoreLogic.Entities.Seguridad;

public class Rol
{
    public int IdRol { get; set; }
    public string Descripcion { get; set; } = string.Empty;
    public bool EsAdministrador { get; set; }
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public ICollection<RolPermiso> Permisos { get; set; } = new List<RolPermiso>();
}
