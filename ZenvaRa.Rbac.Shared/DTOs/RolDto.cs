/*
 * Role data crosses the shared boundary in three shapes: RolDto is the read shape and carries
 * identity and registration date, while the create and update shapes omit both.
 */
namespace ZenvaRa.Rbac.Shared.DTOs;

public class RolDto
{
    public int IdRol { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public bool EsAdministrador { get; set; }
    public DateTime FechaRegistro { get; set; }
}

public class CrearRolDto
{
    public string Nombre { get; set; } = string.Empty;
    public bool EsAdministrador { get; set; } = false;
}

public class ActualizarRolDto
{
    public string Nombre { get; set; } = string.Empty;
    public bool EsAdministrador { get; set; }
}
