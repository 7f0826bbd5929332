/*
 * Stored client record. A new instance starts active, with FechaRegistro set to the current UTC
 * time when it is constructed. The service takes IdCliente from the object the repository returns
 * on create.
 */
namespace ZenvaRa.Terceros.Shared.Entities;

public class Cliente
{
    public int IdCliente { get; set; }
    public string Documento { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public string? Telefono { get; set; }
    public string? Correo { get; set; }
    public string? Direccion { get; set; }
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.UtcNow;
}
