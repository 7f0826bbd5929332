/*
 * Result of a terminal migration request: a success flag and a message.
 */
namespace ZenvaRa.Licensing.Modelos;

public class RespuestaMigracionResultado
{
    public bool Exito { get; set; }
    public string Mensaje { get; set; } = string.Empty;
}
