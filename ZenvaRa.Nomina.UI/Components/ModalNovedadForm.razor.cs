/*
 * Loads employees and payroll periods when the component initializes, then turns the bound fields
 * into a RegistrarNovedadRequest and sends it through the injected service. On success it shows a
 * snackbar and closes the cascaded dialog with the service's result as an Ok value. On failure it
 * shows the exception message and leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;

namespace ZenvaRa.Nomina.UI.Components;

public partial class ModalNovedadForm : ComponentBase
{
    [Inject] private INominaService NominaService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = default!;

    private MudForm _form = default!;
    private bool _isValid;
    private bool _isSaving;

    private List<EmpleadoDto> _empleados = new();
    private List<PeriodoNominaDto> _periodos = new();

    private long _idEmpleado = 0;
    /// <summary>
    /// Stays null until a period is picked, and is sent to the request as null.
    /// </summary>
    private long? _idPeriodo = null;
    private TipoNovedadNomina _tipoNovedad = TipoNovedadNomina.HorasExtraDiurnas;
    private decimal _horasODias = 5m;
    private decimal _montoCalculado = 50m;
    private string _observaciones = default!;

    protected override async Task OnInitializedAsync()
    {
        _empleados = await NominaService.ObtenerEmpleadosAsync(true);
        // Preselects the first employee. With an empty list it stays 0, so SubmitAsync refuses to
        // send.
        if (_empleados.Count > 0) _idEmpleado = _empleados[0].IdEmpleado;

        _periodos = await NominaService.ObtenerPeriodosAsync();
    }

    private void Cancel() => MudDialog.Cancel();

    private async Task SubmitAsync()
    {
        // Stops submission while the form is invalid or no employee id above zero is set.
        if (!_isValid || _idEmpleado <= 0) return;

        _isSaving = true;
        try
        {
            var request = new RegistrarNovedadRequest(_idEmpleado, _idPeriodo, _tipoNovedad, _horasODias, _montoCalculado, _observaciones);
            var resultado = await NominaService.RegistrarNovedadAsync(request);

            Snackbar.Add("Novedad registrada exitosamente.", Severity.Success);
            MudDialog.Close(DialogResult.Ok(resultado));
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs after both success and failure, so the saving flag never stays set.
            _isSaving = false;
        }
    }
}
