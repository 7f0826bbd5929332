namespace OBBETIX.StoreLogic.Entities.Seguridad;

/// <summary>Permiso otorgado o revocado a un usuario por encima de su rol.</summary>
public class UsuarioPermiso
{
    public int IdUsuarioPermiso { get; set; }
    public int IdUsuario { get; set; }
    public int IdPermiso { get; set; }
    public bool Otorgado { get; set; }
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public Usuario Usuario { get; set; } = null!;
    public Permiso Permiso { get; set; } = null!;
}
