/*
 * Stores a license JWT as a text file under the user's local application data folder, one folder
 * per app name, and reads it back to build an InfoTokenLocal from its claims without any network
 * call. Saving, reading and validating share one path builder, so a token written under one app
 * name is found only under that same name. Validity is judged from the expiry time alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;

namespace ZenvaRa.Licensing.Tokens;

/// <summary>
/// Información extraída y validada del token JWT entregado por el ZenvaRa.
/// </summary>
public class InfoTokenLocal
{
    public bool EsValido { get; set; }
    public string? Token { get; set; }
    public string? UsuarioId { get; set; }
    public string? Email { get; set; }
    public string? Plan { get; set; }
    public DateTime? FechaExpiracion { get; set; }
    public double HorasRestantes { get; set; }
    public string? HardwareId { get; set; }
    public string? Error { get; set; }
}

/// <summary>
/// Implementación para persistir el token JWT localmente en el AppData del usuario.
/// Permite operación 100% offline tras la primera validación exitosa.
/// </summary>
public class TokenLocalService : ITokenLocalService
{
    /// <summary>
    /// Builds LocalApplicationData/ZenvaRa/{appName}/license_token.dat and creates the folder if it
    /// is missing, so even a read creates the directory.
    /// </summary>
    private static string GetTokenFilePath(string appName)
    {
        string localAppDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenvaRa", appName);
        if (!Directory.Exists(localAppDataDir))
        {
            Directory.CreateDirectory(localAppDataDir);
        }
        return Path.Combine(localAppDataDir, "license_token.dat");
    }

    public async Task GuardarTokenAsync(string token, string appName = "ZenvaRa_Apps")
    {
        string path = GetTokenFilePath(appName);
        await File.WriteAllTextAsync(path, token.Trim());
    }

    public async Task<string?> ObtenerTokenAsync(string appName = "ZenvaRa_Apps")
    {
        string path = GetTokenFilePath(appName);
        if (!File.Exists(path))
        {
            return null;
        }
        string content = await File.ReadAllTextAsync(path);
        // Content that is only whitespace is treated like a missing file and yields null.
        return string.IsNullOrWhiteSpace(content) ? null : content.Trim();
    }

    public async Task<InfoTokenLocal> ValidarTokenLocalAsync(string appName = "ZenvaRa_Apps")
    {
        // File access errors from this read happen outside the try block below and propagate to
        // the caller.
        string? token = await ObtenerTokenAsync(appName);
        if (string.IsNullOrEmpty(token))
        {
            return new InfoTokenLocal { EsValido = false, Error = "No hay token de licencia almacenado en este equipo." };
        }

        var handler = new JwtSecurityTokenHandler();
        if (!handler.CanReadToken(token))
        {
            return new InfoTokenLocal { EsValido = false, Error = "Formato de token de licencia inválido." };
        }

        try
        {
            JwtSecurityToken jwt = handler.ReadJwtToken(token);

            // Extraer Claims
            string? userId = jwt.Claims.FirstOrDefault(c => 
                c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier"
            )?.Value ?? jwt.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;

            string? email = jwt.Claims.FirstOrDefault(c => 
                c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress"
            )?.Value ?? jwt.Claims.FirstOrDefault(c => c.Type == "email")?.Value;

            string? plan = jwt.Claims.FirstOrDefault(c => c.Type == "plan")?.Value ?? jwt.Claims.FirstOrDefault(c => c.Type == "role")?.Value;
            string? hardwareId = jwt.Claims.FirstOrDefault(c => c.Type == "hwid")?.Value ?? jwt.Claims.FirstOrDefault(c => c.Type == "mac")?.Value;
            string? fechaExpStr = jwt.Claims.FirstOrDefault(c => c.Type == "fecha_expiracion")?.Value;

            // A parseable fecha_expiracion claim overrides the standard expiry; RoundtripKind
            // keeps a trailing Z or offset so the value stays comparable with UtcNow.
            DateTime expiracionUTC = jwt.ValidTo;
            if (!string.IsNullOrWhiteSpace(fechaExpStr) && DateTime.TryParse(fechaExpStr, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime parsed))
            {
                expiracionUTC = parsed;
            }

            // Example: an expiry 30 minutes ahead gives 0.5 hours and a valid result, while
            // exactly zero or any negative value marks the token expired.
            double horasRestantes = (expiracionUTC - DateTime.UtcNow).TotalHours;
            bool expirado = horasRestantes <= 0;

            return new InfoTokenLocal
            {
                EsValido = !expirado,
                Token = token,
                UsuarioId = userId,
                Email = email,
                Plan = plan,
                HardwareId = hardwareId,
                FechaExpiracion = expiracionUTC,
                HorasRestantes = horasRestantes,
                Error = expirado ? "La licencia ha expirado. Por favor conéctese a internet para renovarla." : null
            };
        }
        catch (Exception ex)
        {
            // Any failure while reading claims becomes an invalid result carrying the exception
            // message, not a thrown exception.
            return new InfoTokenLocal { EsValido = false, Error = "Error al procesar el token: " + ex.Message };
        }
    }
}
