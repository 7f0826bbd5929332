/*
 * Exposes cloud login state, the JWT and user details. It offers email/password or Google loopback
 * login and raises AuthStateChanged.
 */
namespace ZenvaRa.Licensing.Servicios;

public interface IZenvaRaCloudAuthService
{
    bool IsAuthenticated { get; }
    string? JwtToken { get; }
    string? UserEmail { get; }
    string? UserName { get; }

    Task InitializeAsync();
    Task<(bool exito, string mensaje)> LoginAsync(string email, string password);
    Task<(bool exito, string mensaje)> LoginConGoogleLoopbackAsync(string apiUrl);
    Task LogoutAsync();
    event Action? AuthStateChanged;
}
