/*
 * Connects a JavaScript-side Pusher listener to .NET so that update alerts reach C# subscribers.
 * IniciarAsync reads the key and cluster from configuration and derives a channel from the slug.
 * It then calls pusherMonolitoBridge.init with a DotNetObjectReference to this instance, so the
 * bridge can call back into RecibirAlertaNuevaActualizacion. That callback logs the alert, records
 * it in the optional inspector and hands the payload to OnNuevaActualizacion. DisposeAsync uses
 * the runtime stored by IniciarAsync to disconnect the bridge and resets the state, so a later
 * IniciarAsync starts over.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using ZenvaRa.Licensing.Modelos;
using ZenvaRa.Networking.Services;

namespace ZenvaRa.Licensing.Servicios;

public class PusherMonolitoService : IPusherMonolitoService, IAsyncDisposable
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<PusherMonolitoService> _logger;
    /// <summary>
    /// Optional dependency; every use goes through the null-conditional operator, so the service
    /// works without it.
    /// </summary>
    private readonly IZenvaRaLogInspectorService? _inspector;
    /// <summary>
    /// Created on the first IniciarAsync that gets past the key check and reused by later calls;
    /// released only in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<PusherMonolitoService>? _dotNetRef;
    private IJSRuntime? _jsRuntime;
    /// <summary>
    /// Becomes true once the bridge call returns, even if it reported no connection.
    /// </summary>
    private bool _iniciado;

    public bool EstaConectado { get; private set; }

    public event Func<InfoNuevaActualizacionPusher, Task>? OnNuevaActualizacion;

    public PusherMonolitoService(IConfiguration configuration, ILogger<PusherMonolitoService> logger, IZenvaRaLogInspectorService? inspector = null)
    {
        _configuration = configuration;
        _logger = logger;
        _inspector = inspector;
    }

    public async Task<bool> IniciarAsync(IJSRuntime jsRuntime, string slug)
    {
        // Only a prior successful connection short-circuits; after a failed init (_iniciado true,
        // EstaConectado false) the bridge is called again.
        if (_iniciado && EstaConectado) return true;

        // Stored before the try so DisposeAsync can still ask the bridge to disconnect if init
        // throws.
        _jsRuntime = jsRuntime;

        try
        {
            // Leer clave y cluster desde configuración (con valores por defecto)
            string key = _configuration["ZenvaRaNetworking:Entornos:Production:PusherKey"]
                      ?? _configuration["ZenvaRaNetworking:Entornos:Development:PusherKey"]
                      ?? _configuration["Pusher:Key"]
                      ?? _configuration["PusherKey"]
                      ?? "YOUR_PUSHER_KEY";

            // The first configured value wins, in order: Production, Development, Pusher:Cluster,
            // PusherCluster, then the literal; `??` skips only missing keys, so an empty
            // configured value is used as is.
            string cluster = _configuration["ZenvaRaNetworking:Entornos:Production:PusherCluster"]
                          ?? _configuration["ZenvaRaNetworking:Entornos:Development:PusherCluster"]
                          ?? _configuration["Pusher:Cluster"]
                          ?? _configuration["PusherCluster"]
                          ?? "us2";

            // Reached with a blank key only when a configured value exists but is empty or
            // whitespace, since the fallback chain ends in a non-empty literal.
            if (string.IsNullOrWhiteSpace(key))
            {
                _logger.LogWarning("[PusherMonolito] No se cuenta con PusherKey configurada. Escucha en tiempo real inactiva.");
                return false;
            }

            if (_dotNetRef == null)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
            }

            // Example: slug " MiApp " gives "sistema-miapp"; a null slug throws here and ends in
            // the catch, returning false.
            string canal = $"sistema-{slug.Trim().ToLowerInvariant()}";

            _logger.LogInformation("[PusherMonolito] Inicializando listener Pusher en canal '{Canal}' (Cluster: {Cluster})...", canal, cluster);

            bool ok = await jsRuntime.InvokeAsync<bool>("pusherMonolitoBridge.init", _dotNetRef, key, cluster, canal);
            _iniciado = true;
            EstaConectado = ok;

            // The doubled braces emit literal JSON braces, and ok.ToString().ToLower() yields the
            // JSON literals true or false.
            _inspector?.RegistrarNotificacion($"Pusher Conectado ({canal})", $"{{\"cluster\": \"{cluster}\", \"conectado\": {ok.ToString().ToLower()}}}", Exitoso: ok);
            return ok;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[PusherMonolito] Error al conectar con el puente JS de Pusher.");
            _inspector?.RegistrarError("Pusher Channels", ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Called from JavaScript through _dotNetRef; the bridge must invoke it by this exact method
    /// name.
    /// </summary>
    [JSInvokable]
    public async Task RecibirAlertaNuevaActualizacion(InfoNuevaActualizacionPusher datos)
    {
        _logger.LogInformation("[PusherMonolito] ¡Alerta de actualización recibida! Versión: v{Version}, Sistema: {Slug}", datos.Version, datos.Slug);
        
        _inspector?.RegistrarNotificacion(
            $"sistema-{datos.Slug} -> nueva-actualizacion", 
            System.Text.Json.JsonSerializer.Serialize(datos), 
            Exitoso: true);

        if (OnNuevaActualizacion != null)
        {
            // Handler exceptions are logged and recorded here instead of propagating back to the
            // JavaScript caller.
            try
            {
                await OnNuevaActualizacion.Invoke(datos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[PusherMonolito] Error al procesar evento de nueva actualización en C#.");
                _inspector?.RegistrarError("Pusher Listener Callback", ex.Message);
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Null when IniciarAsync never ran, so no bridge call is made; disconnect errors are
        // swallowed so the reference is still released.
        if (_jsRuntime != null)
        {
            try
            {
                await _jsRuntime.InvokeVoidAsync("pusherMonolitoBridge.disconnect");
            }
            catch { }
        }

        // Clearing the reference lets a later IniciarAsync create a fresh one.
        _dotNetRef?.Dispose();
        _dotNetRef = null;
        EstaConectado = false;
        _iniciado = false;
    }
}
