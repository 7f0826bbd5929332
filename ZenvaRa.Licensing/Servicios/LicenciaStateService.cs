/*
 * Keeps one shared, observable view of the subscription state, which the UI reads through
 * properties and the OnLicenciaStateChanged event. InicializarAsync must run first: it stores the
 * normalized slug and version that later calls reuse, restores any cloud login, and then asks
 * telemetry for a startup verdict. ProcesarEstadoTerminal turns each verdict into the flags:
 * upgrade-required, unlimited, dated trial or membership with a 7-day silent grace, or read-only.
 * Linking and unlinking an account change the email and the superuser flag, then query the verdict
 * again so the flags stay in step.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using ZenvaRa.Licensing.AntiTamper;
using ZenvaRa.Licensing.Hardware;
using ZenvaRa.Licensing.Modelos;
using ZenvaRa.Licensing.Tokens;

namespace ZenvaRa.Licensing.Servicios;

/// <summary>
/// Implementación que gestiona el estado global actual de la licencia de suscripción para todo el framework.
/// Captura telemetría, aplica el cálculo de períodos de gracia silenciosos y avisa cambios a la interfaz de usuario.
/// </summary>
public class LicenciaStateService : ILicenciaStateService
{
    private readonly ITelemetriaClienteService _telemetriaService;
    private readonly IZenvaRaCloudAuthService _cloudAuthService;
    private readonly ITokenLocalService _tokenLocalService;
    private readonly IHardwareIdService _hardwareIdService;
    private readonly IExternalBrowserLauncher _browserLauncher;
    /// <summary>
    /// The superuser flag is held only in memory; a successful link sets it, and an unlink or an
    /// explicit logout clears it.
    /// </summary>
    private bool _esSuperusuarioAutenticado = false;
    public bool EsValida { get; private set; } = true;
    public int DiasRestantesVisibles { get; private set; } = 30;
    public string EstadoVisual { get; private set; } = "Iniciando...";
    public bool EsIlimitada { get; private set; } = false;
    public bool EsSoloLectura { get; private set; } = false;
    public bool RequiereUpgrade { get; private set; } = false;
    public string? VersionAutorizada { get; private set; }
    public string? VersionInstalada { get; private set; }
    public bool EnPeriodoGraciaSilencioso { get; private set; } = false;
    public bool RequiereVinculacionObligatoria { get; private set; } = false;
    /// <summary>
    /// This value is derived from the stored email, so anything that clears EmailCuentaVinculada
    /// also clears this flag and feeds the RequiereVinculacionObligatoria rule in read-only mode.
    /// </summary>
    public bool TieneCuentaVinculada => !string.IsNullOrWhiteSpace(this.EmailCuentaVinculada);
    public string? EmailCuentaVinculada { get; private set; } = null;
    public string? MensajeEstado { get; private set; } = null;
    
    public string SistemaSlug { get; private set; } = "obbetix";
    public string VersionApp { get; private set; } = "1.0.0";

    public event Action? OnLicenciaStateChanged;

    public LicenciaStateService(ITelemetriaClienteService telemetriaService, IZenvaRaCloudAuthService cloudAuthService, ITokenLocalService tokenLocalService, IHardwareIdService hardwareIdService, IExternalBrowserLauncher browserLauncher)
    {
        this._telemetriaService = telemetriaService;
        this._cloudAuthService = cloudAuthService;
        this._tokenLocalService = tokenLocalService;
        this._hardwareIdService = hardwareIdService;
        this._browserLauncher = browserLauncher;
        // The subscription lasts as long as this singleton, so a login completed elsewhere updates
        // the linked email; a logout does not clear the email through this handler.
        this._cloudAuthService.AuthStateChanged += this.OnCloudAuthStateChanged;
    }

    private void OnCloudAuthStateChanged()
    {
        if (this._cloudAuthService.IsAuthenticated && !string.IsNullOrWhiteSpace(this._cloudAuthService.UserEmail))
        {
            this.EmailCuentaVinculada = this._cloudAuthService.UserEmail;
            this.NotifyChanged();
        }
    }

    public async Task InicializarAsync(string sistemaSlug, string versionApp = "1.0.0")
    {
        // The slug is trimmed and lowercased so the value sent to telemetry and put into the
        // checkout URL has one form; a null slug throws here.
        this.SistemaSlug = sistemaSlug.Trim().ToLowerInvariant();
        this.VersionApp = versionApp;

        // The cloud session is restored before the verdict arrives, but ProcesarEstadoTerminal may
        // then replace or clear this email with what the verdict carries.
        await this._cloudAuthService.InitializeAsync();
        if (this._cloudAuthService.IsAuthenticated && !string.IsNullOrWhiteSpace(this._cloudAuthService.UserEmail))
        {
            this.EmailCuentaVinculada = this._cloudAuthService.UserEmail;
        }

        var resultado = await this._telemetriaService.ValidarArranqueAsync(this.SistemaSlug, this.VersionApp);
        this.ProcesarEstadoTerminal(resultado);
    }

    /// <summary>
    /// Repeats the startup query with the stored slug and version. It returns true only when the
    /// new state allows writing, so the grace period counts as success but upgrade-required and
    /// read-only do not.
    /// </summary>
    public async Task<bool> RecargarYaPagueAsync()
    {
        var resultado = await this._telemetriaService.ValidarArranqueAsync(this.SistemaSlug, this.VersionApp);
        this.ProcesarEstadoTerminal(resultado);
        return this.EsValida && !this.EsSoloLectura;
    }

    public bool EsSuperusuarioAutenticado => this._esSuperusuarioAutenticado;

    public void AutenticarSuperusuario()
    {
        this._esSuperusuarioAutenticado = true;
        this.NotifyChanged();
    }

    public void CerrarSesionSuperusuario()
    {
        this._esSuperusuarioAutenticado = false;
        this.NotifyChanged();
    }

    public async Task<(bool exito, string mensaje)> VincularCuentaCredencialesAsync(string email, string password)
    {
        var resultado = await this._telemetriaService.VincularCuentaAsync(this.SistemaSlug, email, password);
        if (resultado.Exito)
        {
            // The email reported by the server is used first; the reload below may still overwrite
            // it from the new verdict.
            this.EmailCuentaVinculada = resultado.EmailVinculado ?? email.Trim();
            // This sets the superuser flag and notifies listeners before the reload, so a
            // successful link raises two change events.
            this.AutenticarSuperusuario();
            await RecargarYaPagueAsync();
            return (true, resultado.Mensaje);
        }
        else if (resultado.RequiereMigracion)
        {
            // A migration-required result passes its message through unchanged, even if blank;
            // other failures get a default text when the message is empty.
            return (false, resultado.Mensaje);
        }
        else
        {
            return (false, string.IsNullOrWhiteSpace(resultado.Mensaje) ? "No se pudo vincular la cuenta." : resultado.Mensaje);
        }
    }

    public async Task<(bool exito, string mensaje)> VincularCuentaGoogleAsync(string? apiUrl = null)
    {
        var baseUrl = apiUrl ?? "https://api.licencias.example";
        var loginResult = await _cloudAuthService.LoginConGoogleLoopbackAsync(baseUrl);
        if (!loginResult.exito)
        {
            return (false, loginResult.mensaje);
        }

        if (string.IsNullOrWhiteSpace(_cloudAuthService.UserEmail))
        {
            return (false, "No se pudo extraer el correo electrónico de la cuenta de Google.");
        }

        this.EmailCuentaVinculada = this._cloudAuthService.UserEmail;
        this.AutenticarSuperusuario();

        // The cloud session is linked to the system only when the login produced a JWT; the reload
        // runs either way.
        if (!string.IsNullOrWhiteSpace(_cloudAuthService.JwtToken))
        {
            await _telemetriaService.VincularSesionCloudAsync(this.SistemaSlug, _cloudAuthService.JwtToken);
        }

        await RecargarYaPagueAsync();

        return (true, "¡Cuenta de Google vinculada exitosamente con ZenvaRa!");
    }

    public async Task<(bool exito, string mensaje)> DesvincularCuentaAsync()
    {
        try
        {
            // The server call comes first; whatever it returns, the local session is logged out
            // and cleared, and the server result is only passed back to the caller.
            var resultado = await this._telemetriaService.DesvincularCuentaAsync(this.SistemaSlug);
            
            await _cloudAuthService.LogoutAsync();
            this.EmailCuentaVinculada = null;
            this.CerrarSesionSuperusuario();
            
            await RecargarYaPagueAsync();
            
            return (resultado.Exito, resultado.Mensaje);
        }
        catch (Exception ex)
        {
            // Any exception in the sequence, including one from the reload, still drops the local
            // link, the unlimited flag and the superuser flag, and notifies listeners.
            this.EmailCuentaVinculada = null;
            this.EsIlimitada = false;
            this.CerrarSesionSuperusuario();
            await _cloudAuthService.LogoutAsync();
            this.NotifyChanged();
            return (false, "Error al desvincular: " + ex.Message);
        }
    }

    public async Task AbrirPasarelaPagosWebAsync(string? portalWebUrl = null)
    {
        var baseUrl = portalWebUrl ?? "https://portal.licencias.example";
        var hwid = this._hardwareIdService.ObtenerHardwareId();
        var email = this.EmailCuentaVinculada ?? string.Empty;

        // Example: a base ending in '/' loses the slash, giving
        // base/checkout?sistema=slug&hwid=...&email=, and an unlinked user sends an empty email
        // value.
        var checkoutUrl = $"{baseUrl.TrimEnd('/')}/checkout?sistema={this.SistemaSlug}&hwid={Uri.EscapeDataString(hwid)}&email={Uri.EscapeDataString(email)}";
        await this._browserLauncher.OpenBrowserAsync(checkoutUrl);
    }

    /// <summary>
    /// Throws InvalidOperationException whenever EsSoloLectura is set, so a write path can call it
    /// as a single check.
    /// </summary>
    public void EnsureWritable()
    {
        if (this.EsSoloLectura)
        {
            throw new InvalidOperationException("Operación denegada: El software se encuentra en Modo Solo Lectura debido a que el periodo de uso y gracia han concluido.");
        }
    }

    private void ProcesarEstadoTerminal(EstadoTerminalResultado estado)
    {
        // Every branch below ends by raising the change event, so listeners get exactly one
        // notification for each verdict.
        this.MensajeEstado = estado.Mensaje;

        // Either field can signal the upgrade case. It forces read-only with zero days, records
        // the authorized and installed versions, and falls back to the running app version.
        if (estado.Estado == "RequiereUpgrade" || estado.Codigo == "RequiereUpgrade")
        {
            this.EsValida = false;
            this.EsIlimitada = true;
            this.EsSoloLectura = true;
            this.RequiereUpgrade = true;
            this.VersionAutorizada = estado.VersionAutorizada;
            this.VersionInstalada = estado.VersionInstalada ?? this.VersionApp;
            this.EnPeriodoGraciaSilencioso = false;
            this.DiasRestantesVisibles = 0;
            this.RequiereVinculacionObligatoria = false;
            this.EstadoVisual = "Upgrade Requerido";
            this.NotifyChanged();
            return;
        }

        // Leaving the upgrade case clears the version fields, so values from an earlier upgrade
        // verdict do not remain.
        this.RequiereUpgrade = false;
        this.VersionAutorizada = null;
        this.VersionInstalada = null;

        // 1. Sincronizar y extraer el correo de la cuenta vinculada
        if (!string.IsNullOrWhiteSpace(estado.EmailUsuario))
        {
            this.EmailCuentaVinculada = estado.EmailUsuario;
        }
        else if (!string.IsNullOrWhiteSpace(estado.TokenOffline))
        {
            var emailExtraido = ExtraerEmailDeToken(estado.TokenOffline);
            if (!string.IsNullOrWhiteSpace(emailExtraido))
            {
                this.EmailCuentaVinculada = emailExtraido;
            }
            else
            {
                this.EmailCuentaVinculada = null;
            }
        }
        else
        {
            // With no email and no token in the verdict, the link is cleared, even if the cloud
            // session had set an email.
            this.EmailCuentaVinculada = null;
        }

        this.EsIlimitada = estado.EsIlimitada;

        // Unlimited applies only when the backend also marks the verdict valid. No dates matter
        // then, and the label depends on whether the state name is Gratis or SoftwareGratuito,
        // compared without regard to case.
        if (this.EsIlimitada && estado.EsValida)
        {
            this.EsValida = true;
            this.EsSoloLectura = false;
            this.EnPeriodoGraciaSilencioso = false;
            this.DiasRestantesVisibles = 0;
            this.RequiereVinculacionObligatoria = false;
            this.EstadoVisual = string.Equals(estado.Estado, "Gratis", StringComparison.OrdinalIgnoreCase) || string.Equals(estado.Estado, "SoftwareGratuito", StringComparison.OrdinalIgnoreCase) 
                ? "Software Gratuito" 
                : "Licencia Vitalicia";
            this.NotifyChanged();
            return;
        }

        // The end date comes from the membership expiry when a membership exists, else the trial
        // end, else today plus DiasRestantes; with none of these, the backend's EsValida decides
        // below.
        DateTime? fechaFinEfectiva = null;
        if (estado.TieneMembresia)
        {
            // Priorizamos exclusivamente la fecha de vencimiento de membresía real si está disponible (FechaFinMembresia).
            // Esto evita que se use la fecha de expiración de prueba (FechaFinPrueba) si ya hay una membresía vigente.
            if (estado.FechaVencimientoMembresia.HasValue)
            {
                fechaFinEfectiva = estado.FechaVencimientoMembresia.Value;
            }
        }

        if (fechaFinEfectiva == null)
        {
            if (estado.FechaFinPrueba.HasValue)
            {
                fechaFinEfectiva = estado.FechaFinPrueba.Value;
            }
            else if (estado.DiasRestantes > 0)
            {
                // Example: DiasRestantes 5 gives an end 5 days ahead. Because ahora is read just
                // after, the remaining span is slightly under 5 days and rounds up to 5 visible
                // days.
                fechaFinEfectiva = DateTime.UtcNow.AddDays(estado.DiasRestantes);
            }
        }

        var ahora = DateTime.UtcNow;

        if (fechaFinEfectiva.HasValue)
        {
            // Example: an end date 3 days ago falls in the 7-day grace window and stays writable
            // with zero visible days; an end date 8 days ago is past the window and becomes
            // read-only.
            var finGracia = fechaFinEfectiva.Value.AddDays(7);

            if (ahora <= fechaFinEfectiva.Value)
            {
                // Dentro del período normal de prueba o membresía vigente
                this.EsValida = true;
                this.EsSoloLectura = false;
                this.EnPeriodoGraciaSilencioso = false;
                // The ceiling counts any partial day as a full one, so 2.1 days left shows 3.
                this.DiasRestantesVisibles = Math.Max(0, (int)Math.Ceiling((fechaFinEfectiva.Value - ahora).TotalDays));
                this.RequiereVinculacionObligatoria = false;
                this.EstadoVisual = estado.TieneMembresia ? "Membresía Activa" : "Prueba Libre";
            }
            else if (ahora > fechaFinEfectiva.Value && ahora <= finGracia)
            {
                // Período de gracia silencioso de 7 días
                this.EsValida = true;
                this.EsSoloLectura = false;
                this.EnPeriodoGraciaSilencioso = true;
                this.DiasRestantesVisibles = 0;
                this.RequiereVinculacionObligatoria = false;
                this.EstadoVisual = "Renovación Pendiente";
            }
            else
            {
                // Modo Solo Lectura tras culminar la gracia
                this.EsValida = false;
                this.EsSoloLectura = true;
                this.EnPeriodoGraciaSilencioso = false;
                this.DiasRestantesVisibles = 0;
                // This relies on the email sync above having run, so read-only mode demands
                // linking only when no account is known.
                this.RequiereVinculacionObligatoria = !this.TieneCuentaVinculada;
                this.EstadoVisual = "Modo Solo Lectura";
            }
        }
        else
        {
            // Fallback de licencia normal activa del backend
            if (estado.EsValida)
            {
                this.EsValida = true;
                this.EsSoloLectura = false;
                this.EnPeriodoGraciaSilencioso = false;
                // Without dates, the backend's own day count is shown, clamped so a negative value
                // displays as 0.
                this.DiasRestantesVisibles = Math.Max(0, estado.DiasRestantes);
                this.RequiereVinculacionObligatoria = false;
                this.EstadoVisual = estado.TieneMembresia ? "Membresía Activa" : "Prueba Libre";
            }
            else
            {
                this.EsValida = false;
                this.EsSoloLectura = true;
                this.EnPeriodoGraciaSilencioso = false;
                this.DiasRestantesVisibles = 0;
                this.RequiereVinculacionObligatoria = !this.TieneCuentaVinculada;
                this.EstadoVisual = "Modo Solo Lectura";
            }
        }

        this.NotifyChanged();
    }

    /// <summary>
    /// Returns the email claim under its URI type or its short type, or null instead of throwing
    /// when the token cannot be parsed or has neither claim.
    /// </summary>
    private static string? ExtraerEmailDeToken(string token)
    {
        try
        {
            var handler = new JwtSecurityTokenHandler();
            if (!handler.CanReadToken(token)) return null;
            var jwt = handler.ReadJwtToken(token);
            return jwt.Claims.FirstOrDefault(c => 
               c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress" ||
               c.Type == "email"
            )?.Value;
        }
        catch
        {
            return null;
        }
    }

    private void NotifyChanged()
    {
        // The null-conditional invoke makes raising the event with no subscribers do nothing;
        // handlers run synchronously on the calling thread.
        this.OnLicenciaStateChanged?.Invoke();
    }
}
