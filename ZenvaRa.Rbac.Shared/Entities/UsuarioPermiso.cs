namespace ZenvaRa.Rbac.Shared.Entities;

/// <summary>
/// Per-user override of one permission: Otorgado grants it, false denies it, whatever the role says.
/// </summary>
public class UsuarioPermiso
{
    public int IdUsuarioPermiso { get; set; }
    public int IdUsuario { get; set; }
    public int IdPermiso { get; set; }
    public Permiso? Permiso { get; set; }
    public bool Otorgado { get; set; }
}
