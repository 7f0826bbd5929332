/*
 * Shows a MudBlazor dialog that collects the data for an employee's final settlement and sends it
 * to the settlement service; the whole UI is built by hand with RenderTreeBuilder calls. On
 * initialization it loads the active employees and preselects the first. Each input writes its
 * value back to a private field through its ValueChanged callback, and MudForm keeps _isValid
 * current through IsValidChanged. Submitting packs those fields into a CalcularLiquidacionRequest,
 * shows the net amount, and closes the dialog with the result. Any exception is shown in a
 * snackbar and leaves the dialog open for another try.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;

namespace ZenvaRa.Nomina.UI.Components;

public class ModalLiquidacionForm : ComponentBase
{
    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog; Cancel and SubmitAsync use it to end the dialog,
    /// so the component is expected to be shown as a dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    private MudForm _form = null!;
    /// <summary>
    /// Starts false, so the submit button stays disabled until MudForm reports a valid state
    /// through IsValidChanged.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// True only while the service call is in flight; it disables the submit button and swaps in a
    /// spinner, which prevents a second submission.
    /// </summary>
    private bool _isSaving;

    private List<EmpleadoDto> _empleados = new();
    /// <summary>
    /// Zero means no employee is selected; SubmitAsync refuses any value of zero or less.
    /// </summary>
    private long _idEmpleado;
    /// <summary>
    /// Nullable because MudDatePicker binds DateTime?; if the user clears the date, SubmitAsync
    /// falls back to DateTime.UtcNow.
    /// </summary>
    private DateTime? _fechaEgreso = DateTime.Today;
    private MotivoSalidaEmpleado _motivoSalida = MotivoSalidaEmpleado.RenunciaVoluntaria;
    /// <summary>
    /// Both amounts start at zero, and their numeric fields set Min to 0, so they begin and stay
    /// non-negative through the UI.
    /// </summary>
    private decimal _vacacionesNoGozadas = 0m;
    private decimal _deduccionesPendientes = 0m;
    private string? _observaciones;

    [Inject] private INominaService NominaService { get; set; } = null!;
    [Inject] private ILiquidacionesService LiquidacionesService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are scoped to each render fragment, which is why every Build method
    /// restarts at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddComponentParameter(2, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddComponentParameter(1, "IsValid", _isValid);
        // The callback is created with this as receiver, so setting _isValid triggers a re-render,
        // which re-evaluates the submit button's Disabled flag.
        builder.AddComponentParameter(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => { _isValid = value; }));
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildCampos);
        // Assigns _form once MudForm is instantiated.
        builder.AddComponentReferenceCapture(4, form => _form = (MudForm)form);
        builder.CloseComponent();
    }

    private void BuildCampos(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(grid =>
        {
            AddItem(grid, 0, 12, null, BuildSelectorEmpleado);
            AddItem(grid, 1, 12, 6, BuildFechaEgreso);
            AddItem(grid, 2, 12, 6, BuildMotivoSalida);
            AddItem(grid, 3, 12, 6, BuildVacacionesNoGozadas);
            AddItem(grid, 4, 12, 6, BuildDeduccionesPendientes);
            AddItem(grid, 5, 12, null, BuildObservaciones);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The item takes the caller's sequence, while its parameters use a fixed 100–102 range. When
    /// sm is null, sequence 101 is skipped. For example, (1, 12, 6) gives a MudItem that spans the
    /// full 12 columns on extra-small screens and half the width from small screens up, while (0,
    /// 12, null) stays full width.
    /// </summary>
    private static void AddItem(RenderTreeBuilder builder, int sequence, int xs, int? sm, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(100, "xs", xs);
        if (sm.HasValue)
        {
            builder.AddComponentParameter(101, "sm", sm.Value);
        }
        builder.AddComponentParameter(102, "ChildContent", content);
        builder.CloseComponent();
    }

    private void BuildSelectorEmpleado(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<long>>(0);
        builder.AddComponentParameter(1, "Label", "Empleado a Liquidar");
        builder.AddComponentParameter(2, "Required", true);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Value", _idEmpleado);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<long>(this, value => { _idEmpleado = value; }));
        // Items are built from _empleados on every render. The first render can happen before the
        // load finishes, so the list may start empty and fill in after OnInitializedAsync
        // completes.
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var emp in _empleados)
            {
                items.OpenComponent<MudSelectItem<long>>(7);
                items.AddComponentParameter(8, "Value", emp.IdEmpleado);
                items.AddComponentParameter(9, "ChildContent", (RenderFragment)(texto =>
                {
                    // Produces text such as "Name - Cargo (Ingreso: date)", where
                    // ToShortDateString follows the current culture.
                    texto.AddContent(10, emp.NombreCompleto);
                    texto.AddContent(11, " - ");
                    texto.AddContent(12, emp.Cargo);
                    texto.AddContent(13, " (Ingreso: ");
                    texto.AddContent(14, emp.FechaIngreso.ToShortDateString());
                    texto.AddContent(15, ")");
                }));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void BuildFechaEgreso(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Label", "Fecha de Egreso");
        builder.AddComponentParameter(2, "Required", true);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Date", _fechaEgreso);
        builder.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => { _fechaEgreso = value; }));
        builder.CloseComponent();
    }

    private void BuildMotivoSalida(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<MotivoSalidaEmpleado>>(0);
        builder.AddComponentParameter(1, "Label", "Motivo de Salida");
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Value", _motivoSalida);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<MotivoSalidaEmpleado>(this, value => { _motivoSalida = value; }));
        // The order of these calls sets the dropdown order; the default RenunciaVoluntaria matches
        // the first entry.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(items =>
        {
            AddMotivo(items, 0, MotivoSalidaEmpleado.RenunciaVoluntaria, "Renuncia Voluntaria");
            AddMotivo(items, 1, MotivoSalidaEmpleado.DespidoJustificado, "Despido Justificado");
            AddMotivo(items, 2, MotivoSalidaEmpleado.DespidoInjustificado, "Despido Injustificado (Con Indemnización)");
            AddMotivo(items, 3, MotivoSalidaEmpleado.FinContrato, "Fin de Contrato");
            AddMotivo(items, 4, MotivoSalidaEmpleado.Jubilacion, "Jubilación");
        }));
        builder.CloseComponent();
    }

    private static void AddMotivo(RenderTreeBuilder builder, int sequence, MotivoSalidaEmpleado motivo, string texto)
    {
        builder.OpenComponent<MudSelectItem<MotivoSalidaEmpleado>>(sequence);
        builder.AddComponentParameter(100, "Value", motivo);
        builder.AddComponentParameter(101, "ChildContent", (RenderFragment)(contenido => contenido.AddContent(0, texto)));
        builder.CloseComponent();
    }

    private void BuildVacacionesNoGozadas(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudNumericField<decimal>>(0);
        builder.AddComponentParameter(1, "Label", "Monto Vacaciones No Gozadas");
        builder.AddComponentParameter(2, "Min", 0m);
        // N2 shows the value with two decimals.
        builder.AddComponentParameter(3, "Format", "N2");
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Value", _vacacionesNoGozadas);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { _vacacionesNoGozadas = value; }));
        builder.CloseComponent();
    }

    private void BuildDeduccionesPendientes(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudNumericField<decimal>>(0);
        builder.AddComponentParameter(1, "Label", "Deducciones Pendientes");
        builder.AddComponentParameter(2, "Min", 0m);
        builder.AddComponentParameter(3, "Format", "N2");
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Value", _deduccionesPendientes);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { _deduccionesPendientes = value; }));
        builder.CloseComponent();
    }

    private void BuildObservaciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", "Observaciones / Acta de Finiquito");
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Value", _observaciones);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _observaciones = value; }));
        builder.CloseComponent();
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        // Cancel dismisses the dialog without a result.
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
        // Evaluated on each render, so the button becomes enabled only when the form is valid and
        // no save is running.
        builder.AddComponentParameter(7, "Disabled", !_isValid || _isSaving);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(contenido =>
        {
            // The spinner sits before the label only while _isSaving is true.
            if (_isSaving)
            {
                contenido.OpenComponent<MudProgressCircular>(0);
                contenido.AddComponentParameter(1, "Size", Size.Small);
                contenido.AddComponentParameter(2, "Indeterminate", true);
                contenido.AddComponentParameter(3, "Class", "mr-2");
                contenido.CloseComponent();
            }
            contenido.AddContent(4, "Calcular Finiquito");
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Only active employees are offered.
        _empleados = await NominaService.ObtenerEmpleadosAsync(soloActivos: true);
        // With an empty list, _idEmpleado stays 0, and SubmitAsync then returns without calling
        // the service.
        if (_empleados.Count > 0)
        {
            _idEmpleado = _empleados[0].IdEmpleado;
        }
    }

    private void Cancel() => MudDialog.Cancel();

    private async Task SubmitAsync()
    {
        // Repeats the button's guards inside the handler and also rejects the unselected id of 0.
        if (!_isValid || _idEmpleado <= 0) return;

        // Set before the first await, so the re-render that happens when the handler yields
        // already shows the spinner and disables the button.
        _isSaving = true;
        try
        {
            var request = new CalcularLiquidacionRequest(
                IdEmpleado: _idEmpleado,
                FechaEgresoUtc: _fechaEgreso ?? DateTime.UtcNow,
                MotivoSalida: _motivoSalida,
                TotalVacacionesNoGozadas: _vacacionesNoGozadas,
                TotalDeduccionesPendientes: _deduccionesPendientes,
                Observaciones: _observaciones
            );

            // A failure thrown here skips the success message and Close, and goes to the catch
            // below.
            var result = await LiquidacionesService.CalcularLiquidacionEmpleadoAsync(request);
            Snackbar.Add($"Liquidación calculada por un neto de {result.NetoLiquidacion:N2} USD.", Severity.Success);
            // The caller awaiting the dialog receives the settlement result through
            // DialogResult.Ok.
            MudDialog.Close(DialogResult.Ok(result));
        }
        catch (Exception ex)
        {
            // Only the exception message is shown; the dialog stays open with the user's input
            // intact.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on both success and failure, so the button is re-enabled after an error and the
            // user can retry.
            _isSaving = false;
        }
    }
}
