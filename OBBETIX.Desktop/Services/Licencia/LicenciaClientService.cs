/*
 * Decides whether the app may run, and calls the licensing server over HTTP for login,
 * registration, plan lists and payment links. When a telemetry service is injected,
 * VerificarAccesoInicialAsync uses only its verdict. Otherwise it reads the stored JWT through
 * ITokenLocalService and accepts it outright if more than 12 hours remain. If less time remains,
 * it posts the token with the machine's MAC address to be renewed, and falls back to the cached
 * token when the request throws. Login, registration and renewal save the returned token and then
 * re-read it from storage to fill InfoToken. Outcomes come back as EstadoAccesoApp flags plus a
 * user-facing message instead of exceptions.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using NuGet.Versioning;
using Velopack;

namespace OBBETIX.Desktop.Services.Licencia;

/// <summary>
/// Result of an access check. Callers gate on TieneAcceso; when it is false, at most one of
/// RequiereRegistro, RequierePago or SinConexionYTokenExpirado is set, naming what the user must do
/// next.
/// </summary>
public class EstadoAccesoApp
{
    public bool TieneAcceso { get; set; }
    public bool RequiereRegistro { get; set; }
    public bool RequierePago { get; set; }
    public bool SinConexionYTokenExpirado { get; set; }
    public string? Mensaje { get; set; }
    public InfoTokenLocal? InfoToken { get; set; }
}

/// <summary>
/// One plan as deserialized from /planes/activos; its Id is what CrearCheckoutSessionUrlAsync
/// expects. Moneda stays "USD" when the server omits it.
/// </summary>
public class PlanInfoItem
{
    public Guid Id { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public string Descripcion { get; set; } = string.Empty;
    public decimal Precio { get; set; }
    public string Moneda { get; set; } = "USD";
    public int DuracionDias { get; set; }
    public bool EsDefault { get; set; }
}

/// <summary>
/// Claims decoded from the stored JWT by TokenLocalService, or built directly from the telemetry
/// result.
/// </summary>
public class InfoTokenLocal
{
    public bool EsValido { get; set; }
    public string? Token { get; set; }
    public string? UsuarioId { get; set; }
    public string? Email { get; set; }
    public string? NombreNegocio { get; set; }
    public string? DireccionMAC { get; set; }
    public string? EstadoLicencia { get; set; }
    public string? PlanNombre { get; set; }
    public DateTime? FechaExpiracion { get; set; }
    /// <summary>
    /// Truncates toward zero and clamps at 0: 30.9 hours left gives 30, an expired token gives 0. A
    /// null expiry, as set for unlimited telemetry licences, also gives 0.
    /// </summary>
    public int HorasRestantes => FechaExpiracion.HasValue ? Math.Max(0, (int)(FechaExpiracion.Value - DateTime.UtcNow).TotalHours) : 0;
    /// <summary>
    /// Same truncation in days: 47 hours left gives 1.
    /// </summary>
    public int DiasRestantes => FechaExpiracion.HasValue ? Math.Max(0, (int)(FechaExpiracion.Value - DateTime.UtcNow).TotalDays) : 0;
}

public class LicenciaClientService : ILicenciaClientService
{
    /// <summary>
    /// Every request below uses a relative path, so whoever builds this HttpClient must set its
    /// BaseAddress.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ITokenLocalService _tokenLocalService;
    private readonly Hardware.IMacAddressService _macAddressService;
    /// <summary>
    /// Optional; when present it replaces the whole token-and-renewal check in
    /// VerificarAccesoInicialAsync.
    /// </summary>
    private readonly ZenvaRa.Licensing.Servicios.ITelemetriaClienteService? _telemetriaService;

    public const string DefaultApiUrl = "https://api.pos-portal.example";

    public LicenciaClientService(HttpClient httpClient, ITokenLocalService tokenLocalService, Hardware.IMacAddressService macAddressService, ZenvaRa.Licensing.Servicios.ITelemetriaClienteService? telemetriaService = null)
    {
        _httpClient = httpClient;
        _tokenLocalService = tokenLocalService;
        _macAddressService = macAddressService;
        _telemetriaService = telemetriaService;
    }

    public async Task<EstadoAccesoApp> VerificarAccesoInicialAsync()
    {
        if (_telemetriaService != null)
        {
            // Telemetry path: its answer is final, and the local token is never consulted.
            var telemetriaResultado = await _telemetriaService.ValidarArranqueAsync("obbetix", ObtenerVersionApp());
            if (telemetriaResultado.EsValida)
            {
                // Expiry is null for unlimited licences; otherwise it is the membership end, then
                // the trial end, then now plus DiasRestantes. For example, with no dates and
                // DiasRestantes 12, it expires 12 days from now. The plan label is chosen in the
                // same order.
                return new EstadoAccesoApp
                {
                    TieneAcceso = true,
                    InfoToken = new InfoTokenLocal
                    {
                        EsValido = true,
                        FechaExpiracion = telemetriaResultado.EsIlimitada ? null : (telemetriaResultado.FechaVencimientoMembresia ?? telemetriaResultado.FechaFinPrueba ?? DateTime.UtcNow.AddDays(telemetriaResultado.DiasRestantes)),
                        PlanNombre = telemetriaResultado.EsIlimitada ? "Licencia Vitalicia" : (telemetriaResultado.TieneMembresia ? "Membresía ZenvaRa" : "Prueba Gratuita (30 Días)")
                    }
                };
            }
            else
            {
                // Any invalid telemetry result is reported as needing payment, with the service's
                // own message.
                return new EstadoAccesoApp
                {
                    TieneAcceso = false,
                    RequierePago = true,
                    Mensaje = telemetriaResultado.Mensaje
                };
            }
        }

        var infoToken = await _tokenLocalService.ValidarTokenLocalAsync();

        // Keeps a 12-hour margin. A valid token with 13 hours left is accepted offline; one with
        // 12 or fewer, or an expired one, goes on to renewal.
        if (infoToken.EsValido && infoToken.HorasRestantes > 12)
        {
            return new EstadoAccesoApp { TieneAcceso = true, InfoToken = infoToken };
        }

        // Registration is demanded only when no token string exists. A present but expired or
        // unreadable-date token still tries renewal.
        if (string.IsNullOrEmpty(infoToken.Token))
        {
            return new EstadoAccesoApp
            {
                TieneAcceso = false,
                RequiereRegistro = true,
                Mensaje = "Bienvenido a OBBETIX. Inicie sesión o cree una cuenta para activar su mes de prueba gratuito."
            };
        }

        // The MAC address is sent together with the current token in the renewal request.
        var mac = _macAddressService.ObtenerDireccionMAC();
        
        try
        {
            var response = await _httpClient.PostAsJsonAsync("/licencias/renovar-token", new 
            { 
                tokenActual = infoToken.Token, 
                macAddress = mac 
            });

            if (response.IsSuccessStatusCode)
            {
                // If "token" is missing, GetProperty throws, and the catch below handles it like a
                // lost connection.
                var result = await response.Content.ReadFromJsonAsync<JsonElement>();
                var newToken = result.GetProperty("token").GetString();
                
                if (!string.IsNullOrEmpty(newToken))
                {
                    // ValidarTokenLocalAsync reads from storage rather than taking a parameter, so
                    // the save must come first.
                    await _tokenLocalService.GuardarTokenAsync(newToken);
                    var refreshedInfo = await _tokenLocalService.ValidarTokenLocalAsync();
                    return new EstadoAccesoApp { TieneAcceso = true, InfoToken = refreshedInfo };
                }
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.PaymentRequired)
            {
                // HTTP 402 is the only status mapped to an expired trial or subscription.
                return new EstadoAccesoApp
                {
                    TieneAcceso = false,
                    RequierePago = true,
                    InfoToken = infoToken,
                    Mensaje = "Su periodo de prueba o suscripción ha vencido. Regularice su mensualidad para continuar."
                };
            }
        }
        catch
        {
            // Any exception lands here: network failure, timeout or unexpected JSON. Access
            // continues only if the token has not expired yet, meaning it has 12 hours or fewer
            // left.
            if (infoToken.EsValido)
            {
                return new EstadoAccesoApp
                {
                    TieneAcceso = true,
                    InfoToken = infoToken,
                    Mensaje = "Modo Offline (Token vigente)."
                };
            }
            else
            {
                return new EstadoAccesoApp
                {
                    TieneAcceso = false,
                    SinConexionYTokenExpirado = true,
                    InfoToken = infoToken,
                    Mensaje = "Su licencia ha expirado. Por favor conéctese a internet para validar o renovar su suscripción."
                };
            }
        }

        // Reached on a non-success status other than 402, or on a success whose token is empty.
        return new EstadoAccesoApp 
        { 
            TieneAcceso = false, 
            RequierePago = true, 
            InfoToken = infoToken,
            Mensaje = "No fue posible verificar su licencia."
        };
    }

    /// <summary>
    /// Sends the credentials plus MAC address. Any non-success status produces the same generic
    /// message.
    /// </summary>
    public async Task<EstadoAccesoApp> IniciarSesionAsync(string email, string password)
    {
        var mac = _macAddressService.ObtenerDireccionMAC();
        try
        {
            var response = await _httpClient.PostAsJsonAsync("/usuarios/login", new
            {
                Email = email,
                Password = password,
                MacAddress = mac
            });

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<JsonElement>();
                var token = result.GetProperty("token").GetString();
                if (!string.IsNullOrEmpty(token))
                {
                    await _tokenLocalService.GuardarTokenAsync(token);
                    var infoToken = await _tokenLocalService.ValidarTokenLocalAsync();
                    return new EstadoAccesoApp { TieneAcceso = true, InfoToken = infoToken };
                }
            }
            else
            {
                // The error body is read and discarded; the message does not depend on it.
                await response.Content.ReadAsStringAsync();
                return new EstadoAccesoApp { TieneAcceso = false, Mensaje = "Credenciales incorrectas o equipo no autorizado." };
            }
        }
        catch (Exception ex)
        {
            return new EstadoAccesoApp { TieneAcceso = false, Mensaje = "Error de conexión con el servidor: " + ex.Message };
        }

        // Reached only when the server answers success but returns an empty token.
        return new EstadoAccesoApp { TieneAcceso = false, Mensaje = "Error desconocido." };
    }

    /// <summary>
    /// Like login, but also sends host name, OS and app version. On failure, the raw server
    /// response body is appended to the message.
    /// </summary>
    public async Task<EstadoAccesoApp> RegistrarCuentaAsync(string email, string password, string nombreNegocio)
    {
        var mac = _macAddressService.ObtenerDireccionMAC();
        var hostPc = _macAddressService.ObtenerNombrePC();
        var sistemaOperativo = _macAddressService.ObtenerSistemaOperativo();

        try
        {
            var response = await _httpClient.PostAsJsonAsync("/usuarios/registro", new
            {
                Email = email,
                Password = password,
                NombreNegocio = nombreNegocio,
                MacAddress = mac,
                HostPc = hostPc,
                SistemaOperativo = sistemaOperativo,
                VersionApp = ObtenerVersionApp()
            });

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<JsonElement>();
                var token = result.GetProperty("token").GetString();
                if (!string.IsNullOrEmpty(token))
                {
                    await _tokenLocalService.GuardarTokenAsync(token);
                    var infoToken = await _tokenLocalService.ValidarTokenLocalAsync();
                    return new EstadoAccesoApp { 
                        TieneAcceso = true, 
                        InfoToken = infoToken, 
                        Mensaje = "¡Cuenta creada exitosamente! Su mes de prueba gratuito ha comenzado." 
                    };
                }
            }
            else
            {
                var error = await response.Content.ReadAsStringAsync();
                return new EstadoAccesoApp { TieneAcceso = false, Mensaje = "Error al registrar: " + error };
            }
        }
        catch (Exception ex)
        {
            return new EstadoAccesoApp { TieneAcceso = false, Mensaje = "No se pudo conectar con el servidor: " + ex.Message };
        }

        return new EstadoAccesoApp { TieneAcceso = false, Mensaje = "Error inesperado." };
    }

    /// <summary>
    /// Any failure, including network errors or bad JSON, yields an empty list, the same as when no
    /// plans exist.
    /// </summary>
    public async Task<List<PlanInfoItem>> ObtenerPlanesActivosAsync()
    {
        try
        {
            var planes = await _httpClient.GetFromJsonAsync<List<PlanInfoItem>>("/planes/activos");
            return planes ?? new List<PlanInfoItem>();
        }
        catch
        {
            return new List<PlanInfoItem>();
        }
    }

    /// <summary>
    /// Returns null when there is no stored token, on a non-success status, on a missing
    /// "checkoutUrl", or on any exception. The stored token goes in as a Bearer header.
    /// </summary>
    public async Task<string?> CrearCheckoutSessionUrlAsync(Guid planId)
    {
        var token = await _tokenLocalService.ObtenerTokenAsync();
        if (string.IsNullOrEmpty(token)) return null;

        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/pagos/crear-checkout");
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            // Fixed success and cancel return pages are sent with the chosen plan.
            request.Content = JsonContent.Create(new { PlanId = planId, SuccessUrl = "https://pos-portal.example/pago-exitoso", CancelUrl = "https://pos-portal.example/pago-cancelado" });

            var response = await _httpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<JsonElement>();
                return result.GetProperty("checkoutUrl").GetString();
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Same flow as checkout, for the billing portal link, returning "portalUrl".
    /// </summary>
    public async Task<string?> CrearPortalSessionUrlAsync()
    {
        var token = await _tokenLocalService.ObtenerTokenAsync();
        if (string.IsNullOrEmpty(token)) return null;

        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/pagos/portal");
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            request.Content = JsonContent.Create(new { ReturnUrl = "https://pos-portal.example/portal-retorno" });

            var response = await _httpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<JsonElement>();
                return result.GetProperty("portalUrl").GetString();
            }
        }
        catch { }
        return null;
    }

    private static string ObtenerVersionApp()
    {
        try
        {
            var updateManager = new UpdateManager("https://localhost");
            if (updateManager.IsInstalled && updateManager.CurrentVersion != null)
            {
                return updateManager.CurrentVersion.ToString();
            }
        }
        catch { }

        try
        {
            var version = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;
            if (!string.IsNullOrWhiteSpace(version)) return version;
        }
        catch { }
        return typeof(LicenciaClientService).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
    }
}
