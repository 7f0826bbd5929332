/*
 * Holds a cloud session as a JWT persisted in a file under the user's local application data
 * folder. InitializeAsync restores that token at startup. LoginAsync (email and password POST) and
 * LoginConGoogleLoopbackAsync (system browser plus a one-shot local HTTP receiver) both finish in
 * GuardarSesionAsync. That method writes the file, fills JwtToken, UserEmail and UserName from the
 * token's claims, and raises AuthStateChanged. LogoutAsync deletes the file, clears the same
 * properties and raises the event as well. Expiry and claims are read by decoding the token
 * locally with JwtSecurityTokenHandler.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;

namespace ZenvaRa.Licensing.Servicios;

/// <summary>
/// Implementación del servicio de autenticación Cloud para los clientes finales (usuarios administrativos de pago).
/// Mantiene un almacenamiento local de la sesión (sin interceptores de API interna).
/// </summary>
public class ZenvaRaCloudAuthService : IZenvaRaCloudAuthService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IExternalBrowserLauncher _browserLauncher;

    /// <summary>
    /// Evaluated on every read, so a stored token that passes its expiry turns this false even
    /// though JwtToken stays set until LogoutAsync.
    /// </summary>
    public bool IsAuthenticated => !string.IsNullOrWhiteSpace(JwtToken) && !EstaExpirado(JwtToken);

    public string? JwtToken { get; private set; }

    public string? UserEmail { get; private set; }

    public string? UserName { get; private set; }

    public event Action? AuthStateChanged;

    public ZenvaRaCloudAuthService(IHttpClientFactory httpClientFactory, IExternalBrowserLauncher browserLauncher)
    {
        _httpClientFactory = httpClientFactory;
        _browserLauncher = browserLauncher;
    }

    /// <summary>
    /// Creates the folder as a side effect of each call, so callers can write the file without
    /// checking; the result ends in ZenvaRa/CloudAuth/cloud_session.dat.
    /// </summary>
    private static string GetAuthFilePath()
    {
        string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenvaRa", "CloudAuth");
        if (!Directory.Exists(dataDir))
        {
            Directory.CreateDirectory(dataDir);
        }
        return Path.Combine(dataDir, "cloud_session.dat");
    }

    /// <summary>
    /// Falls back to the unnamed client if creating the named one throws; request paths elsewhere
    /// are relative, so they depend on a BaseAddress set on the client.
    /// </summary>
    private HttpClient CrearCliente()
    {
        try { return _httpClientFactory.CreateClient("ZenvaRaApiClient"); }
        catch { return _httpClientFactory.CreateClient(); }
    }

    /// <summary>
    /// Every failure path (no file, blank or expired token, any exception) goes through
    /// LogoutAsync, so subscribers get AuthStateChanged whatever the outcome.
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            string file = GetAuthFilePath();
            if (!File.Exists(file))
            {
                await LogoutAsync();
                return;
            }

            string storedToken = (await File.ReadAllTextAsync(file))?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(storedToken) || EstaExpirado(storedToken))
            {
                await LogoutAsync();
                return;
            }

            JwtToken = storedToken;
            // Tries the short claim name first, then the long XML-schema claim type; matching is
            // case-insensitive inside ExtraerClaim.
            UserEmail = ExtraerClaim(storedToken, "email") ?? ExtraerClaim(storedToken, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress");
            // With neither name claim present, the email doubles as the display name.
            UserName = ExtraerClaim(storedToken, "name") ?? ExtraerClaim(storedToken, "given_name") ?? UserEmail;
            
            AuthStateChanged?.Invoke();
        }
        catch
        {
            await LogoutAsync();
        }
    }

    /// <summary>
    /// On success the message element is null; validation failures return before any network call.
    /// </summary>
    public async Task<(bool exito, string mensaje)> LoginAsync(string email, string password)
    {
        if (string.IsNullOrWhiteSpace(email)) return (false, "Por favor ingresa tu correo electrónico.");
        if (string.IsNullOrWhiteSpace(password)) return (false, "Por favor ingresa tu contraseña.");

        try
        {
            using var client = CrearCliente();
            var payload = new { email = email.Trim(), password };

            // With the unnamed fallback client and no BaseAddress, this relative URI throws, and
            // the catch turns it into a connection error message.
            var response = await client.PostAsJsonAsync("/usuarios/Login", payload);

            if (!response.IsSuccessStatusCode)
            {
                string errorBody = await response.Content.ReadAsStringAsync();
                // Quotes around the body are trimmed, so a JSON string body "\"Credenciales
                // inválidas\"" shows as plain text; an empty body yields, e.g., "Error de
                // autenticación (Unauthorized)."
                string msg = string.IsNullOrWhiteSpace(errorBody) ? $"Error de autenticación ({response.StatusCode})." : errorBody.Trim('"');
                return (false, msg);
            }

            var jsonResponse = await response.Content.ReadFromJsonAsync<JsonElement>();
            string? token = null;
            // A non-object JSON root or a non-string token makes these calls throw, which the
            // general catch reports as a connection error.
            if (jsonResponse.TryGetProperty("token", out var tok)) token = tok.GetString();

            if (string.IsNullOrWhiteSpace(token))
                return (false, "No se recibió un token de sesión válido desde el servidor.");

            await GuardarSesionAsync(token);
            return (true, null);
        }
        catch (Exception ex)
        {
            return (false, "Error de conexión con ZenvaRa: " + ex.Message);
        }
    }

    /// <summary>
    /// Opens the system browser at the API's Google start URL, passing a local callback address. It
    /// then waits up to two minutes for the first request to that address and reads token or error
    /// from its query string.
    /// </summary>
    public async Task<(bool exito, string mensaje)> LoginConGoogleLoopbackAsync(string apiUrl)
    {
        // 1. Pedir al OS un puerto TCP libre en la interfaz de loopback
        int puertoLibre;
#pragma warning disable CA1416
        // Port 0 lets the OS pick a free port; the listener is stopped at once so HttpListener can
        // bind the same number, and if something takes it in between, Start fails and a failure
        // message is returned.
        var tempListener = new TcpListener(IPAddress.Loopback, 0);
        try
        {
            tempListener.Start();
            puertoLibre = ((IPEndPoint)tempListener.LocalEndpoint).Port;
        }
        finally
        {
            tempListener.Stop();
        }
#pragma warning restore CA1416

        // Ruta de callback única por intento: solo el navegador y el servidor la conocen
        string rutaCallback = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        string prefix = $"http://127.0.0.1:{puertoLibre}/auth/{rutaCallback}/";

        using var httpListener = new HttpListener();
        httpListener.Prefixes.Add(prefix);
        try
        {
            httpListener.Start();
        }
        catch (Exception ex)
        {
            return (false, $"No se pudo iniciar el receptor local de autenticación: {ex.Message}");
        }

        try
        {
            // 2. Construir la URL de inicio con el receptor local como callback
            string googleInitiateUrl = $"{apiUrl.TrimEnd('/')}/usuarios/google-initiate?callbackScheme={Uri.EscapeDataString(prefix)}";

            // 3. Abrir el navegador web del sistema
            bool abierto = await _browserLauncher.OpenBrowserAsync(googleInitiateUrl);
            if (!abierto)
            {
                return (false, "No se pudo abrir el navegador web predeterminado del sistema.");
            }

            // 4. Esperar hasta 2 minutos (120 segundos) por el callback de Google
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2));
            // Accepts only the first request under the prefix; no further requests are read before
            // the listener stops.
            var contextTask = httpListener.GetContextAsync();

            // The delay only ends when cts cancels after two minutes; WhenAny returns the
            // cancelled task instead of throwing, so the identity check detects the timeout.
            var completedTask = await Task.WhenAny(contextTask, Task.Delay(Timeout.Infinite, cts.Token));
            if (completedTask != contextTask)
            {
                return (false, "El tiempo de espera para el inicio de sesión con Google expiró.");
            }

            // Already completed, so this just yields the context or rethrows the listener's
            // exception.
            var context = await contextTask;
            var query = context.Request.QueryString;

            // HttpListener decodes the query string, so these values are already URL-decoded; a
            // missing key gives null.
            string? token = query["token"];
            string? error = query["error"];

            // 5. Responder al navegador web con HTML amigable para que el usuario cierre la pestaña con seguridad
            string html = """
                <!DOCTYPE html>
                <html lang="es">
                <head>
                    <meta charset="utf-8">
                    <title>Autenticación Exitosa</title>
                    <script>
                        function cerrarVentana() {
                            try { window.open('', '_self', ''); window.close(); } catch(e) {}
                            try { window.close(); } catch(e) {}
                        }
                        cerrarVentana();
                        window.addEventListener('DOMContentLoaded', cerrarVentana);
                        window.onload = function() {
                            cerrarVentana();
                            setTimeout(cerrarVentana, 100);
                        };
                    </script>
                    <style>
                        body { font-family: system-ui, -apple-system, sans-serif; background: #0f172a; color: #94a3b8; display: flex; align-items: center; justify-content: center; height: 100vh; margin: 0; }
                        .box { text-align: center; }
                        .icon { font-size: 32px; color: #10b981; margin-bottom: 8px; }
                        p { margin: 4px 0; font-size: 14px; }
                    </style>
                </head>
                <body>
                    <div class="box">
                        <div class="icon">✓</div>
                        <p style="color: #f1f5f9; font-weight: 600;">Autenticación completada con éxito</p>
                        <p style="font-size: 12px; color: #64748b;">Esta pestaña se cerrará automáticamente. Puedes regresar a tu aplicación.</p>
                    </div>
                    <script>cerrarVentana();</script>
                </body>
                </html>
                """;

            // The page is sent before error and token are inspected, so the browser shows the same
            // page on every outcome; ContentLength64 uses the UTF-8 byte count because ✓ and
            // accented letters take several bytes.
            byte[] buffer = Encoding.UTF8.GetBytes(html);
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength64 = buffer.Length;
            context.Response.StatusCode = 200;
            await context.Response.OutputStream.WriteAsync(buffer);
            context.Response.OutputStream.Close();

            // Error is checked before token, so a callback carrying both is reported as a failure.
            if (!string.IsNullOrWhiteSpace(error))
            {
                return (false, $"Error devuelto por Google: {error}");
            }

            if (string.IsNullOrWhiteSpace(token))
            {
                return (false, "No se recibió un token de autenticación válido.");
            }

            await GuardarSesionAsync(token);
            return (true, null);
        }
        catch (OperationCanceledException)
        {
            return (false, "El inicio de sesión fue cancelado o expiró.");
        }
        catch (Exception ex)
        {
            return (false, $"Error durante la autenticación con Google: {ex.Message}");
        }
        finally
        {
            // Runs on every exit, including the early returns; stop errors are ignored and the
            // using declaration then disposes the listener.
            try { httpListener.Stop(); }
            catch { }
        }
    }

    /// <summary>
    /// The file is written first; if writing throws, the in-memory session stays as it was and the
    /// exception reaches the caller's catch.
    /// </summary>
    private async Task GuardarSesionAsync(string token)
    {
        await File.WriteAllTextAsync(GetAuthFilePath(), token.Trim());
        JwtToken = token.Trim();
        UserEmail = ExtraerClaim(token, "email") ?? ExtraerClaim(token, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress");
        UserName = ExtraerClaim(token, "name") ?? ExtraerClaim(token, "given_name") ?? UserEmail;
        AuthStateChanged?.Invoke();
    }

    /// <summary>
    /// Properties are cleared and the event raised even when deleting the file fails; the method
    /// completes synchronously.
    /// </summary>
    public async Task LogoutAsync()
    {
        try
        {
            string file = GetAuthFilePath();
            if (File.Exists(file)) File.Delete(file);
        }
        catch { }

        JwtToken = null;
        UserEmail = null;
        UserName = null;
        AuthStateChanged?.Invoke();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Any unreadable token or parse error counts as expired. The one-minute allowance keeps a
    /// token whose ValidTo was 30 seconds ago valid, while one that ended 2 minutes ago is expired.
    /// </summary>
    private static bool EstaExpirado(string token)
    {
        try
        {
            var handler = new JwtSecurityTokenHandler();
            if (!handler.CanReadToken(token)) return true;
            var jwt = handler.ReadJwtToken(token);
            return jwt.ValidTo < DateTime.UtcNow.AddMinutes(-1);
        }
        catch { return true; }
    }

    /// <summary>
    /// Returns the value of the first claim whose type matches case-insensitively, or null when the
    /// token cannot be read or lacks that claim.
    /// </summary>
    private static string? ExtraerClaim(string token, string claimType)
    {
        try
        {
            var handler = new JwtSecurityTokenHandler();
            if (!handler.CanReadToken(token)) return null;
            return handler.ReadJwtToken(token).Claims.FirstOrDefault(c => string.Equals(c.Type, claimType, StringComparison.OrdinalIgnoreCase))?.Value;
        }
        catch { return null; }
    }
}
