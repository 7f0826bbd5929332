/*
 * A MudBlazor dialog that asks for one platform name and returns it to whoever opened the dialog.
 * The markup is built by hand in BuildRenderTree. The MudForm reports its validity into _isValid
 * through IsValidChanged, and the text field writes into NombrePlataforma through ValueChanged.
 * Submit validates first and closes the dialog with the trimmed name only when the form is valid;
 * Cancel closes it with a canceled result. The component relies on the cascaded dialog instance,
 * so it has to be shown through MudBlazor's dialog service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Threading.Tasks;

namespace OBBETIX.Desktop.Components.Forms.Compras;

public class PlataformaFormDialog : ComponentBase
{
    /// <summary>
    /// Inline SVG markup, passed unchanged as the Icon parameter of the MudIcon in the title.
    /// </summary>
    private const string StorefrontIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M21.9,8.89l-1.05-4.37c-0.22-0.9-1-1.52-1.91-1.52H5.05C4.15,3,3.36,3.63,3.15,4.52L2.1,8.89 c-0.24,1.02-0.02,2.06,0.62,2.88C2.8,11.88,2.91,11.96,3,12.06V19c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2v-6.94 c0.09-0.09,0.2-0.18,0.28-0.28C21.92,10.96,22.15,9.91,21.9,8.89z M18.91,4.99l1.05,4.37c0.1,0.42,0.01,0.84-0.25,1.17 C19.57,10.71,19.27,11,18.77,11c-0.61,0-1.14-0.49-1.21-1.14L16.98,5L18.91,4.99z M13,5h1.96l0.54,4.52 c0.05,0.39-0.07,0.78-0.33,1.07C14.95,10.85,14.63,11,14.22,11C13.55,11,13,10.41,13,9.69V5z M8.49,9.52L9.04,5H11v4.69 C11,10.41,10.45,11,9.71,11c-0.34,0-0.65-0.15-0.89-0.41C8.57,10.3,8.45,9.91,8.49,9.52z M4.04,9.36L5.05,5h1.97L6.44,9.86 C6.36,10.51,5.84,11,5.23,11c-0.49,0-0.8-0.29-0.93-0.47C4.03,10.21,3.94,9.78,4.04,9.36z M5,19v-6.03C5.08,12.98,5.15,13,5.23,13 c0.87,0,1.66-0.36,2.24-0.95c0.6,0.6,1.4,0.95,2.31,0.95c0.87,0,1.65-0.36,2.23-0.93c0.59,0.57,1.39,0.93,2.29,0.93 c0.84,0,1.64-0.35,2.24-0.95c0.58,0.59,1.37,0.95,2.24,0.95c0.08,0,0.15-0.02,0.23-0.03V19H5z\"/></g></g>";

    /// <summary>
    /// Cascaded by the dialog provider when the component is shown as a dialog. If it is rendered
    /// any other way, this stays null and both Cancel and Submit would throw.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Assigned by the reference capture inside the DialogContent fragment, so it is set only once
    /// the form has rendered. The buttons that call Submit are rendered in the same pass.
    /// </summary>
    private MudForm _form = null!;
    /// <summary>
    /// Starts false and changes only through the form's IsValidChanged callback.
    /// </summary>
    private bool _isValid;
    private string NombrePlataforma { get; set; } = string.Empty;

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Validate reruns the field rules, including Required, and pushes the new validity through
    /// IsValidChanged before the check below. When the form is invalid the dialog stays open and
    /// shows RequiredError.
    /// </summary>
    private async Task Submit()
    {
        await _form.Validate();
        if (_isValid)
        {
            // The caller receives the name without surrounding spaces, so "  Alibaba " is returned
            // as "Alibaba".
            MudDialog.Close(DialogResult.Ok(NombrePlataforma.Trim()));
        }
    }

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed literals, which lets Blazor's diff match frames between renders.
    /// Every Open call is paired with a Close call in the same fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "c-dialog-form");
        builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(3);
            title.AddComponentParameter(4, "Typo", Typo.h6);
            title.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenComponent<MudIcon>(6);
                text.AddComponentParameter(7, "Icon", StorefrontIcon);
                text.AddComponentParameter(8, "Class", "mr-2");
                text.CloseComponent();
                text.AddMarkupContent(9, "\r\n            Nueva Plataforma Comercial\r\n        ");
            }));
            title.CloseComponent();
        }));
        builder.AddAttribute(10, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(11);
            // IsValid and IsValidChanged together make a two-way binding. Creating the callback
            // with this as receiver rerenders this dialog whenever validity changes.
            content.AddComponentParameter(12, "IsValid", _isValid);
            content.AddComponentParameter(13, "IsValidChanged",
                EventCallback.Factory.Create<bool>(this, value => _isValid = value));
            content.AddAttribute(14, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenElement(15, "div");
                form.AddAttribute(16, "class", "c-dialog-form-stack");

                form.OpenComponent<MudText>(17);
                form.AddComponentParameter(18, "Typo", Typo.body2);
                form.AddComponentParameter(19, "Class", "u-text-muted");
                form.AddAttribute(20, "ChildContent", (RenderFragment)(hint =>
                {
                    hint.AddMarkupContent(21, "\r\n                    Ingrese el nombre de la plataforma (ej. MercadoLibre, 1688, Alibaba, Sitio Propio).\r\n                ");
                }));
                form.CloseComponent();
                form.AddMarkupContent(22, "\r\n                ");

                form.OpenComponent<MudTextField<string>>(23);
                form.AddComponentParameter(24, "Label", "Nombre de la Plataforma");
                form.AddComponentParameter(25, "Required", true);
                form.AddComponentParameter(26, "RequiredError", "El nombre de la plataforma es obligatorio");
                form.AddComponentParameter(27, "MaxLength", 100);
                form.AddComponentParameter(28, "Variant", Variant.Outlined);
                form.AddComponentParameter(29, "Margin", Margin.Dense);
                form.AddComponentParameter(30, "AutoFocus", true);
                // Value and ValueChanged bind the field to NombrePlataforma on each change.
                // MaxLength limits input to 100 characters.
                form.AddComponentParameter(31, "Value", NombrePlataforma);
                form.AddComponentParameter(32, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => NombrePlataforma = value));
                form.CloseComponent();

                form.CloseElement();
            }));
            // Added after all of the form's attributes, because the builder does not accept
            // attributes that come after other frames of a component.
            content.AddComponentReferenceCapture(33, reference => _form = (MudForm)reference);
            content.CloseComponent();
        }));
        builder.AddAttribute(34, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(35);
            // Cancel produces a canceled dialog result, and no name is returned.
            actions.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(37, "ChildContent", (RenderFragment)(label => label.AddContent(38, "Cancelar")));
            actions.CloseComponent();
            actions.AddMarkupContent(39, "\r\n        ");

            actions.OpenComponent<MudButton>(40);
            actions.AddComponentParameter(41, "Color", Color.Primary);
            actions.AddComponentParameter(42, "Variant", Variant.Filled);
            // EventCallback awaits the async Submit, then rerenders the dialog, so validation
            // messages appear after the click.
            actions.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(44, "ChildContent", (RenderFragment)(label => label.AddContent(45, "Guardar")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
