/*
 * Logs each outgoing request to the inspector as method and URI with its status code, or logs the
 * exception and rethrows it.
 */
using ZenvaRa.Networking.Services;

namespace ZenvaRa.Networking.Handlers;

/// <summary>
/// Registra en el inspector cada petición HTTP saliente y su código de respuesta.
/// </summary>
public class ZenvaRaHttpLoggingHandler : DelegatingHandler
{
    private readonly IZenvaRaLogInspectorService _inspector;

    public ZenvaRaHttpLoggingHandler(IZenvaRaLogInspectorService inspector)
    {
        _inspector = inspector;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var titulo = $"{request.Method} {request.RequestUri}";
        try
        {
            var response = await base.SendAsync(request, cancellationToken);
            // Non-success codes still return normally; they are only reported with Exitoso false,
            // which the inspector logs as a warning.
            _inspector.RegistrarNotificacion(titulo, $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}", Exitoso: response.IsSuccessStatusCode);
            return response;
        }
        catch (Exception ex)
        {
            _inspector.RegistrarError(titulo, ex.Message, ex.ToString());
            // The rethrow keeps the failure visible to callers such as EnviarAsync after it has
            // been logged.
            throw;
        }
    }
}
