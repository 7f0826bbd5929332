/*
 * Code-behind for the account-linking dialog. Both link buttons go through VincularAsync, which
 * marks the dialog busy, clears the error and runs the chosen call. On success it shows a message
 * and closes with Ok(true). Otherwise it stays open with the error. Cancelar closes it as
 * cancelled.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Licensing.Servicios;
using ZenvaRa.Networking.Models;

namespace ZenvaRa.UI.Shared.Components.Licensing;

/// <summary>
/// Vincula la terminal con una cuenta ZenvaRa (correo y contraseña, o Google). Se cierra con Ok(true) solo si la vinculación tuvo éxito.
/// </summary>
public partial class ZenvaRaVinculacionModal
{
    [CascadingParameter] public IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private ILicenciaStateService LicenciaState { get; set; } = default!;
    [Inject] private EntornoConfig Entorno { get; set; } = default!;

    private string _email = string.Empty;
    private string _password = string.Empty;
    private string? _error;
    private bool _procesando;

    private Task VincularConCredencialesAsync() =>
        VincularAsync(() => LicenciaState.VincularCuentaCredencialesAsync(_email.Trim(), _password));

    private Task VincularConGoogleAsync() =>
        VincularAsync(() => LicenciaState.VincularCuentaGoogleAsync(string.IsNullOrWhiteSpace(Entorno.ApiBaseUrl) ? null : Entorno.ApiBaseUrl));

    private async Task VincularAsync(Func<Task<(bool exito, string mensaje)>> vincular)
    {
        _procesando = true;
        _error = null;
        // Rendering before the await shows the busy state and hides any earlier error while the
        // call runs.
        StateHasChanged();

        try
        {
            var (exito, mensaje) = await vincular();
            if (exito)
            {
                Snackbar.Add(string.IsNullOrWhiteSpace(mensaje) ? "Cuenta vinculada correctamente." : mensaje, Severity.Success);
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }

            // A failed result shows its message unchanged, even when blank, while exceptions get a
            // fixed prefix.
            _error = mensaje;
        }
        catch (Exception ex)
        {
            _error = "No se pudo vincular la cuenta: " + ex.Message;
        }
        finally
        {
            // Runs on every path, including after closing on success, so the buttons are never
            // left disabled.
            _procesando = false;
        }
    }

    private void Cancelar() => MudDialog.Cancel();
}
