/*
 * Records a general deduction for one employee from a dialog. On startup it loads the base
 * currency's code and symbol, keeping USD and $ if the lookup fails or returns null. On submit it
 * registers the deduction and then, when a period is given, recalculates that period. It then
 * reports success and closes the dialog with Ok(true); any error from registering is shown as a
 * message instead.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;

namespace ZenvaRa.Nomina.UI.Components;

public partial class ModalDescuentoEmpleado : ComponentBase
{
    [Inject] private IConversorMoneda ConversorMoneda { get; set; } = null!;
    [Inject] private INominaService NominaService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    [Parameter] public long IdEmpleado { get; set; }
    [Parameter] public string NombreEmpleado { get; set; } = string.Empty;
    [Parameter] public long? IdPeriodo { get; set; }

    private MudForm _form = null!;

    /// <summary>
    /// The form opens pre-filled with this reason, 10 as the amount and today's date.
    /// </summary>
    private string _motivoSeleccionado = "Faltante en caja o cobranza";
    private decimal _monto = 10m;
    private DateTime? _fecha = DateTime.Today;
    private string _detalle = "";

    private bool _isValid = false;
    private bool _isSaving = false;
    private string _monedaBaseCodigo = "USD";
    private string _simboloMonedaBase = "$";

    protected override async Task OnInitializedAsync()
    {
        try
        {
            Divisa? monedaBase = await ConversorMoneda.ObtenerMonedaBaseAsync();
            if (monedaBase is not null)
            {
                _monedaBaseCodigo = monedaBase.Codigo;
                _simboloMonedaBase = monedaBase.Simbolo;
            }
        }
        catch
        {
        }
    }

    private void Cancel() => MudDialog?.Cancel();

    private async Task SubmitAsync()
    {
        // Nothing is saved when the form is invalid or the amount is zero or negative.
        if (!_isValid || _monto <= 0m) return;

        _isSaving = true;
        try
        {
            // With an empty detail the notes are just the reason; with detail "turno tarde" they
            // become "Faltante en caja o cobranza: turno tarde".
            string notas = string.IsNullOrWhiteSpace(_detalle) ? _motivoSeleccionado : $"{_motivoSeleccionado}: {_detalle}";

            var request = new RegistrarNovedadRequest(
                IdEmpleado,
                IdPeriodo,
                TipoNovedadNomina.DescuentoGeneral,
                1m,
                _monto,
                notas
            );

            await NominaService.RegistrarNovedadAsync(request);

            if (IdPeriodo.HasValue)
            {
                // A failed recalculation is ignored, because the deduction is already registered
                // and still counts as saved.
                try
                {
                    await NominaService.RecalcularPeriodoAsync(IdPeriodo.Value);
                }
                catch
                {
                }
            }

            Snackbar.Add($"Descuento de {_simboloMonedaBase}{_monto:N2} {_monedaBaseCodigo} registrado para {NombreEmpleado}.", Severity.Success);
            MudDialog?.Close(DialogResult.Ok(true));
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on both success and error, so the saving flag is always cleared.
            _isSaving = false;
        }
    }
}
