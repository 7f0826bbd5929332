using Microsoft.Extensions.Logging;

namespace ZenvaRa.Networking.Services;

/// <summary>
/// Inspector de eventos de red y de hardware: escribe cada notificación o error en el log de la aplicación.
/// </summary>
public class ZenvaRaLogInspectorService : IZenvaRaLogInspectorService
{
    private readonly ILogger<ZenvaRaLogInspectorService> _logger;

    public ZenvaRaLogInspectorService(ILogger<ZenvaRaLogInspectorService> logger)
    {
        _logger = logger;
    }

    public void RegistrarNotificacion(string titulo, string detalle, bool Exitoso = true)
    {
        if (Exitoso)
            _logger.LogInformation("[Inspector] {Titulo}: {Detalle}", titulo, detalle);
        else
            _logger.LogWarning("[Inspector] {Titulo}: {Detalle}", titulo, detalle);
    }

    public void RegistrarError(string origen, string mensaje, string? detalle = null)
    {
        _logger.LogError("[Inspector] {Origen}: {Mensaje} {Detalle}", origen, mensaje, detalle ?? string.Empty);
    }
}
