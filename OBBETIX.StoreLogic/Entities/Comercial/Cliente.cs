/*
 * Customer master row. A new instance starts active with Estado true and FechaRegistro set to
 * local construction time, and its document and name default to empty strings.
 */
namespace OBBETIX.StoreLogic.Entities.Comercial;

public class Cliente
{
    public int IdCliente { get; set; }
    public string Documento { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public string? Telefono { get; set; }
    public string? Correo { get; set; }
    public string? Direccion { get; set; }
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;
}
