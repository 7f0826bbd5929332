/*
 * Runs startup once behind a loading screen, then routes to admin setup, login or home. If the
 * loading service's shared IsAppInitialized flag is already set, it only picks the destination.
 * Otherwise it initializes licensing, the user session and permissions, the barcode scanner and
 * currency state in that order, reporting progress from 15 to 100. Every navigation replaces the
 * history entry.
 */
using System;
using System.Threading.Tasks;
using OBBETIX.Desktop.Components.Common;
using OBBETIX.Desktop.Components.Layout;
using OBBETIX.Desktop.Services.Finanzas;
using OBBETIX.Desktop.Services.UI;
using OBBETIX.Desktop.Services.Hardware;
using OBBETIX.Desktop.Services.Theme;
using OBBETIX.Desktop.Services.Seguridad;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZenvaRa.Licensing.Servicios;
using Velopack;

namespace OBBETIX.Desktop.Components.Pages;

[Layout(typeof(EmptyLayout))]
[Route("/splash")]
[Route("/")]
public class Splash : ComponentBase
{
    [Inject] private IServiceProvider ServiceProvider { get; set; } = null!;
    [Inject] private IAuthorizationPermissionService AuthService { get; set; } = null!;
    [Inject] private ILicenciaStateService LicenciaState { get; set; } = null!;
    [Inject] private ILoadingService LoadingService { get; set; } = null!;
    [Inject] private IBarcodeScannerService BarcodeScannerService { get; set; } = null!;
    [Inject] private ICurrencyStateService CurrencyStateService { get; set; } = null!;
    [Inject] private IUserSessionService UserSession { get; set; } = null!;
    [Inject] private IThemeService ThemeService { get; set; } = null!;

    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Keeps the startup sequence to a single run per component instance.
    /// </summary>
    private bool _hasStarted;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AppLoadingScreen>(0);
        builder.CloseComponent();
    }

    /// <summary>
    /// The work runs after the first render, so the AppLoadingScreen is already on screen while the
    /// awaits run.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || _hasStarted)
        {
            return;
        }

        _hasStarted = true;

        // The flag is set at the end of both startup paths below, so later visits to / or /splash,
        // such as the redirect from /index, only route.
        if (LoadingService.IsAppInitialized)
        {
            if (!await UserSession.HasAnyUserAsync())
            {
                Navigation.NavigateTo("/setup-admin", forceLoad: false, replace: true);
                return;
            }

            Navigation.NavigateTo(UserSession.CurrentUser != null ? "/inicio" : "/login", forceLoad: false, replace: true);
            return;
        }

        LoadingService.Show("Verificando licencia y estado del equipo...", "OBBETIX", 15);

        // Any exception from license initialization is ignored and startup goes on.
        try
        {
            var versionEscritorio = ObtenerVersionApp();
            await LicenciaState.InicializarAsync("obbetix", versionEscritorio);
        }
        catch
        {
        }

        LoadingService.Update("Cargando perfil de usuario y permisos...", 45);
        await Task.Delay(150);

        // ¿Existe al menos un usuario? Si no → forzar crear administrador
        if (!await UserSession.HasAnyUserAsync())
        {
            // With no users, session, scanner and currency setup are skipped; only the permission
            // catalog is synced before going to admin setup.
            try
            {
                await AuthService.SincronizarCatalogoPermisosAsync();
            }
            catch
            {
            }

            LoadingService.IsAppInitialized = true;
            LoadingService.Hide();
            Navigation.NavigateTo("/setup-admin", forceLoad: false, replace: true);
            return;
        }

        // The session must be initialized before permissions so that CurrentUser is known when
        // deciding whether to reload the active session's permissions.
        await UserSession.InitializeAsync();

        try
        {
            await AuthService.SincronizarCatalogoPermisosAsync();

            if (UserSession.CurrentUser != null)
            {
                await AuthService.RecargarPermisosSesionActivaAsync();
            }
        }
        catch
        {
        }

        LoadingService.Update("Inicializando lector y hardware...", 75);
        await Task.Delay(150);
        await BarcodeScannerService.InitializeAsync();

        LoadingService.Update("Sincronizando caja y divisas...", 90);
        await Task.Delay(150);
        await CurrencyStateService.InitializeAsync();

        // Falls back to a generic greeting when no user is signed in after session initialization.
        LoadingService.Update($"¡Bienvenido {UserSession.CurrentUser?.NombreCompleto ?? "al sistema"}!", 100);
        await Task.Delay(300);

        LoadingService.IsAppInitialized = true;
        LoadingService.Hide();

        await Task.Delay(200);
        Navigation.NavigateTo(UserSession.CurrentUser != null ? "/inicio" : "/login", forceLoad: false, replace: true);
    }

    /// <summary>
    /// Tries the update manager's installed version first, then the MAUI app info version string,
    /// then the assembly version. Each source's exceptions are swallowed and the next source is
    /// tried.
    /// </summary>
    private static string ObtenerVersionApp()
    {
        try
        {
            var mgr = new UpdateManager("https://localhost");
            if (mgr.IsInstalled && mgr.CurrentVersion != null)
            {
                return mgr.CurrentVersion.ToString();
            }
        }
        catch
        {
        }

        try
        {
            var v = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;
            if (!string.IsNullOrWhiteSpace(v))
            {
                return v;
            }
        }
        catch
        {
        }

        return typeof(Splash).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
    }
}
