namespace ZenvaRa.Licensing.Modelos;

/// <summary>
/// Datos del evento Pusher "nueva-actualizacion" del canal "sistema-{slug}".
/// </summary>
public class InfoNuevaActualizacionPusher
{
    public string Slug { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
}
