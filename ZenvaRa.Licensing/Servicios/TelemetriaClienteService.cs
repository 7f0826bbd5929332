/*
 * Talks to the licensing API for one system slug: startup validation, account linking and
 * unlinking, cloud-session linking, terminal migration and plan listing. Each network call goes
 * through EnviarAsync, which turns any HTTP status, connection or parsing failure into a null
 * result plus an error text instead of an exception. The public methods map that null to a failed
 * result, an empty list or, for startup, the offline status. A parsed startup response also stores
 * its offline token and lets the tamper detector record the date for that slug.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ZenvaRa.Licensing.AntiTamper;
using ZenvaRa.Licensing.Hardware;
using ZenvaRa.Licensing.Modelos;
using ZenvaRa.Licensing.Tokens;

namespace ZenvaRa.Licensing.Servicios;

/// <summary>
/// Cliente de la API de licencias (cliente HTTP "ZenvaRaApiClient"). Nunca lanza: si el servidor no responde,
/// el arranque cae en la validación offline, que jamás devuelve una licencia válida.
/// </summary>
public class TelemetriaClienteService : ITelemetriaClienteService
{
    /// <summary>
    /// Web defaults mean camelCase names and case-insensitive matching, so a server field such as
    /// esValida binds to EsValida.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpciones = new(JsonSerializerDefaults.Web);

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConfiguration _configuration;
    private readonly IHardwareIdService _hardwareIdService;
    private readonly ITokenLocalService _tokenLocalService;
    private readonly IOfflineTamperDetector _tamperDetector;
    private readonly ILogger<TelemetriaClienteService> _logger;

    public TelemetriaClienteService(
        IHttpClientFactory httpClientFactory,
        IConfiguration configuration,
        IHardwareIdService hardwareIdService,
        ITokenLocalService tokenLocalService,
        IOfflineTamperDetector tamperDetector,
        ILogger<TelemetriaClienteService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
        _hardwareIdService = hardwareIdService;
        _tokenLocalService = tokenLocalService;
        _tamperDetector = tamperDetector;
        _logger = logger;
    }

    /// <summary>
    /// The server's status is returned as it came, whether or not EsValida is true; only a missing
    /// or unusable answer switches to the offline status.
    /// </summary>
    public async Task<EstadoTerminalResultado> ValidarArranqueAsync(string sistemaSlug, string versionApp = "1.0.0")
    {
        var slug = Normalizar(sistemaSlug);
        var payload = new
        {
            hardwareId = _hardwareIdService.ObtenerHardwareId(),
            nombreEquipo = _hardwareIdService.ObtenerNombreEquipo(),
            sistemaOperativo = _hardwareIdService.ObtenerSistemaOperativo(),
            versionApp
        };

        // A null estado covers non-success codes, connection errors, a missing base URL and an
        // empty body; the error text says which, and it becomes the start of the offline message.
        var (estado, error) = await EnviarAsync<EstadoTerminalResultado>(HttpMethod.Post, $"sistemas/{slug}/terminales/validar-arranque", payload);
        if (estado == null)
        {
            _logger.LogWarning("[Licencia] Validación de arranque sin respuesta válida: {Error}. Se usa la validación offline.", error);
            return await ValidarOfflineInternoAsync(slug, error);
        }

        // Only a non-blank token reaches the token store, so a response without a token makes no
        // call to it.
        if (!string.IsNullOrWhiteSpace(estado.TokenOffline))
        {
            await _tokenLocalService.GuardarTokenAsync(estado.TokenOffline, slug);
        }
        // This runs for every parsed response, valid licence or not, and after the token is saved;
        // the offline path later asks the same detector to check the clock for this slug.
        _tamperDetector.RegistrarFechaValida(slug);

        return estado;
    }

    /// <summary>
    /// The email is trimmed but the password is sent as typed, so leading or trailing spaces in it
    /// count.
    /// </summary>
    public async Task<RespuestaVinculacionResultado> VincularCuentaAsync(string sistemaSlug, string email, string password)
    {
        var payload = new
        {
            hardwareId = _hardwareIdService.ObtenerHardwareId(),
            nombreEquipo = _hardwareIdService.ObtenerNombreEquipo(),
            email = email.Trim(),
            password
        };

        var (respuesta, error) = await EnviarAsync<RespuestaVinculacionResultado>(HttpMethod.Post, $"sistemas/{Normalizar(sistemaSlug)}/terminales/vincular", payload);
        // The caller never gets null: a failure becomes Exito false with the text from
        // EnviarAsync.
        return respuesta ?? new RespuestaVinculacionResultado { Exito = false, Mensaje = error };
    }

    public async Task<RespuestaDesvinculacionResultado> DesvincularCuentaAsync(string sistemaSlug)
    {
        var payload = new { hardwareId = _hardwareIdService.ObtenerHardwareId() };

        var (respuesta, error) = await EnviarAsync<RespuestaDesvinculacionResultado>(HttpMethod.Post, $"sistemas/{Normalizar(sistemaSlug)}/terminales/desvincular", payload);
        return respuesta ?? new RespuestaDesvinculacionResultado { Exito = false, Mensaje = error };
    }

    /// <summary>
    /// The caller's JWT goes as a bearer header instead of email and password; the payload only
    /// identifies the machine.
    /// </summary>
    public async Task<RespuestaVinculacionResultado> VincularSesionCloudAsync(string sistemaSlug, string jwtToken)
    {
        var payload = new
        {
            hardwareId = _hardwareIdService.ObtenerHardwareId(),
            nombreEquipo = _hardwareIdService.ObtenerNombreEquipo()
        };

        var (respuesta, error) = await EnviarAsync<RespuestaVinculacionResultado>(HttpMethod.Post, $"sistemas/{Normalizar(sistemaSlug)}/terminales/vincular-sesion", payload, jwtToken);
        return respuesta ?? new RespuestaVinculacionResultado { Exito = false, Mensaje = error };
    }

    /// <summary>
    /// Besides the credentials, this sends the OS name and a reason, which is "CambioDeEquipo"
    /// unless the caller passes another.
    /// </summary>
    public async Task<RespuestaMigracionResultado> MigrarTerminalAsync(string sistemaSlug, string email, string password, string motivo = "CambioDeEquipo")
    {
        var payload = new
        {
            hardwareId = _hardwareIdService.ObtenerHardwareId(),
            nombreEquipo = _hardwareIdService.ObtenerNombreEquipo(),
            sistemaOperativo = _hardwareIdService.ObtenerSistemaOperativo(),
            email = email.Trim(),
            password,
            motivo
        };

        var (respuesta, error) = await EnviarAsync<RespuestaMigracionResultado>(HttpMethod.Post, $"sistemas/{Normalizar(sistemaSlug)}/terminales/migrar", payload);
        return respuesta ?? new RespuestaMigracionResultado { Exito = false, Mensaje = error };
    }

    public Task<EstadoTerminalResultado> ValidarOfflineAsync(string sistemaSlug)
    {
        // This fixed reason becomes the message prefix when the clock was not flagged.
        return ValidarOfflineInternoAsync(Normalizar(sistemaSlug), "No se pudo validar la licencia con el servidor.");
    }

    public async Task<List<SistemaPlanMonolitoDTO>> ObtenerPlanesAsync(string sistemaSlug)
    {
        // Any failure gives an empty list and the error text is dropped, so the caller sees the
        // same result for a system with no plans and for an unreachable server.
        var (planes, _) = await EnviarAsync<List<SistemaPlanMonolitoDTO>>(HttpMethod.Get, $"sistemas/{Normalizar(sistemaSlug)}/planes");
        return planes ?? new List<SistemaPlanMonolitoDTO>();
    }

    /// <summary>
    /// Sin respuesta del servidor la licencia no se da por válida: el token local (cuya firma no se verifica)
    /// solo aporta el correo de la cuenta vinculada, y el detector anti-retroceso explica si el reloj fue manipulado.
    /// </summary>
    private async Task<EstadoTerminalResultado> ValidarOfflineInternoAsync(string slug, string motivo)
    {
        // The clock check runs before the token read and does not depend on it, so it decides
        // Codigo even if the token cannot be read.
        var reloj = _tamperDetector.VerificarReloj(slug);

        InfoTokenLocal? token = null;
        // Reading the token may throw; the error is logged, and the only loss is the email in the
        // result.
        try
        {
            token = await _tokenLocalService.ValidarTokenLocalAsync(slug);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[Licencia] No se pudo leer el token local.");
        }

        // Estado is always "SoloLectura" and EsValida false. Example: a manipulation flag with a
        // null Motivo gives Codigo "ManipulacionReloj" and the caller's reason as the message;
        // without manipulation, the reason gets the sentence asking the user to connect appended.
        return new EstadoTerminalResultado
        {
            Estado = "SoloLectura",
            Codigo = reloj.ManipulacionDetectada ? "ManipulacionReloj" : "SinConexion",
            Mensaje = reloj.ManipulacionDetectada ? reloj.Motivo ?? motivo : $"{motivo} Conéctese a internet para validar su licencia.",
            EsValida = false,
            EmailUsuario = token?.Email
        };
    }

    /// <summary>
    /// Returns (data, empty string) on success and (null, reason) otherwise; only exceptions are
    /// logged here, not non-success codes.
    /// </summary>
    private async Task<(T? Datos, string Error)> EnviarAsync<T>(HttpMethod metodo, string ruta, object? payload = null, string? bearerToken = null) where T : class
    {
        try
        {
            // A new client per call; disposing it does not dispose the handlers pooled by the
            // factory.
            using var client = CrearCliente();
            // The route is relative and resolves against BaseAddress: a base ending in .../api/
            // plus sistemas/x/planes gives .../api/sistemas/x/planes.
            using var request = new HttpRequestMessage(metodo, ruta);
            if (payload != null)
            {
                request.Content = JsonContent.Create(payload);
            }
            // In this class only the cloud-session call passes a token; all other requests go out
            // without an Authorization header.
            if (!string.IsNullOrWhiteSpace(bearerToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            }

            using var response = await client.SendAsync(request);
            // Example: a 401 reply gives the message with code 401, and the body is never read.
            if (!response.IsSuccessStatusCode)
            {
                return (null, $"El servidor de licencias respondió con código {(int)response.StatusCode}.");
            }

            var datos = await response.Content.ReadFromJsonAsync<T>(JsonOpciones);
            // A body of JSON null deserializes to null and is reported as an empty response rather
            // than as success.
            return datos == null ? (null, "Respuesta vacía del servidor de licencias.") : (datos, string.Empty);
        }
        catch (Exception ex)
        {
            // Timeouts, malformed JSON and the missing-URL exception from CrearCliente all end
            // here, so the public callers never see an exception from the request itself.
            _logger.LogWarning(ex, "[Licencia] Error de conexión con la API de licencias ({Ruta}).", ruta);
            return (null, "No se pudo conectar con el servidor de licencias: " + ex.Message);
        }
    }

    private HttpClient CrearCliente()
    {
        // DependencyInjection sets BaseAddress only when the active environment has ApiBaseUrl;
        // otherwise this method takes the first configuration key found, in the order listed.
        var client = _httpClientFactory.CreateClient("ZenvaRaApiClient");
        if (client.BaseAddress == null)
        {
            // Mismas claves que ServicioActualizaciones, pero sin dirección fija: sin URL configurada no hay servidor.
            var baseUrl = _configuration["ZenvaRa:ApiBaseUrl"]
                       ?? _configuration["ApiBaseUrl"]
                       ?? _configuration["ZenvaRaNetworking:Entornos:Production:ApiBaseUrl"]
                       ?? _configuration["ZenvaRaNetworking:Entornos:Development:ApiBaseUrl"];
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                // The caller's using never receives this client, so it is disposed here before
                // throwing; EnviarAsync turns the exception into an error result.
                client.Dispose();
                throw new InvalidOperationException("No hay una URL de la API de licencias configurada.");
            }
            // Trimming the slashes and adding exactly one keeps the last path segment: with a base
            // of .../api and no slash, sistemas/... would resolve beside api instead of under it.
            client.BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/");
        }
        return client;
    }

    /// <summary>
    /// Example: " MiSistema " becomes "misistema"; invariant lowercasing gives the same slug in
    /// every route whatever the current culture.
    /// </summary>
    private static string Normalizar(string sistemaSlug) => sistemaSlug.Trim().ToLowerInvariant();
}
