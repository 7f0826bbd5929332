/*
 * Result of linking a terminal to an account, with the linked email and a migration flag.
 */
namespace ZenvaRa.Licensing.Modelos;

public class RespuestaVinculacionResultado
{
    public bool Exito { get; set; }
    public string Mensaje { get; set; } = string.Empty;
    public string? EmailVinculado { get; set; }
    public bool RequiereMigracion { get; set; }
}
