/*
 * Code-behind for a dialog that manages the terminal's membership: link an account with email and
 * password, unlink, move the seat from another machine, or open the payment portal. The three
 * account actions go through EjecutarAsync. EjecutarAsync marks the dialog busy, clears the error
 * and runs the action. On success it shows a message and closes the dialog. Otherwise it keeps the
 * dialog open with the returned or thrown message. Opening the portal only adds an info notice and
 * leaves the dialog open.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Licensing.Servicios;

namespace ZenvaRa.UI.Shared.Components.Licensing;

/// <summary>
/// Estado de la membresía de la terminal: vincular o desvincular la cuenta ZenvaRa, transferir el asiento
/// desde otro equipo y abrir el portal de pagos. Se cierra con Ok(true) tras un cambio.
/// </summary>
public partial class ZenvaRaMembershipModal
{
    [CascadingParameter] public IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private ILicenciaStateService LicenciaState { get; set; } = default!;
    [Inject] private ITelemetriaClienteService TelemetriaService { get; set; } = default!;

    [Parameter] public string SistemaSlug { get; set; } = "obbetix";
    [Parameter] public string SistemaNombre { get; set; } = "Sistema ZenvaRa";
    [Parameter] public string VersionApp { get; set; } = "1.0.0";
    [Parameter] public string? ZenvaRaWebUrl { get; set; }

    private string _email = string.Empty;
    private string _password = string.Empty;
    private string? _error;
    private bool _procesando;

    /// <summary>
    /// True while an action runs or while either field is blank, for the actions that need
    /// credentials.
    /// </summary>
    private bool SinCredenciales => _procesando || string.IsNullOrWhiteSpace(_email) || string.IsNullOrWhiteSpace(_password);

    private Task VincularAsync() => EjecutarAsync(() => LicenciaState.VincularCuentaCredencialesAsync(_email.Trim(), _password));

    private Task DesvincularAsync() => EjecutarAsync(() => LicenciaState.DesvincularCuentaAsync());

    private Task TransferirAsientoAsync() => EjecutarAsync(async () =>
    {
        // Moving the seat uses the same email and password. On failure the service's message is
        // returned unchanged and no link is attempted.
        var resultado = await TelemetriaService.MigrarTerminalAsync(SistemaSlug, _email.Trim(), _password);
        if (!resultado.Exito)
        {
            return (false, resultado.Mensaje);
        }

        // El asiento ya es de este equipo: se vincula la cuenta y se recarga el estado de la licencia.
        return await LicenciaState.VincularCuentaCredencialesAsync(_email.Trim(), _password);
    });

    private async Task RenovarAsync()
    {
        await LicenciaState.AbrirPasarelaPagosWebAsync(ZenvaRaWebUrl);
        Snackbar.Add("Se abrió el portal de pagos de ZenvaRa en su navegador.", Severity.Info);
    }

    private async Task EjecutarAsync(Func<Task<(bool exito, string mensaje)>> accion)
    {
        _procesando = true;
        _error = null;
        // Rendering before the await makes the busy state and the cleared error visible while the
        // action runs.
        StateHasChanged();

        try
        {
            var (exito, mensaje) = await accion();
            if (exito)
            {
                Snackbar.Add(string.IsNullOrWhiteSpace(mensaje) ? "Operación completada." : mensaje, Severity.Success);
                // The dialog returns right after closing, and the finally block still resets
                // _procesando.
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }

            // A blank failure message is replaced with a generic text so the dialog always shows
            // something.
            _error = string.IsNullOrWhiteSpace(mensaje) ? "La operación no pudo completarse." : mensaje;
        }
        catch (Exception ex)
        {
            // Exceptions are not rethrown. Their message becomes the visible error and the dialog
            // stays open.
            _error = ex.Message;
        }
        finally
        {
            _procesando = false;
        }
    }
}
