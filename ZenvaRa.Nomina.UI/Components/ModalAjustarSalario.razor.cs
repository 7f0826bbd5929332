/*
 * Shows an employee's current base salary in a MudBlazor dialog and lets the user enter a new
 * salary, an effective date and a reason, then sends them to the payroll service. The markup is
 * built by hand in BuildRenderTree. Each editable field writes back into a private field through
 * its change callback, and the form's validity flows into _isValid, which gates the apply button.
 * OnInitialized seeds the proposed salary before the first render. SubmitAsync builds the request
 * from those fields; on success it shows a snackbar and closes the dialog with the service's
 * result, and on failure it shows the error and leaves the dialog open.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Ports;
using MudBlazor;

namespace ZenvaRa.Nomina.UI.Components;

public class ModalAjustarSalario : ComponentBase
{
    /// <summary>
    /// Cascaded by the dialog host, and Cancel and SubmitAsync close the dialog through it, so this
    /// component only works when opened as a dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Read during rendering and submission without a null check, so the caller must always supply
    /// it.
    /// </summary>
    [Parameter]
    public EmpleadoDto Empleado { get; set; } = default!;

    [Inject] private INominaService NominaService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    private MudForm _form = default!;
    /// <summary>
    /// Mirrors the MudForm's validity through IsValidChanged. It starts false, so the apply button
    /// stays disabled until the form reports that it is valid.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// True only while the service call is pending; it disables the apply button and shows the
    /// spinner.
    /// </summary>
    private bool _isSaving;

    /// <summary>
    /// Defaults to today. If the picker is cleared to null, SubmitAsync substitutes
    /// DateTime.UtcNow.
    /// </summary>
    private DateTime? _fechaVigencia = DateTime.Today;
    private decimal _salarioNuevo;
    private string _motivo = "Ajuste / Promoción salarial";

    /// <summary>
    /// Falls back to 0 when the employee has no contract, which makes OnInitialized propose 1000
    /// instead of a raise.
    /// </summary>
    private decimal SalarioActual => Empleado.Contrato?.SalarioBaseActual ?? 0m;

    /// <summary>
    /// The integer sequence numbers are what the renderer uses to diff frames, so each must stay a
    /// unique literal in source order when fields are added or moved.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(2);
            // Together with the next line this forms a two-way binding, so the form can push its
            // validity back into _isValid.
            content.AddComponentParameter(3, "IsValid", _isValid);
            content.AddComponentParameter(4, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => _isValid = value));
            content.AddAttribute(5, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudText>(6);
                form.AddComponentParameter(7, "Typo", Typo.subtitle1);
                form.AddComponentParameter(8, "Class", "mb-3");
                form.AddAttribute(9, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(10, "Empleado: ");
                    text.OpenElement(11, "b");
                    text.AddContent(12, Empleado.NombreCompleto);
                    text.CloseElement();
                    text.AddContent(13, " (");
                    text.AddContent(14, Empleado.Cargo);
                    text.AddMarkupContent(15, ")");
                }));
                form.CloseComponent();

                form.OpenComponent<MudGrid>(16);
                form.AddComponentParameter(17, "Spacing", 2);
                form.AddAttribute(18, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(19);
                    grid.AddComponentParameter(20, "xs", 12);
                    grid.AddComponentParameter(21, "sm", 6);
                    grid.AddAttribute(22, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<decimal>>(23);
                        // Display only: there is no ValueChanged, so the field always shows the
                        // contract salary.
                        item.AddComponentParameter(24, "Value", SalarioActual);
                        item.AddComponentParameter(25, "Label", "Salario Base Actual");
                        item.AddComponentParameter(26, "ReadOnly", true);
                        item.AddComponentParameter(27, "Format", "N2");
                        item.AddComponentParameter(28, "Variant", Variant.Outlined);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(29);
                    grid.AddComponentParameter(30, "xs", 12);
                    grid.AddComponentParameter(31, "sm", 6);
                    grid.AddAttribute(32, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<decimal>>(33);
                        item.AddComponentParameter(34, "Label", "Nuevo Salario Base");
                        // Together with Required this makes the form invalid for zero or negative
                        // entries, which keeps the apply button disabled.
                        item.AddComponentParameter(35, "Min", 0.01m);
                        item.AddComponentParameter(36, "Format", "N2");
                        item.AddComponentParameter(37, "Required", true);
                        item.AddComponentParameter(38, "Variant", Variant.Outlined);
                        item.AddComponentParameter(39, "Value", _salarioNuevo);
                        item.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _salarioNuevo = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(41);
                    grid.AddComponentParameter(42, "xs", 12);
                    grid.AddComponentParameter(43, "sm", 6);
                    grid.AddAttribute(44, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudDatePicker>(45);
                        item.AddComponentParameter(46, "Label", "Fecha de Vigencia");
                        item.AddComponentParameter(47, "Required", true);
                        item.AddComponentParameter(48, "Variant", Variant.Outlined);
                        // Bound through Date and DateChanged, so a cleared picker stores null in
                        // _fechaVigencia.
                        item.AddComponentParameter(49, "Date", _fechaVigencia);
                        item.AddComponentParameter(50, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _fechaVigencia = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(51);
                    grid.AddComponentParameter(52, "xs", 12);
                    grid.AddComponentParameter(53, "sm", 6);
                    grid.AddAttribute(54, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(55);
                        item.AddComponentParameter(56, "Label", "Motivo de Ajuste");
                        item.AddComponentParameter(57, "Required", true);
                        item.AddComponentParameter(58, "Variant", Variant.Outlined);
                        item.AddComponentParameter(59, "Value", _motivo);
                        item.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _motivo = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                form.CloseComponent();
            }));
            // Stores the rendered MudForm instance in _form once the component has been rendered.
            content.AddComponentReferenceCapture(61, reference => _form = (MudForm)reference);
            content.CloseComponent();
        }));
        builder.AddAttribute(62, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(63);
            actions.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(65, "ChildContent", (RenderFragment)(button => button.AddContent(66, "Cancelar")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(67);
            actions.AddComponentParameter(68, "Color", Color.Primary);
            actions.AddComponentParameter(69, "Variant", Variant.Filled);
            actions.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
            // Also disabled while saving, so a second click cannot send a duplicate request before
            // the first one finishes.
            actions.AddComponentParameter(71, "Disabled", !_isValid || _isSaving);
            actions.AddAttribute(72, "ChildContent", (RenderFragment)(button =>
            {
                // The spinner appears before the label only while _isSaving is set; the label is
                // always rendered.
                if (_isSaving)
                {
                    button.OpenComponent<MudProgressCircular>(73);
                    button.AddComponentParameter(74, "Size", Size.Small);
                    button.AddComponentParameter(75, "Indeterminate", true);
                    button.AddComponentParameter(76, "Class", "mr-2");
                    button.CloseComponent();
                }
                button.AddMarkupContent(77, "Aplicar Ajuste");
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Proposes a 10% raise as the starting value. For example, a current salary of 2500 gives
        // 2750.00, and an employee with no contract gets 1000.
        _salarioNuevo = SalarioActual > 0 ? SalarioActual * 1.10m : 1000m;
    }

    private void Cancel() => MudDialog.Cancel();

    private async Task SubmitAsync()
    {
        // Guards against a click that lands while the form is invalid, even though the button is
        // normally disabled then.
        if (!_isValid) return;

        _isSaving = true;
        try
        {
            // Carries the employee id and the current form values; the effective date falls back
            // to the current UTC time when none was picked.
            var request = new AjustarSalarioRequest(
                Empleado.IdEmpleado,
                _salarioNuevo,
                _fechaVigencia ?? DateTime.UtcNow,
                _motivo,
                IdUsuarioRegistro: 1L
            );

            // If this throws, the catch block shows the exception message and the dialog stays
            // open with the entered values intact, so the user can retry.
            var resultado = await NominaService.ModificarSalarioBaseAsync(request);
            Snackbar.Add($"Salario actualizado a {_salarioNuevo:N2} USD exitosamente.", Severity.Success);
            // The Ok result hands the service's return value to whoever awaited the dialog; Cancel
            // gives that caller a cancelled result instead.
            MudDialog.Close(DialogResult.Ok(resultado));
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Reset on both success and failure, so after an error the button becomes usable
            // again.
            _isSaving = false;
        }
    }
}
