/*
 * Shows a MudBlazor dialog for registering a new document type, with the render tree written by
 * hand rather than in markup. Typing in the two text fields writes straight into _nombre and
 * _descripcion through ValueChanged callbacks, and the form reports its validity into _isValid.
 * Submit validates through the form reference captured during rendering, so it relies on the
 * dialog having rendered at least once. It then saves through the commercial service and closes
 * the dialog with the saved name as its result. _isSaving is shared between Submit and the render
 * code to disable the save button and show a spinner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.Desktop.Services.Comercial;
using OBBETIX.StoreLogic.Entities.Comercial;

namespace OBBETIX.Desktop.Components.Forms.Comercial;

public class TipoDocumentoFormDialog : ComponentBase
{
    /// <summary>
    /// SVG path markup passed to MudIcon as its Icon value in the dialog title.
    /// </summary>
    private const string IconoDocumento = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm2 16H8v-2h8v2zm0-4H8v-2h8v2zm-3-5V3.5L18.5 9H13z\"/>";

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public string InitialName { get; set; } = string.Empty;

    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IComercialCrudService ComercialService { get; set; } = null!;

    private string _nombre = string.Empty;
    private string? _descripcion;

    protected override void OnInitialized()
    {
        // A null, empty or whitespace-only InitialName leaves _nombre empty. Otherwise the name is
        // trimmed, so "  Boleta " prefills as "Boleta".
        if (!string.IsNullOrWhiteSpace(InitialName))
        {
            _nombre = InitialName.Trim();
        }
    }

    private MudForm? _form;
    private bool _isValid;
    private bool _isSaving;

    private void Cancel() => MudDialog.Cancel();

    private async Task Submit()
    {
        // Validate makes the form raise IsValidChanged, which updates _isValid before the check
        // below. _form stays null until the reference capture in BuildRenderTree has run.
        await _form!.Validate();
        // The blank check rejects a name made only of spaces, whatever the form's Required rule
        // decided. Returning here leaves _isSaving untouched.
        if (!_isValid || string.IsNullOrWhiteSpace(_nombre)) return;

        try
        {
            _isSaving = true;

            // Every record created here starts active and is stamped with the local machine time.
            var nuevoTipo = new TipoDocumento
            {
                Nombre = _nombre.Trim(),
                Descripcion = _descripcion?.Trim(),
                Estado = true,
                FechaRegistro = DateTime.Now
            };

            // The name shown and returned comes from the entity the service hands back, not from
            // the typed text.
            var guardado = await ComercialService.UpsertTipoDocumentoAsync(nuevoTipo);
            Snackbar.Add($"Tipo de documento '{guardado.Nombre}' creado correctamente", Severity.Success);
            // The caller receives the saved name as string data. TipoDocumentoSelectorControl
            // reads it this way to select the new entry.
            MudDialog.Close(DialogResult.Ok<string>(guardado.Nombre));
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open and keeps the user's input, so they can correct it
            // and retry.
            Snackbar.Add($"Error al registrar el tipo de documento: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Runs after both success and failure, so the button is re-enabled whenever the dialog
            // is still shown.
            _isSaving = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position so Blazor can diff renders. Gaps between
        // them are harmless, but each number must keep pointing at the same frame across renders.
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "c-dialog-form");

        builder.AddComponentParameter(2, "TitleContent", (RenderFragment)(titulo =>
        {
            titulo.OpenComponent<MudText>(3);
            titulo.AddComponentParameter(4, "Typo", Typo.h6);
            titulo.AddComponentParameter(5, "ChildContent", (RenderFragment)(contenido =>
            {
                contenido.OpenComponent<MudIcon>(6);
                contenido.AddComponentParameter(7, "Icon", IconoDocumento);
                contenido.AddComponentParameter(8, "Class", "mr-2");
                contenido.CloseComponent();
                contenido.AddMarkupContent(9, " Nuevo Tipo de Documento ");
            }));
            titulo.CloseComponent();
        }));

        builder.AddComponentParameter(10, "DialogContent", (RenderFragment)(cuerpo =>
        {
            cuerpo.OpenComponent<MudForm>(11);
            cuerpo.AddComponentParameter(12, "IsValid", _isValid);
            // Two-way binding of validity: the form pushes changes into _isValid, which Submit
            // checks.
            cuerpo.AddComponentParameter(13, "IsValidChanged", EventCallback.Factory.Create<bool>(this, (bool valido) => _isValid = valido));
            cuerpo.AddComponentParameter(14, "ChildContent", (RenderFragment)(campos =>
            {
                campos.OpenElement(15, "div");
                campos.AddAttribute(16, "class", "c-dialog-form-stack");

                campos.OpenComponent<MudText>(17);
                campos.AddComponentParameter(18, "Typo", Typo.body2);
                campos.AddComponentParameter(19, "Class", "u-text-muted");
                campos.AddComponentParameter(20, "ChildContent", (RenderFragment)(ayuda =>
                    ayuda.AddMarkupContent(21, "Ingrese el nombre del tipo de documento o comprobante (ej. Factura, Boleta, Ticket, Remisión, Nota de Venta).")));
                campos.CloseComponent();

                campos.OpenComponent<MudTextField<string>>(23);
                campos.AddComponentParameter(24, "Label", "Nombre del Documento *");
                campos.AddComponentParameter(25, "Required", true);
                campos.AddComponentParameter(26, "RequiredError", "El nombre del tipo de documento es obligatorio");
                // MaxLength of 50 here and 100 on the description limits input in the fields only.
                // Submit does not recheck lengths.
                campos.AddComponentParameter(27, "MaxLength", 50);
                campos.AddComponentParameter(28, "Variant", Variant.Outlined);
                campos.AddComponentParameter(29, "Margin", Margin.Dense);
                campos.AddComponentParameter(30, "AutoFocus", true);
                campos.AddComponentParameter(31, "Value", _nombre);
                campos.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, (string valor) => _nombre = valor));
                campos.CloseComponent();

                campos.OpenComponent<MudTextField<string>>(34);
                campos.AddComponentParameter(35, "Label", "Descripción (Opcional)");
                campos.AddComponentParameter(36, "MaxLength", 100);
                campos.AddComponentParameter(37, "Variant", Variant.Outlined);
                campos.AddComponentParameter(38, "Margin", Margin.Dense);
                campos.AddComponentParameter(39, "Value", _descripcion);
                campos.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, (string valor) => _descripcion = valor));
                campos.CloseComponent();

                campos.CloseElement();
            }));
            // The reference capture has to come after the component's parameters, because the
            // builder accepts parameters only straight after OpenComponent. It fills _form for
            // Submit.
            cuerpo.AddComponentReferenceCapture(41, referencia => _form = (MudForm)referencia);
            cuerpo.CloseComponent();
        }));

        builder.AddComponentParameter(42, "DialogActions", (RenderFragment)(acciones =>
        {
            acciones.OpenComponent<MudButton>(43);
            acciones.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            acciones.AddComponentParameter(45, "ChildContent", (RenderFragment)(texto => texto.AddContent(46, "Cancelar")));
            acciones.CloseComponent();

            acciones.OpenComponent<MudButton>(48);
            acciones.AddComponentParameter(49, "Color", Color.Primary);
            acciones.AddComponentParameter(50, "Variant", Variant.Filled);
            acciones.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            // Disabling the button while saving stops a second click from starting a second
            // insert.
            acciones.AddComponentParameter(52, "Disabled", _isSaving);
            acciones.AddComponentParameter(53, "ChildContent", (RenderFragment)(texto =>
            {
                // While saving, the button shows an indeterminate spinner and "Guardando..."
                // instead of "Guardar".
                if (_isSaving)
                {
                    texto.OpenComponent<MudProgressCircular>(54);
                    texto.AddComponentParameter(55, "Class", "ms-n1");
                    texto.AddComponentParameter(56, "Size", Size.Small);
                    texto.AddComponentParameter(57, "Indeterminate", true);
                    texto.CloseComponent();
                    texto.AddMarkupContent(59, "<span class=\"ms-2\">Guardando...</span>");
                    return;
                }

                texto.AddMarkupContent(60, "<span>Guardar</span>");
            }));
            acciones.CloseComponent();
        }));

        builder.CloseComponent();
    }
}
