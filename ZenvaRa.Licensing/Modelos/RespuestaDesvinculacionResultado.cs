/*
 * Result of an unlink request: a success flag and a message.
 */
namespace ZenvaRa.Licensing.Modelos;

public class RespuestaDesvinculacionResultado
{
    public bool Exito { get; set; }
    public string Mensaje { get; set; } = string.Empty;
}
