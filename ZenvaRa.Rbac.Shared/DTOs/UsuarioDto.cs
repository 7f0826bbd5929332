/*
 * Data shapes for users. UsuarioDto is for reading and adds the role name and the registration
 * date. CrearUsuarioDto is for creating and is the only shape with a Contrasena field.
 * ActualizarUsuarioDto is for editing and can change Estado, but not the password.
 */
namespace ZenvaRa.Rbac.Shared.DTOs;

/// <summary>
/// Read shape of a user; never carries the password.
/// </summary>
public class UsuarioDto
{
    public int IdUsuario { get; set; }
    public string Documento { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public string Correo { get; set; } = string.Empty;
    public int IdRol { get; set; }
    public string? NombreRol { get; set; }
    public bool Estado { get; set; }
    public bool EsSuperAdmin { get; set; }
    public DateTime FechaRegistro { get; set; }
}

public class CrearUsuarioDto
{
    public string Documento { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    /// <summary>
    /// Correo may be null in the create and update shapes, while the read shape always holds a
    /// string.
    /// </summary>
    public string? Correo { get; set; }
    public string Contrasena { get; set; } = string.Empty;
    public int IdRol { get; set; }
    public bool EsSuperAdmin { get; set; } = false;
}

public class ActualizarUsuarioDto
{
    public string Documento { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public string? Correo { get; set; }
    public int IdRol { get; set; }
    /// <summary>
    /// Estado defaults to true, so an update that never sets it marks the user active.
    /// </summary>
    public bool Estado { get; set; } = true;
    public bool EsSuperAdmin { get; set; }
}
