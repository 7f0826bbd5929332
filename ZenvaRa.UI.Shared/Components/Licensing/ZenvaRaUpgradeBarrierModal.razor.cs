/*
 * Shows a modal comparing the installed and authorized version strings and offers two actions:
 * download the authorized installer or quit the process. Each version comes from its parameter,
 * then from the shared license state, then from a fixed default, and is normalized to four
 * dot-separated parts for display. The download looks up an installer URL by slug and the
 * effective authorized version, opens it in an external browser, and reports the result through a
 * snackbar. A busy flag is set around the lookup, with a re-render on each change.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Licensing.Servicios;

namespace ZenvaRa.UI.Shared.Components.Licensing;

public partial class ZenvaRaUpgradeBarrierModal : ComponentBase
{
    [CascadingParameter] public IMudDialogInstance? MudDialog { get; set; }
    [Parameter] public string VersionInstalada { get; set; } = string.Empty;
    [Parameter] public string VersionAutorizada { get; set; } = string.Empty;

    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IExternalBrowserLauncher BrowserLauncher { get; set; } = null!;
    [Inject] private IServicioActualizaciones ActualizacionesService { get; set; } = null!;
    [Inject] private ILicenciaStateService LicenciaState { get; set; } = null!;

    [Parameter] public string SistemaNombre { get; set; } = "Obbetix POS";
    [Parameter] public string Slug { get; set; } = "obbetix";

    /// <summary>
    /// A non-blank parameter wins; otherwise the license state value is used, and a fixed default
    /// applies only when both are blank.
    /// </summary>
    private string VersionInstaladaEfectiva =>
        string.IsNullOrWhiteSpace(VersionInstalada)
            ? string.IsNullOrWhiteSpace(LicenciaState.VersionInstalada) ? "2.0.0.0" : LicenciaState.VersionInstalada
            : VersionInstalada;

    private string VersionAutorizadaEfectiva =>
        string.IsNullOrWhiteSpace(VersionAutorizada)
            ? string.IsNullOrWhiteSpace(LicenciaState.VersionAutorizada) ? "1.0.0.0" : LicenciaState.VersionAutorizada
            : VersionAutorizada;

    private string VersionInstaladaFormateada => FormatearVersion4Digitos(VersionInstaladaEfectiva);
    private string VersionAutorizadaFormateada => FormatearVersion4Digitos(VersionAutorizadaEfectiva);

    private static string FormatearVersion4Digitos(string version)
    {
        if (string.IsNullOrWhiteSpace(version))
        {
            return "1.0.0.0";
        }

        string clean = version.Trim().TrimStart('v', 'V');
        int sufijoIndex = clean.IndexOf('-');
        if (sufijoIndex > 0)
        {
            clean = clean[..sufijoIndex];
        }

        string[] partes = clean.Split('.');
        string major = partes.Length > 0 && !string.IsNullOrWhiteSpace(partes[0]) ? partes[0] : "1";
        string minor = partes.Length > 1 && !string.IsNullOrWhiteSpace(partes[1]) ? partes[1] : "0";
        string build = partes.Length > 2 && !string.IsNullOrWhiteSpace(partes[2]) ? partes[2] : "0";
        string rev = partes.Length > 3 && !string.IsNullOrWhiteSpace(partes[3]) ? partes[3] : "0";

        return $"{major}.{minor}.{build}.{rev}";
    }

    private bool _descargando;

    private async Task DescargarInstaladorAutorizadoAsync()
    {
        // The flag is set and the component re-rendered before the await, so the markup can show
        // the busy state during the lookup.
        _descargando = true;
        StateHasChanged();

        try
        {
            // Buscamos específicamente el instalador EXE de la VersionAutorizada general.
            var (ok, url, mensaje) = await ActualizacionesService.ObtenerUrlInstaladorAutorizadoAsync(Slug, VersionAutorizadaEfectiva);

            // Success needs both the ok flag and a non-blank URL. Otherwise the service's message
            // is shown, or generic text if that message is blank.
            if (ok && !string.IsNullOrWhiteSpace(url))
            {
                // Abrimos el enlace de descarga seguro del instalador exacto en el navegador predeterminado
                await BrowserLauncher.OpenBrowserAsync(url);
                Snackbar.Add($"Iniciando descarga del instalador v{VersionAutorizadaFormateada} (.exe)...", MudBlazor.Severity.Success);
            }
            else
            {
                string errMsg = !string.IsNullOrWhiteSpace(mensaje)
                    ? mensaje
                    : $"No se encontró un instalador ejecutable (.exe) disponible para la versión v{VersionAutorizadaFormateada}.";
                Snackbar.Add(errMsg, MudBlazor.Severity.Error);
            }
        }
        catch (Exception ex)
        {
            // Failures from the lookup or the browser launch become an error message and are not
            // rethrown.
            Snackbar.Add($"Error al iniciar la descarga: {ex.Message}", MudBlazor.Severity.Error);
        }
        finally
        {
            // Runs on every path, so the busy state is always cleared.
            _descargando = false;
            StateHasChanged();
        }
    }

    private void CerrarAplicacion()
    {
        try
        {
            Environment.Exit(0);
        }
        catch
        {
            // Reached only if Exit throws; with no cascaded dialog this does nothing.
            MudDialog?.Cancel();
        }
    }
}
