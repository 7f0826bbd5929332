/*
 * Holds the licensing state of one system as read-only flags, versions and linked-account details,
 * and raises OnLicenciaStateChanged so consumers can read them again. InicializarAsync takes the
 * slug and the app version, which defaults to 1.0.0.
 */
namespace ZenvaRa.Licensing.Servicios;

public interface ILicenciaStateService
{
    bool EsValida { get; }
    bool EsIlimitada { get; }
    bool EsSoloLectura { get; }
    bool RequiereUpgrade { get; }
    string? VersionAutorizada { get; }
    string? VersionInstalada { get; }
    bool EnPeriodoGraciaSilencioso { get; }
    int DiasRestantesVisibles { get; }
    bool RequiereVinculacionObligatoria { get; }
    bool TieneCuentaVinculada { get; }
    string? EmailCuentaVinculada { get; }
    string EstadoVisual { get; }
    string MensajeEstado { get; }
    string? SistemaSlug { get; }
    string? VersionApp { get; }

    event Action? OnLicenciaStateChanged;

    Task InicializarAsync(string sistemaSlug, string versionApp = "1.0.0");
    Task<bool> RecargarYaPagueAsync();
    /// <summary>
    /// Linking by credentials or Google, and unlinking, each return a success flag paired with a
    /// message.
    /// </summary>
    Task<(bool exito, string mensaje)> VincularCuentaCredencialesAsync(string email, string password);
    Task<(bool exito, string mensaje)> VincularCuentaGoogleAsync(string? apiUrl = null);
    Task<(bool exito, string mensaje)> DesvincularCuentaAsync();
    Task AbrirPasarelaPagosWebAsync(string? portalWebUrl = null);
    void EnsureWritable();

    /// <summary>
    /// Superuser sessions are opened and closed through methods that take no arguments.
    /// </summary>
    bool EsSuperusuarioAutenticado { get; }
    void AutenticarSuperusuario();
    void CerrarSesionSuperusuario();
}
