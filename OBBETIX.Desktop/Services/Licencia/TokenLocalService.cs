/*
 * Persists the licence JWT as plain text under local app data and turns it into InfoTokenLocal by
 * decoding its claims with JwtSecurityTokenHandler. Reads prefer a second, shared token file in
 * another folder and fall back to this app's own file. Writes and deletes touch only the app's own
 * file. Validity is decided only by comparing the resolved expiry with the current UTC time.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace OBBETIX.Desktop.Services.Licencia;

public class TokenLocalService : ITokenLocalService
{
    private static readonly string DirectiorioAppData = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
        "ObbetixPOS_Data");

    /// <summary>
    /// The app's own token file; it is the only file GuardarTokenAsync and EliminarTokenAsync
    /// touch.
    /// </summary>
    private static readonly string ArchivoToken = Path.Combine(DirectiorioAppData, "lic_token.dat");

    /// <summary>
    /// Shared token file, checked before the app's own file on every read.
    /// </summary>
    private static readonly string ArchivoTokenZenvaRa = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZenvaRa",
        "obbetix",
        "license_token.dat");

    public async Task GuardarTokenAsync(string token)
    {
        if (!Directory.Exists(DirectiorioAppData))
        {
            Directory.CreateDirectory(DirectiorioAppData);
        }
        // The token is trimmed so a trailing newline cannot make CanReadToken reject it later.
        await File.WriteAllTextAsync(ArchivoToken, token.Trim());
    }

    /// <summary>
    /// The shared file wins whenever it holds non-whitespace text. An empty or whitespace-only file
    /// counts as absent.
    /// </summary>
    public async Task<string?> ObtenerTokenAsync()
    {
        if (File.Exists(ArchivoTokenZenvaRa))
        {
            var sharedToken = await File.ReadAllTextAsync(ArchivoTokenZenvaRa);
            if (!string.IsNullOrWhiteSpace(sharedToken))
            {
                return sharedToken.Trim();
            }
        }

        if (!File.Exists(ArchivoToken)) return null;
        var token = await File.ReadAllTextAsync(ArchivoToken);
        return string.IsNullOrWhiteSpace(token) ? null : token.Trim();
    }

    public async Task<InfoTokenLocal> ValidarTokenLocalAsync()
    {
        var token = await ObtenerTokenAsync();
        if (string.IsNullOrEmpty(token))
        {
            return new InfoTokenLocal { EsValido = false };
        }

        var handler = new JwtSecurityTokenHandler();
        if (!handler.CanReadToken(token))
        {
            return new InfoTokenLocal { EsValido = false };
        }

        try
        {
            var jwt = handler.ReadJwtToken(token);
            // Each field accepts either the long schema claim type or the short JWT name; the
            // first match wins.
            var userId = jwt.Claims.FirstOrDefault(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value 
                      ?? jwt.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
            
            var email = jwt.Claims.FirstOrDefault(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")?.Value 
                     ?? jwt.Claims.FirstOrDefault(c => c.Type == "email")?.Value;

            var mac = jwt.Claims.FirstOrDefault(c => c.Type == "mac")?.Value 
                   ?? jwt.Claims.FirstOrDefault(c => c.Type == "hwid")?.Value;

            var lic = jwt.Claims.FirstOrDefault(c => c.Type == "lic")?.Value;
            var plan = jwt.Claims.FirstOrDefault(c => c.Type == "plan")?.Value;
            var negocio = jwt.Claims.FirstOrDefault(c => c.Type == "negocio")?.Value;
            var expClaim = jwt.Claims.FirstOrDefault(c => c.Type == "fecha_expiracion")?.Value;

            // A parseable "fecha_expiracion" claim overrides the standard exp claim. RoundtripKind
            // keeps a trailing Z as UTC. An unparseable value leaves ValidTo in place.
            DateTime expDate = jwt.ValidTo;
            if (!string.IsNullOrWhiteSpace(expClaim) && DateTime.TryParse(expClaim, null, System.Globalization.DateTimeStyles.RoundtripKind, out var parsedExp))
            {
                expDate = parsedExp;
            }

            var now = DateTime.UtcNow;
            // Strictly greater: a token expiring exactly now is invalid.
            var isValid = expDate > now;

            return new InfoTokenLocal
            {
                EsValido = isValid,
                Token = token,
                UsuarioId = userId,
                Email = email,
                NombreNegocio = negocio,
                DireccionMAC = mac,
                EstadoLicencia = lic,
                PlanNombre = plan,
                FechaExpiracion = expDate
            };
        }
        catch
        {
            // Token is left null here, so VerificarAccesoInicialAsync treats an undecodable token
            // like no token and asks for registration.
            return new InfoTokenLocal { EsValido = false };
        }
    }

    /// <summary>
    /// Deletes only the app's own file. A shared token, if present, is still returned by
    /// ObtenerTokenAsync afterwards.
    /// </summary>
    public Task EliminarTokenAsync()
    {
        if (File.Exists(ArchivoToken))
        {
            File.Delete(ArchivoToken);
        }
        return Task.CompletedTask;
    }
}
