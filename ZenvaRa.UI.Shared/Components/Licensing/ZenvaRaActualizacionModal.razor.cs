/*
 * Runs a dialog that downloads an update package, shows its progress and then restarts to apply
 * it. It starts in the ready-to-restart state when the supplied info says the package is already
 * downloaded. Progress arrives through both the service event and the download callback, and both
 * update the same field.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Licensing.Modelos;
using ZenvaRa.Licensing.Servicios;

namespace ZenvaRa.UI.Shared.Components.Licensing;

public partial class ZenvaRaActualizacionModal : IDisposable
{
    [CascadingParameter] public IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private ILicenciaStateService LicenciaState { get; set; } = default!;
    [Inject] private IServicioActualizaciones ActualizacionesService { get; set; } = default!;

    [Parameter] public string SistemaNombre { get; set; } = "Sistema ZenvaRa";
    [Parameter] public InfoActualizacion? Info { get; set; }

    private bool _descargando;
    private int _progreso;
    private bool _listaParaReiniciar;

    protected override void OnInitialized()
    {
        // An already downloaded package opens the dialog at 100% with the restart option instead
        // of the download step.
        if (Info?.EstadoDescarga == EstadoDescargaActualizacion.ListaParaReiniciar)
        {
            _listaParaReiniciar = true;
            _progreso = 100;
        }

        ActualizacionesService.OnProgresoDescarga += ProgresoCambiado;
    }

    private void ProgresoCambiado(int p)
    {
        _progreso = p;
        // The event may fire off the renderer's thread, so the re-render goes through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private async Task IniciarDescargaAsync()
    {
        _descargando = true;
        _progreso = 0;
        StateHasChanged();

        var resultado = await ActualizacionesService.DescargarActualizacionAsync(p =>
        {
            _progreso = p;
            InvokeAsync(StateHasChanged);
        });

        // Cleared after success or failure; only success sets the restart flag.
        _descargando = false;

        if (resultado.Success)
        {
            _listaParaReiniciar = true;
            Snackbar.Add("✓ Paquete descargado con éxito.", Severity.Success);
        }
        else
        {
            Snackbar.Add($"Error al descargar actualización: {resultado.Message}", Severity.Error);
        }

        StateHasChanged();
    }

    private void ReiniciarYAplicar()
    {
        ActualizacionesService.ReiniciarYAplicar();
    }

    private async Task AbrirPasarelaWeb()
    {
        await LicenciaState.AbrirPasarelaPagosWebAsync();
    }

    private void Cerrar() => MudDialog.Close(DialogResult.Ok(true));

    public void Dispose()
    {
        // Unsubscribing stops the service from calling into a disposed dialog.
        ActualizacionesService.OnProgresoDescarga -= ProgresoCambiado;
    }
}
