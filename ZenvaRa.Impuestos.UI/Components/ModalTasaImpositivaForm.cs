/*
 * Shows a MudBlazor dialog that creates or edits a tax rate for one company, with the render tree
 * built by hand in code. Each input binds to a private field through its Value and ValueChanged
 * pair, so those fields are the only state shared between rendering and saving. OnInitialized
 * fills the fields from TasaExistente when one is given. SubmitAsync then sends an update request
 * in that case, or a create request otherwise. It reports the outcome in a snackbar, and on
 * success closes the dialog with the service's returned DTO.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Impuestos.Shared.Ports;

namespace ZenvaRa.Impuestos.UI.Components;

/// <summary>
/// Código C# del componente ModalTasaImpositivaForm.
/// </summary>
public class ModalTasaImpositivaForm : ComponentBase
{
    /// <summary>
    /// Injected by the DI container: the service does the actual create and update, and the
    /// snackbar shows success and error messages.
    /// </summary>
    [Inject] private IImpuestosService ImpuestosService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    /// <summary>
    /// Supplied as a cascading value by the MudBlazor dialog host; Cancel and SubmitAsync close the
    /// dialog through it, so the component expects to be shown as a dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Identificador de la empresa titular bajo la cual se guardará la tasa impositiva.
    /// </summary>
    [Parameter] public Guid IdEmpresa { get; set; }

    /// <summary>
    /// Tasa en edición o creación. Si se pasa un objeto DTO, el modal se comporta en modo Editar; de lo contrario, en modo Crear.
    /// </summary>
    [Parameter] public TasaImpositivaDto? TasaExistente { get; set; }

    /// <summary>
    /// Set only by the reference capture inside BuildRenderTree, so it holds the rendered MudForm
    /// instance rather than a value of its own.
    /// </summary>
    private MudForm _form = default!;
    /// <summary>
    /// Kept in sync by MudForm's IsValidChanged callback; it starts false, so the save button stays
    /// disabled until the form first reports itself valid.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// True while the service call is awaited; it disables the save button and shows the spinner,
    /// which blocks a second submission of the same data.
    /// </summary>
    private bool _isSaving;
    /// <summary>
    /// Recomputed on every read from the parameter, so create or edit mode follows TasaExistente
    /// directly.
    /// </summary>
    private bool _isEditing => TasaExistente != null;

    /// <summary>
    /// Create-mode defaults, e.g. a 16.00 IVA rate that is not a retention and has no accounts; in
    /// edit mode OnInitialized overwrites all seven fields.
    /// </summary>
    private string _codigo = string.Empty;
    private string _descripcion = string.Empty;
    private decimal _porcentaje = 16.0m;
    private TipoTasaImpositiva _tipo = TipoTasaImpositiva.IVA;
    private bool _esRetencion;
    private int? _idCuentaPasivo;
    private int? _idCuentaCredito;

    /// <summary>
    /// Construye el formulario del modal con sus campos y acciones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed literals that Blazor's diffing relies on; new elements
        // need new unique numbers rather than computed or reused ones.
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(2);
            content.AddAttribute(3, "IsValid", _isValid);
            content.AddAttribute(4, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => _isValid = value));
            content.AddAttribute(5, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudGrid>(6);
                form.AddAttribute(7, "Spacing", 2);
                form.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(9);
                    grid.AddAttribute(10, "xs", 12);
                    grid.AddAttribute(11, "sm", 6);
                    grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(13);
                        item.AddAttribute(14, "Label", "Código (ej. IVA_GEN_16)");
                        item.AddAttribute(15, "Required", true);
                        item.AddAttribute(16, "Variant", Variant.Outlined);
                        // The code cannot change once created, and the update request built in
                        // SubmitAsync does not carry it, so edits here would have no effect
                        // anyway.
                        item.AddAttribute(17, "Disabled", _isEditing);
                        item.AddAttribute(18, "Value", _codigo);
                        item.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _codigo = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(20);
                    grid.AddAttribute(21, "xs", 12);
                    grid.AddAttribute(22, "sm", 6);
                    grid.AddAttribute(23, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<decimal>>(24);
                        item.AddAttribute(25, "Label", "Porcentaje / Alícuota (%)");
                        // Limits entry to 0–100, and N2 shows two decimals, e.g. 16 is displayed
                        // as 16.00 with the culture's decimal separator.
                        item.AddAttribute(26, "Min", 0m);
                        item.AddAttribute(27, "Max", 100m);
                        item.AddAttribute(28, "Format", "N2");
                        item.AddAttribute(29, "Required", true);
                        item.AddAttribute(30, "Variant", Variant.Outlined);
                        item.AddAttribute(31, "Value", _porcentaje);
                        item.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _porcentaje = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(33);
                    grid.AddAttribute(34, "xs", 12);
                    grid.AddAttribute(35, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(36);
                        item.AddAttribute(37, "Label", "Descripción de la Tasa");
                        item.AddAttribute(38, "Required", true);
                        item.AddAttribute(39, "Variant", Variant.Outlined);
                        item.AddAttribute(40, "Value", _descripcion);
                        item.AddAttribute(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _descripcion = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(42);
                    grid.AddAttribute(43, "xs", 12);
                    grid.AddAttribute(44, "sm", 6);
                    grid.AddAttribute(45, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudSelect<TipoTasaImpositiva>>(46);
                        item.AddAttribute(47, "Label", "Tipo de Impuesto");
                        item.AddAttribute(48, "Variant", Variant.Outlined);
                        // Type is fixed in edit mode; like the code, it is absent from the update
                        // request.
                        item.AddAttribute(49, "Disabled", _isEditing);
                        item.AddAttribute(50, "Value", _tipo);
                        item.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<TipoTasaImpositiva>(this, value => _tipo = value));
                        item.AddAttribute(52, "ChildContent", (RenderFragment)(select =>
                        {
                            // The options are listed by hand, four in all; an enum value without
                            // an item here cannot be picked.
                            select.OpenComponent<MudSelectItem<TipoTasaImpositiva>>(53);
                            select.AddAttribute(54, "Value", TipoTasaImpositiva.IVA);
                            select.AddAttribute(55, "ChildContent", (RenderFragment)(option => option.AddContent(56, "IVA")));
                            select.CloseComponent();

                            select.OpenComponent<MudSelectItem<TipoTasaImpositiva>>(57);
                            select.AddAttribute(58, "Value", TipoTasaImpositiva.ISLR_Retencion);
                            select.AddAttribute(59, "ChildContent", (RenderFragment)(option => option.AddContent(60, "Retención ISLR")));
                            select.CloseComponent();

                            select.OpenComponent<MudSelectItem<TipoTasaImpositiva>>(61);
                            select.AddAttribute(62, "Value", TipoTasaImpositiva.IAE_Municipal);
                            select.AddAttribute(63, "ChildContent", (RenderFragment)(option => option.AddContent(64, "IAE Municipal")));
                            select.CloseComponent();

                            select.OpenComponent<MudSelectItem<TipoTasaImpositiva>>(65);
                            select.AddAttribute(66, "Value", TipoTasaImpositiva.TimbreFiscal);
                            select.AddAttribute(67, "ChildContent", (RenderFragment)(option => option.AddContent(68, "Timbre Fiscal")));
                            select.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(69);
                    grid.AddAttribute(70, "xs", 12);
                    grid.AddAttribute(71, "sm", 6);
                    grid.AddAttribute(72, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudCheckBox<bool>>(73);
                        item.AddAttribute(74, "Label", "Aplica como Retención");
                        item.AddAttribute(75, "Color", Color.Primary);
                        // Also locked in edit mode because the update request does not include the
                        // retention flag.
                        item.AddAttribute(76, "Disabled", _isEditing);
                        item.AddAttribute(77, "Value", _esRetencion);
                        item.AddAttribute(78, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _esRetencion = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(79);
                    grid.AddAttribute(80, "xs", 12);
                    grid.AddAttribute(81, "sm", 6);
                    grid.AddAttribute(82, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<int?>>(83);
                        item.AddAttribute(84, "Label", "ID Cuenta Pasivo (Débito Fiscal)");
                        // Clearable lets the user set the account back to null, and the field is
                        // not Required, so saving without an account is allowed.
                        item.AddAttribute(85, "Clearable", true);
                        item.AddAttribute(86, "Variant", Variant.Outlined);
                        item.AddAttribute(87, "Value", _idCuentaPasivo);
                        item.AddAttribute(88, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _idCuentaPasivo = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(89);
                    grid.AddAttribute(90, "xs", 12);
                    grid.AddAttribute(91, "sm", 6);
                    grid.AddAttribute(92, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<int?>>(93);
                        item.AddAttribute(94, "Label", "ID Cuenta Activo (Crédito Fiscal)");
                        item.AddAttribute(95, "Clearable", true);
                        item.AddAttribute(96, "Variant", Variant.Outlined);
                        item.AddAttribute(97, "Value", _idCuentaCredito);
                        item.AddAttribute(98, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _idCuentaCredito = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                form.CloseComponent();
            }));
            // The capture assigns _form only after MudForm is instantiated, so _form is still
            // unset during the very first pass through BuildRenderTree.
            content.AddComponentReferenceCapture(99, reference => _form = (MudForm)reference);
            content.CloseComponent();
        }));
        builder.AddAttribute(100, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(101);
            // Cancel closes the dialog as cancelled and never calls the service.
            actions.AddAttribute(102, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(103, "ChildContent", (RenderFragment)(button => button.AddContent(104, "Cancelar")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(105);
            actions.AddAttribute(106, "Color", Color.Primary);
            actions.AddAttribute(107, "Variant", Variant.Filled);
            actions.AddAttribute(108, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
            // Enabled only when the form is valid and no save is running, e.g. valid and idle
            // gives Disabled = false.
            actions.AddAttribute(109, "Disabled", !_isValid || _isSaving);
            actions.AddAttribute(110, "ChildContent", (RenderFragment)(button =>
            {
                // During a save the button shows a small spinner before the unchanged "Guardar
                // Tasa" label.
                if (_isSaving)
                {
                    button.OpenComponent<MudProgressCircular>(111);
                    button.AddAttribute(112, "Size", Size.Small);
                    button.AddAttribute(113, "Indeterminate", true);
                    button.AddAttribute(114, "Class", "mr-2");
                    button.CloseComponent();
                }
                button.AddContent(115, "Guardar Tasa");
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Inicializa el componente cargando los parámetros de la tasa existente si aplica.
    /// </summary>
    protected override void OnInitialized()
    {
        // Runs once per component instance, so a later change to TasaExistente from the parent
        // does not refresh these fields; all seven edit-mode values are copied here before the
        // first render.
        if (TasaExistente != null)
        {
            _codigo = TasaExistente.Codigo;
            _descripcion = TasaExistente.Descripcion;
            _porcentaje = TasaExistente.Porcentaje;
            _tipo = TasaExistente.Tipo;
            _esRetencion = TasaExistente.EsRetencion;
            _idCuentaPasivo = TasaExistente.IdCuentaFinancieraPasivo;
            _idCuentaCredito = TasaExistente.IdCuentaFinancieraCredito;
        }
    }

    /// <summary>
    /// Cierra el modal sin propagar cambios.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Despacha las peticiones de CREATE o UPDATE del catálogo de tasas.
    /// </summary>
    private async Task SubmitAsync()
    {
        // Repeats the button's validity check in case SubmitAsync is reached while the form is
        // invalid.
        if (!_isValid) return;

        // Set before the first await; Blazor re-renders when the handler yields, so the spinner
        // and disabled button appear while the request is pending.
        _isSaving = true;

        try
        {
            if (_isEditing)
            {
                // Carries the existing rate's id plus the editable values; the code, type and
                // retention flag are deliberately not part of this request, and the literal true
                // is passed as given.
                var request = new ActualizarTasaImpositivaRequest(
                    TasaExistente!.IdTasa,
                    _descripcion,
                    _porcentaje,
                    _idCuentaPasivo,
                    _idCuentaCredito,
                    true
                );

                // The returned DTO supplies the code shown in the message and becomes the dialog
                // result the caller receives.
                var result = await ImpuestosService.ActualizarTasaAsync(request);
                Snackbar.Add($"Tasa {result.Codigo} actualizada exitosamente.", Severity.Success);
                // DialogResult.Ok(result) lets the opener read the saved DTO, for example to
                // refresh a list, while Cancel yields a cancelled result instead.
                MudDialog.Close(DialogResult.Ok(result));
            }
            else
            {
                // Uses the IdEmpresa parameter and every form field, including code, type and
                // retention, which are editable only in create mode; the trailing 1 is passed as
                // given.
                var request = new CrearTasaImpositivaRequest(
                    IdEmpresa,
                    _codigo,
                    _descripcion,
                    _porcentaje,
                    _tipo,
                    _esRetencion,
                    _idCuentaPasivo,
                    _idCuentaCredito,
                    1
                );

                var result = await ImpuestosService.CrearTasaAsync(request);
                Snackbar.Add($"Tasa {result.Codigo} creada exitosamente.", Severity.Success);
                MudDialog.Close(DialogResult.Ok(result));
            }
        }
        catch (Exception ex)
        {
            // Any failure, including one from the service, only shows its message; the dialog
            // stays open with the entered values intact so the user can correct them and retry.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on success and failure alike, so after an error the save button is enabled
            // again and the spinner disappears.
            _isSaving = false;
        }
    }
}
