/*
 * Builds a request from the dialog's period, withholding type, account ids and reference, and
 * sends it to the tax service to record the accumulated withholdings payment. On success it shows
 * the returned entry id and closes the dialog with it; on any exception it shows the message and
 * stays open.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Impuestos.Shared.Ports;

namespace ZenvaRa.Impuestos.UI.Components;

public partial class ModalEnterarRetenciones : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public Guid IdEmpresa { get; set; }

    [Inject] private IImpuestosService ImpuestosService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Defaults to the first day of the current month.
    /// </summary>
    private DateTime? _periodoFecha = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    private TipoRetencionFiscal _tipoRetencion = TipoRetencionFiscal.IVA;
    private int _idPasivoRetenciones = 201;
    private int _idCuentaBanco = 101;
    private string _referencia = $"PAGO-FISCO-{DateTime.Today:yyyyMMdd}";

    private MudForm _form = null!;
    private bool _isValid;
    private bool _isSaving;

    private void Cancel() => MudDialog.Cancel();

    private async Task SubmitAsync()
    {
        // When the form is not marked valid, nothing is sent.
        if (!_isValid) return;

        _isSaving = true;
        try
        {
            var request = new EnterarRetencionesAcumuladasRequest(
                IdEmpresa: IdEmpresa,
                PeriodoFecha: _periodoFecha ?? DateTime.UtcNow,
                TipoRetencion: _tipoRetencion,
                IdCuentaPasivoRetenciones: _idPasivoRetenciones,
                IdCuentaBancariaTesoreria: _idCuentaBanco,
                ReferenciaBancaria: _referencia,
                IdUsuario: 1L
            );

            var idAsiento = await ImpuestosService.EnterarRetencionesAcumuladasAsync(request);
            Snackbar.Add($"Entero de retenciones registrado en Finanzas (Asiento #{idAsiento}).", Severity.Success);
            MudDialog.Close(DialogResult.Ok(idAsiento));
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Cleared in finally, so saving ends after both success and failure.
            _isSaving = false;
        }
    }
}
