/*
 * Asks a licensing API whether a newer or authorized build exists for a system slug, then
 * downloads it with Velopack and later applies it with a restart. The check stores its result in
 * UltimaInfo. Only that stored result allows DescargarActualizacionAsync to run, so the order is
 * check, download, then ReiniciarYAplicar. The downgrade path makes its own server request and
 * then downloads, filling UltimaInfo, _updateManager and _updateInfoPendiente the same way.
 * Network, parse and Velopack failures are logged and come back as result values or error infos
 * instead of exceptions, and lifetime licenses skip the check entirely.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ZenvaRa.Networking.Services;
using ZenvaRa.Licensing.Hardware;
using ZenvaRa.Licensing.Modelos;
using Velopack;
using Velopack.Logging;
using Velopack.Sources;

namespace ZenvaRa.Licensing.Servicios;

/// <summary>
/// Implementación del servicio de actualizaciones apoyado en API de Licenciamiento y Velopack.
/// </summary>
public class ServicioActualizaciones : IServicioActualizaciones
{
    /// <summary>
    /// Supplies the hardware id sent in every verify and downgrade request.
    /// </summary>
    private readonly IHardwareIdService _hardwareIdService;
    /// <summary>
    /// License state read for the lifetime-license short-circuit and as the default authorized
    /// version.
    /// </summary>
    private readonly ILicenciaStateService _licenciaStateService;
    /// <summary>
    /// Source of every HttpClient, through CrearCliente.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<ServicioActualizaciones> _logger;
    /// <summary>
    /// API root with any trailing slash removed; it is used only when the factory's client has no
    /// BaseAddress.
    /// </summary>
    private readonly string _baseUrl;

    /// <summary>
    /// Null until a download or downgrade builds one against the server's feed; ReiniciarYAplicar
    /// needs it and ObtenerVersionActual reuses it when present.
    /// </summary>
    private UpdateManager? _updateManager;
    /// <summary>
    /// Velopack result of the last successful manifest check or hand-built downgrade target;
    /// ReiniciarYAplicar applies its full release.
    /// </summary>
    private UpdateInfo? _updateInfoPendiente;
    // ── Estado ───────────────────────────────────────────────────────────────
    public InfoActualizacion? UltimaInfo { get; private set; }
    /// <summary>
    /// True only when a result exists and it reports an update, so error infos and the
    /// lifetime-license info both give false.
    /// </summary>
    public bool HayActualizacionDisponible => UltimaInfo is { HayActualizacion: true };
    /// <summary>
    /// Reads the download state that both download paths write onto UltimaInfo.
    /// </summary>
    public bool EstaDescargando => UltimaInfo?.EstadoDescarga == EstadoDescargaActualizacion.Descargando;
    /// <summary>
    /// Falls back to 0 when nothing has been checked yet.
    /// </summary>
    public int ProgresoDescarga => UltimaInfo?.ProgresoDescarga ?? 0;

    // ── Eventos ──────────────────────────────────────────────────────────────
    public event Action<InfoActualizacion>? OnActualizacionDetectada;
    /// <summary>
    /// Raised for each progress value Velopack reports and once more with 100 on success, in both
    /// the update and downgrade paths.
    /// </summary>
    public event Action<int>? OnProgresoDescarga;
    /// <summary>
    /// Optional sink; every use is null-conditional, so the service behaves the same without it
    /// apart from those records.
    /// </summary>
    private readonly IZenvaRaLogInspectorService? _inspector;

    public ServicioActualizaciones(
        IHardwareIdService hardwareIdService,
        ILicenciaStateService licenciaStateService,
        IHttpClientFactory httpClientFactory,
        IConfiguration configuration,
        ILogger<ServicioActualizaciones> logger,
        IZenvaRaLogInspectorService? inspector = null)
    {
        _hardwareIdService = hardwareIdService;
        _licenciaStateService = licenciaStateService;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _inspector = inspector;
        // Keys are tried in order and the first non-null value wins; because ?? only skips null, a
        // key set to an empty string stops the chain. A fixed URL is the last resort.
        _baseUrl = configuration["ZenvaRa:ApiBaseUrl"]
                ?? configuration["ApiBaseUrl"]
                ?? configuration["ZenvaRaNetworking:Entornos:Production:ApiBaseUrl"]
                ?? configuration["ZenvaRaNetworking:Entornos:Development:ApiBaseUrl"]
                ?? "https://licencias-api.example";

        _baseUrl = _baseUrl.TrimEnd('/');
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Resolución de Versión Actual Efectiva
    // ─────────────────────────────────────────────────────────────────────────

    private string ObtenerVersionActual(string? versionParametro)
    {
        // 1. Intentar obtener versión actual real del paquete instalado (Velopack)
        try
        {
            // Reuses the feed-bound manager when a download made one; otherwise a throwaway
            // manager with a placeholder URL is built only to read install state, and no request
            // is made with it.
            var updateManager = _updateManager ?? new UpdateManager("https://localhost");
            // Outside an installed Velopack package this is false and the parameter is tried next.
            if (updateManager.IsInstalled && updateManager.CurrentVersion != null)
            {
                return updateManager.CurrentVersion.ToString();
            }
        }
        catch (Exception ex)
        {
            // Any failure here only drops to the next source, and it is logged at debug level.
            _logger.LogDebug(ex, "[Actualizaciones] No se pudo obtener la versión de Velopack.");
        }

        // 2. Intentar usar la versión pasada por parámetro (desde App.VersionActual de la SPA)
        if (!string.IsNullOrWhiteSpace(versionParametro))
        {
            // The caller's version ranks below the installed package but above the app metadata.
            return versionParametro.Trim();
        }

        // 3. Intentar obtener la versión de AppInfo (Maui .NET) mediante reflexión dinámica
        try
        {
            // Reflection avoids a compile-time dependency on MAUI; two assembly names are tried,
            // and if neither loads the whole step is skipped.
            var appInfoType = Type.GetType("Microsoft.Maui.ApplicationModel.AppInfo, Microsoft.Maui.Essentials")
                              ?? Type.GetType("Microsoft.Maui.ApplicationModel.AppInfo, Microsoft.Maui");

            if (appInfoType != null)
            {
                // Each lookup in this chain may come back null, and any null ends the step
                // silently without throwing.
                var currentProp = appInfoType.GetProperty("Current", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                if (currentProp != null)
                {
                    var appInfoInstance = currentProp.GetValue(null);
                    if (appInfoInstance != null)
                    {
                        var versionStringProp = appInfoInstance.GetType().GetProperty("VersionString", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                        if (versionStringProp != null)
                        {
                            var appVersion = versionStringProp.GetValue(appInfoInstance)?.ToString();
                            if (!string.IsNullOrWhiteSpace(appVersion))
                            {
                                return appVersion.Trim();
                            }
                        }
                    }
                }
            }
        }
        catch
        {
        }

        // Used when every source fails, so the server then sees "1.0.0" as the installed version.
        return "1.0.0";
    }

    /// <summary>
    /// Returns a new client that each caller disposes through using.
    /// </summary>
    private HttpClient CrearCliente()
    {
        HttpClient httpClient;
        try
        {
            // Prefers the named client; if creating it throws, the default unnamed client is used
            // instead.
            httpClient = _httpClientFactory.CreateClient("ZenvaRaApiClient");
        }
        catch
        {
            httpClient = _httpClientFactory.CreateClient();
        }

        // A BaseAddress configured on the named client wins; _baseUrl fills in only when none is
        // set.
        if (httpClient.BaseAddress == null)
        {
            httpClient.BaseAddress = new Uri(_baseUrl + "/");
        }
        return httpClient;
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Verificar actualizaciones
    // ─────────────────────────────────────────────────────────────────────────

    public async Task<InfoActualizacion> VerificarActualizacionesAsync(
        string sistemaSlug,
        string? versionActual,
        string canal = "Release",
        bool forzar = false)
    {
        // 🚨 Corta-fuegos Local UX: No realizar validaciones ni peticiones HTTP de actualizaciones para licencias Vitalicias
        if (_licenciaStateService.EsIlimitada)
        {
            // Lifetime licenses never reach the network, and the stored result blocks any later
            // download.
            _logger.LogInformation("[Actualizaciones] Corta-fuegos activo: La licencia actual es vitalicia (EsIlimitada=true). Abortando comprobación sin realizar llamadas HTTP.");
            _inspector?.RegistrarNotificacion("Corta-fuegos de Actualizaciones", "Licencia Vitalicia detectada (EsIlimitada=true). La comprobación de actualizaciones fue abortada localmente sin tráfico HTTP.");

            var infoVitalicia = new InfoActualizacion
            {
                HayActualizacion = false,
                PuedeActualizar = false,
                RazonBloqueo = "LicenciaVitaliciaCortafuegos",
                Mensaje = "Tu licencia vitalicia te otorga uso indefinido de tu versión adquirida sin comprobación de actualizaciones.",
                EstadoDescarga = EstadoDescargaActualizacion.NoIniciada
            };

            // Replacing UltimaInfo matters, because a previously found update would otherwise
            // still allow a download.
            UltimaInfo = infoVitalicia;
            return infoVitalicia;
        }

        // The cache is reused only when the last result had an update; results with no update and
        // error infos always trigger a fresh request unless forzar is set.
        if (!forzar && UltimaInfo != null && UltimaInfo.HayActualizacion)
        {
            // Ya verificamos recientemente y hay algo
            return UltimaInfo;
        }

        try
        {
            var hardwareId = _hardwareIdService.ObtenerHardwareId();
            // The slug is normalized, for example " MiSistema " becomes
            // "sistemas/misistema/actualizaciones/verificar".
            var endpoint = $"sistemas/{sistemaSlug.Trim().ToLowerInvariant()}/actualizaciones/verificar";
            // Resolved through the installed package first, so the passed version is used only
            // when that lookup fails.
            var versionEfectiva = ObtenerVersionActual(versionActual);

            // Field names are sent as written in this anonymous object, including versao_atual.
            var payload = new
            {
                hardwareId,
                versao_atual = versionEfectiva,
                canal
            };

            _logger.LogInformation("[Actualizaciones] Verificando en {Endpoint} (Versión Actual Efectiva: {Version})", endpoint, versionEfectiva);

            using var client = CrearCliente();
            var response = await client.PostAsJsonAsync(endpoint, payload);

            // On a non-success status UltimaInfo is left as it was; the returned error info is not
            // stored.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("[Actualizaciones] El servidor respondió con código {Status}", response.StatusCode);
                _inspector?.RegistrarError("Verificar Actualizaciones", $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}");
                return CrearInfoError($"El servidor respondió con código {response.StatusCode}");
            }

            // Case-insensitive matching lets camelCase or PascalCase server fields bind to
            // InfoActualizacion.
            var info = await response.Content.ReadFromJsonAsync<InfoActualizacion>(new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (info is null)
            {
                // An empty body also leaves UltimaInfo unchanged.
                return CrearInfoError("Respuesta vacía del servidor.");
            }

            // Stored before the event fires, so handlers and later calls see this result through
            // the state properties.
            UltimaInfo = info;
            // The booleans are lowered so the recorded text reads as JSON literals.
            _inspector?.RegistrarNotificacion(
                "Resultado Verificación Actualizaciones",
                $"{{\"HayActualizacion\": {info.HayActualizacion.ToString().ToLower()}, \"NuevaVersion\": \"{info.NuevaVersion}\", \"PuedeActualizar\": {info.PuedeActualizar.ToString().ToLower()}, \"EsObligatoria\": {info.EsObligatoria.ToString().ToLower()}}}");

            if (info.HayActualizacion)
            {
                _logger.LogInformation("[Actualizaciones] ¡Actualización detectada! Nueva versión: {Version}. Puede actualizar: {Puede}", info.NuevaVersion, info.PuedeActualizar);
                // Handlers run synchronously, before the caller receives the result.
                OnActualizacionDetectada?.Invoke(info);
            }

            return info;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[Actualizaciones] Error al verificar actualizaciones");
            _inspector?.RegistrarError("Verificar Actualizaciones", ex.Message, ex.ToString());
            // Connection, timeout and JSON errors all end here as an error info that is not
            // stored.
            return CrearInfoError("Error de conexión: " + ex.Message);
        }
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Descarga Velopack
    // ─────────────────────────────────────────────────────────────────────────

    public async Task<(bool Success, string? Message)> DescargarActualizacionAsync(
        Action<int>? onProgreso = null,
        CancellationToken ct = default)
    {
        // Requires a stored result with an update, so VerificarActualizacionesAsync must have run
        // first.
        if (UltimaInfo == null || !UltimaInfo.HayActualizacion)
        {
            return (false, "No hay ninguna actualización detectada para descargar.");
        }

        // The server's own refusal message is passed back as the failure reason.
        if (!UltimaInfo.PuedeActualizar)
        {
            return (false, UltimaInfo.Mensaje);
        }

        if (string.IsNullOrWhiteSpace(UltimaInfo.UrlFeedVelopack))
        {
            return (false, "La URL del feed de Velopack no fue provista por el servidor.");
        }

        var rawUrl = UltimaInfo.UrlFeedVelopack.TrimEnd('/');
        string feedUrl;

        if (rawUrl.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
        {
            var lastSlash = rawUrl.LastIndexOf('/');
            // With no slash at all, as in "x.json", the result is "x.json/".
            feedUrl = lastSlash >= 0 ? rawUrl.Substring(0, lastSlash + 1) : rawUrl + "/";
        }
        else
        {
            feedUrl = rawUrl + "/";
        }

        try
        {
            // Marked as downloading before any network call, so EstaDescargando is true during the
            // manifest check as well.
            UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.Descargando;
            UltimaInfo.ProgresoDescarga = 0;

            _logger.LogInformation("[Actualizaciones] Iniciando descarga Velopack desde feed: {Feed}", feedUrl);
            _inspector?.RegistrarNotificacion("Descarga Velopack", "Iniciando conexión con feed de Velopack: " + feedUrl);

            // Uso de SimpleWebSource nativo de Velopack para compatibilidad total
            var source = new SimpleWebSource(feedUrl);

            // Replaces any earlier manager, so a later apply and version lookup use this feed.
            _updateManager = new UpdateManager(source);

            // Verificar manifiesto Velopack
            UpdateInfo? updateInfo = null;
            try
            {
                // Returns null when the feed holds nothing newer than the installed version.
                updateInfo = await _updateManager.CheckForUpdatesAsync();
            }
            catch (Exception exCheck)
            {
                _logger.LogError(exCheck, "[Actualizaciones] Error al comprobar manifiesto en {Feed}", feedUrl);
                var detalleDiagnostico = exCheck.Message;

                // When the check fails, the manifest is fetched directly so the error carries its
                // status code and body instead of only the exception text.
                try
                {
                    // Sonda HTTP adicional para diagnosticar el archivo releases.win.json
                    using var clientDiag = CrearCliente();
                    var jsonUrl = feedUrl + "releases.win.json";
                    var respDiag = await clientDiag.GetAsync(jsonUrl, ct);
                    var contenidoDiag = await respDiag.Content.ReadAsStringAsync(ct);
                    detalleDiagnostico = $"HTTP {(int)respDiag.StatusCode} {respDiag.ReasonPhrase}: {contenidoDiag}";
                    _logger.LogWarning("[Actualizaciones] Diagnóstico de feed: {Diag}", detalleDiagnostico);
                }
                catch (Exception exDiag)
                {
                    // A failing probe keeps the original message and adds the probe's error to it.
                    detalleDiagnostico += " (Sonda: " + exDiag.Message + ")";
                }

                _inspector?.RegistrarError("Descarga Velopack (CheckForUpdates)", "Fallo al comprobar manifiesto en " + feedUrl + ": " + detalleDiagnostico, exCheck.ToString());
                UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.Error;
                return (false, "Fallo al verificar el manifiesto en el servidor: " + detalleDiagnostico);
            }

            // No applicable package counts as an error state, not as no update.
            if (updateInfo == null)
            {
                UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.Error;
                _inspector?.RegistrarError("Descarga Velopack", "Velopack no encontró paquetes aplicables en el feed provisto.");
                return (false, "Velopack no encontró paquetes aplicables en el feed provisto.");
            }

            // Kept so ReiniciarYAplicar can apply exactly this target.
            _updateInfoPendiente = updateInfo;
            _inspector?.RegistrarNotificacion("Descarga Velopack", "Manifiesto verificado exitosamente. Descargando paquete " + (updateInfo.TargetFullRelease?.FileName ?? "Full") + "...");

            // Descargar con seguimiento de progreso
            try
            {
                // Each report updates the shared progress and then notifies both the per-call
                // callback and the event subscribers.
                await _updateManager.DownloadUpdatesAsync(updateInfo, (int p) =>
                {
                    UltimaInfo.ProgresoDescarga = p;
                    onProgreso?.Invoke(p);
                    OnProgresoDescarga?.Invoke(p);
                });
            }
            catch (Exception exDownload)
            {
                _logger.LogError(exDownload, "[Actualizaciones] Error al descargar paquetes de Velopack");
                _inspector?.RegistrarError("Descarga Velopack (DownloadUpdates)", exDownload.Message, exDownload.ToString());
                UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.Error;
                return (false, "Error durante la descarga del paquete de actualización: " + exDownload.Message);
            }

            // Ready-to-restart and 100 are set only after the download finishes without throwing.
            UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.ListaParaReiniciar;
            UltimaInfo.ProgresoDescarga = 100;
            onProgreso?.Invoke(100);
            OnProgresoDescarga?.Invoke(100);

            _logger.LogInformation("[Actualizaciones] Descarga completada exitosamente. Lista para reiniciar.");
            _inspector?.RegistrarNotificacion("Descarga Velopack", "¡Descarga de actualización completada exitosamente al 100%! Lista para reiniciar.");
            return (true, null);
        }
        catch (Exception ex)
        {
            // UltimaInfo cannot be null here, because the first check returned early in that case.
            UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.Error;
            _logger.LogError(ex, "[Actualizaciones] Error inesperado durante la descarga de Velopack");
            _inspector?.RegistrarError("Descarga Velopack", ex.Message, ex.ToString());
            return (false, "Error durante la descarga: " + ex.Message);
        }
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Descarga silenciosa (Background)
    // ─────────────────────────────────────────────────────────────────────────

    public async Task<(bool Success, string? Message)> DescargarSilenciosamenteAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("[Actualizaciones] Iniciando descarga silenciosa en segundo plano (evento Pusher)...");
        // Shares the download path without a per-call callback; the OnProgresoDescarga event still
        // fires.
        return await DescargarActualizacionAsync(null, ct);
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Downgrade Autorizado (Downgrade)
    // ─────────────────────────────────────────────────────────────────────────
    public async Task<(bool Success, string? Message)> EjecutarDowngradeAsync(
        string sistemaSlug,
        string? versionAutorizada = null,
        string canal = "Release",
        Action<int>? onProgreso = null,
        CancellationToken ct = default)
    {
        try
        {
            var hardwareId = _hardwareIdService.ObtenerHardwareId();
            var endpoint = $"sistemas/{sistemaSlug.Trim().ToLowerInvariant()}/actualizaciones/downgrade";
            // Passing null means the installed package or app metadata decides the version,
            // otherwise "1.0.0".
            var versionActual = ObtenerVersionActual(null);

            var payload = new
            {
                hardwareId,
                versao_atual = versionActual,
                versionAutorizada = versionAutorizada ?? _licenciaStateService.VersionAutorizada,
                canal
            };

            _logger.LogInformation("[Downgrade] Solicitando autorización de downgrade en {Endpoint} (Instalada: {Instalada}, Autorizada: {Autorizada})",
                endpoint, versionActual, payload.versionAutorizada);

            using var client = CrearCliente();
            var response = await client.PostAsJsonAsync(endpoint, payload, ct);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("[Downgrade] El servidor respondió con código {Status}", response.StatusCode);
                _inspector?.RegistrarError("Solicitar Downgrade", $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}");
                return (false, $"El servidor respondió con código {response.StatusCode}: {response.ReasonPhrase}");
            }

            var resultado = await response.Content.ReadFromJsonAsync<InfoActualizacion>(new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true }, ct);
            // Refused when the body is empty, the server disallows it, or no feed URL came back;
            // the server's message is preferred over the generic text.
            if (resultado == null || !resultado.PuedeActualizar || string.IsNullOrWhiteSpace(resultado.UrlFeedVelopack))
            {
                var errorMsg = resultado?.Mensaje ?? "El servidor no autorizó el downgrade o no proveyó el feed de descarga.";
                _logger.LogWarning("[Downgrade] No autorizado: {Error}", errorMsg);
                _inspector?.RegistrarError("Solicitar Downgrade", errorMsg);
                return (false, errorMsg);
            }

            // The server's answer becomes the shared result before any download starts.
            UltimaInfo = resultado;
            UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.Descargando;
            UltimaInfo.ProgresoDescarga = 0;

            // Same feed-directory normalization as the update path.
            var rawUrl = resultado.UrlFeedVelopack.TrimEnd('/');
            string feedUrl;
            if (rawUrl.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                var lastSlash = rawUrl.LastIndexOf('/');
                feedUrl = lastSlash >= 0 ? rawUrl.Substring(0, lastSlash + 1) : rawUrl + "/";
            }
            else
            {
                feedUrl = rawUrl + "/";
            }

            _logger.LogInformation("[Downgrade] Conectando al feed Velopack: {FeedUrl} (Versión Objetivo: {NuevaVersion})", feedUrl, resultado.NuevaVersion);

            var source = new SimpleWebSource(feedUrl);

            // Configurar opciones con AllowVersionDowngrade = true
            var updateOptions = new UpdateOptions { AllowVersionDowngrade = true };
            // AllowVersionDowngrade lets Velopack apply a package older than the installed one.
            _updateManager = new UpdateManager(source, updateOptions);

            // Verificar el feed y buscar el paquete completo que coincida con la versión exacta ofertada
            var feed = await source.GetReleaseFeed(NullVelopackLogger.Instance, _updateManager.AppId, canal);
            // The feed is read directly so that a specific package can be picked; null, missing or
            // empty assets end in an error state.
            if (feed == null || feed.Assets == null || feed.Assets.Length == 0)
            {
                UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.Error;
                return (false, "El feed de Velopack no contiene ningún paquete de instalación publicado.");
            }

            // Picks the Full asset whose version text matches NuevaVersion, ignoring case, and
            // otherwise the highest Full version. With assets 2.4.0 and 2.3.0, "2.3.0" selects
            // 2.3.0, while "2.2.0" selects 2.4.0.
            var targetAsset = feed.Assets
                .Where(a => a.Type == VelopackAssetType.Full)
                .FirstOrDefault(a => string.Equals(a.Version?.ToString(), resultado.NuevaVersion, StringComparison.OrdinalIgnoreCase))
                ?? feed.Assets
                .Where(a => a.Type == VelopackAssetType.Full)
                .OrderByDescending(a => a.Version)
                .FirstOrDefault();

            // Null only when the feed has no Full assets at all.
            if (targetAsset == null)
            {
                UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.Error;
                return (false, $"No se encontró el paquete completo para la versión v{resultado.NuevaVersion} en el feed.");
            }

            _logger.LogInformation("[Downgrade] Paquete seleccionado: {File} (v{Version}). Iniciando descarga...", targetAsset.FileName, targetAsset.Version);

            // Crear información de actualización con este asset objetivo
            var updateInfo = new UpdateInfo(targetAsset, true, null, System.Array.Empty<VelopackAsset>());
            _updateInfoPendiente = updateInfo;

            // Descargar con seguimiento de progreso
            await _updateManager.DownloadUpdatesAsync(updateInfo, (int p) =>
            {
                UltimaInfo.ProgresoDescarga = p;
                onProgreso?.Invoke(p);
                OnProgresoDescarga?.Invoke(p);
            }, ct);

            // Reached only after DownloadUpdatesAsync completes; cancellation or failure goes to
            // the catch.
            UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.ListaParaReiniciar;
            UltimaInfo.ProgresoDescarga = 100;
            onProgreso?.Invoke(100);
            OnProgresoDescarga?.Invoke(100);

            _logger.LogInformation("[Downgrade] Descarga completada exitosamente. Listo para reiniciar.");
            _inspector?.RegistrarNotificacion("Downgrade Velopack", $"¡Versión autorizada v{targetAsset.Version} descargada exitosamente al 100%! Lista para reiniciar.");
            return (true, null);
        }
        catch (Exception ex)
        {
            // A failure before the server response is stored marks whatever earlier result
            // UltimaInfo held, if any.
            if (UltimaInfo != null) UltimaInfo.EstadoDescarga = EstadoDescargaActualizacion.Error;
            _logger.LogError(ex, "[Downgrade] Error al ejecutar downgrade");
            _inspector?.RegistrarError("Downgrade Velopack", ex.Message, ex.ToString());
            return (false, "Error durante el proceso de downgrade: " + ex.Message);
        }
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Obtener URL del instalador .exe para descarga directa (Sin Velopack)
    // ─────────────────────────────────────────────────────────────────────────

    public async Task<(bool Success, string? Url, string? Message)> ObtenerUrlInstaladorAutorizadoAsync(
        string sistemaSlug,
        string? versionAutorizada = null,
        string canal = "Release",
        CancellationToken ct = default)
    {
        try
        {
            // The license state's authorized version is used when the caller gives none; if both
            // are blank the version parameter is left out.
            var versionEfectiva = versionAutorizada ?? _licenciaStateService.VersionAutorizada;
            var endpoint = $"sistemas/{sistemaSlug.Trim().ToLowerInvariant()}/actualizaciones/instalador";

            // Each value is URL-escaped, for example version "1.2 beta" with canal "Release" gives
            // "?version=1.2%20beta&canal=Release".
            var queryParams = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrWhiteSpace(versionEfectiva))
            {
                queryParams.Add($"version={System.Uri.EscapeDataString(versionEfectiva)}");
            }
            if (!string.IsNullOrWhiteSpace(canal))
            {
                queryParams.Add($"canal={System.Uri.EscapeDataString(canal)}");
            }

            if (queryParams.Count > 0)
            {
                endpoint = $"{endpoint}?{string.Join("&", queryParams)}";
            }

            _logger.LogInformation("[Instalador] Solicitando URL de instalador .exe en {Endpoint}", endpoint);

            using var client = CrearCliente();
            var response = await client.GetAsync(endpoint, ct);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("[Instalador] El servidor respondió con código {Status}", response.StatusCode);
                return (false, null, $"El servidor respondió con código {response.StatusCode}");
            }

            // Read as a raw JsonElement, where property lookups are case-sensitive, so only an
            // exact "urlDescarga" or "mensaje" field matches.
            var resultado = await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>(ct);
            if (resultado.TryGetProperty("urlDescarga", out var urlElem))
            {
                var url = urlElem.GetString();
                // A missing, null or empty URL falls through to the server message.
                if (!string.IsNullOrEmpty(url))
                {
                    return (true, url, null);
                }
            }

            // The message can be null when "mensaje" is present but holds null.
            var mensaje = resultado.TryGetProperty("mensaje", out var msgElem) ? msgElem.GetString() : "No se encontró URL de descarga.";
            return (false, null, mensaje);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[Instalador] Error al obtener URL del instalador");
            // No inspector record here; only the log gets the exception.
            return (false, null, ex.Message);
        }
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Aplicar y reiniciar
    // ─────────────────────────────────────────────────────────────────────────

    public void ReiniciarYAplicar()
    {
        // Needs a prior download or downgrade, because those are what create the manager.
        if (_updateManager == null)
        {
            _logger.LogWarning("[Actualizaciones] Intento de reiniciar sin UpdateManager inicializado.");
            return;
        }

        _logger.LogInformation("[Actualizaciones] Aplicando actualizaciones y reiniciando aplicación...");
        try
        {
            if (_updateInfoPendiente != null)
            {
                // Applies the exact full release picked by the manifest check or the downgrade.
                _updateManager.ApplyUpdatesAndRestart(_updateInfoPendiente.TargetFullRelease);
            }
            else
            {
                // Without a pending target, null is passed and Velopack decides which package to
                // apply.
                _updateManager.ApplyUpdatesAndRestart(null);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[Actualizaciones] Excepción al reiniciar con Velopack. Saliendo del proceso.");
            // On failure the process still exits, with code 0.
            Environment.Exit(0);
        }
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Helpers privados
    // ─────────────────────────────────────────────────────────────────────────

    private static InfoActualizacion CrearInfoError(string mensaje)
    {
        // Error infos report no update and disallow updating, so DescargarActualizacionAsync would
        // refuse them; callers return them without storing them in UltimaInfo.
        return new InfoActualizacion
        {
            HayActualizacion = false,
            PuedeActualizar = false,
            Mensaje = mensaje,
            EstadoDescarga = EstadoDescargaActualizacion.Error
        };
    }
}
