/*
 * A permission identified by a code, with a description, module, group and special flag, stamped
 * with the local creation time.
 */
namespace OBBETIX.StoreLogic.Entities.Seguridad;

public class Permiso
{
    public int IdPermiso { get; set; }
    public string Codigo { get; set; } = string.Empty;
    public string Descripcion { get; set; } = string.Empty;
    public string Modulo { get; set; } = string.Empty;
    public string Grupo { get; set; } = string.Empty;
    public bool EsEspecial { get; set; }
    public DateTime FechaRegistro { get; set; } = DateTime.Now;
}
