/*
 * Collects a name and a fixed-or-variable flag for a new expense category, asks
 * ICategoriaGastoService to create it, and closes the MudBlazor dialog with the created object as
 * its result. The markup is built by hand in BuildRenderTree. Three fields are bound to the inputs
 * through ValueChanged callbacks, and the same fields drive the Save button's state. OnInitialized
 * seeds the flag from the parameter before the first render. GuardarAsync handles the save: a
 * failure shows an error snackbar and leaves the dialog open, while success closes it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.Desktop.Services.Finanzas;

namespace OBBETIX.Desktop.Components.Forms.Finanzas;

public class CategoriaGastoDialog : ComponentBase
{
    /// <summary>
    /// SVG child elements handed to MudIcon as its Icon value, which MudBlazor renders inside its
    /// own svg element.
    /// </summary>
    private const string IconoCategoria =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2l-5.5 9h11z\"/><circle cx=\"17.5\" cy=\"17.5\" r=\"4.5\"/><path d=\"M3 13.5h8v8H3z\"/>";

    /// <summary>
    /// Updated on every keystroke because the text field is Immediate, so the Save button's enabled
    /// state follows the typing.
    /// </summary>
    private string _nombre     = string.Empty;
    /// <summary>
    /// True means fixed expense and false means variable; this matches the Value given to each
    /// MudRadio below.
    /// </summary>
    private bool   _esGastoFijo;
    /// <summary>
    /// True only while the service call is awaited; while set, the Save button is disabled and its
    /// label reads "Guardando...".
    /// </summary>
    private bool   _guardando;

    /// <summary>
    /// Supplied by the dialog host's cascade; Cancelar and GuardarAsync dereference it with !, so
    /// the component must be shown as a MudBlazor dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// Lets the caller preselect which radio option is checked when the dialog opens.
    /// </summary>
    [Parameter] public bool EsGastoFijoInicial { get; set; } = false;

    [Inject] private ISnackbar                  Snackbar              { get; set; } = null!;
    [Inject] private ICategoriaGastoService     CategoriaGastoService { get; set; } = null!;

    protected override void OnInitialized()
    {
        // OnInitialized runs once per instance, so later parameter updates never overwrite the
        // user's radio choice.
        _esGastoFijo = EsGastoFijoInicial;
    }

    private void Cancelar()
    {
        // Closes with a canceled result, so the caller gets no category back.
        MudDialog!.Cancel();
    }

    private async Task GuardarAsync()
    {
        // Checks the name again because the button's Disabled value comes from the last render,
        // not from the current field value.
        if (string.IsNullOrWhiteSpace(_nombre)) return;

        // Setting the flag before the await matters: ComponentBase re-renders after the handler's
        // synchronous part, so the button shows "Guardando..." and is disabled while the call is
        // pending.
        _guardando = true;
        try
        {
            var nueva = await CategoriaGastoService.CrearCategoriaAsync(_nombre, _esGastoFijo);
            Snackbar.Add($"Categoría '{nueva.Nombre}' guardada exitosamente.", Severity.Success);
            // The created category travels back to the caller as the dialog result's Data.
            MudDialog!.Close(DialogResult.Ok(nueva));
        }
        catch (Exception ex)
        {
            // The dialog stays open with the typed name kept, so the user can retry after reading
            // the message.
            Snackbar.Add($"Error al guardar la categoría: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Runs on both paths; after an error it re-enables the button, and after success the
            // dialog is already closing.
            _guardando = false;
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position, which Blazor's diffing uses to
    /// match frames between renders; gaps such as 2 or 10 are allowed, but reusing or reordering
    /// them breaks that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        // The dialog grows to fill the ExtraSmall maximum width instead of shrinking to its
        // content.
        builder.AddComponentParameter(1, "Options", new DialogOptions { MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });
        // TitleContent, DialogContent and DialogActions are MudDialog's render-fragment slots, so
        // they are passed as RenderFragment delegates.
        builder.AddAttribute(3, "TitleContent", (RenderFragment)(titulo =>
        {
            titulo.OpenElement(4, "div");
            titulo.AddAttribute(5, "class", "d-flex align-center gap-2");
            titulo.OpenComponent<MudIcon>(6);
            titulo.AddComponentParameter(7, "Icon", IconoCategoria);
            titulo.AddComponentParameter(8, "Color", Color.Primary);
            titulo.AddComponentParameter(9, "Size", Size.Small);
            titulo.CloseComponent();
            titulo.OpenComponent<MudText>(11);
            titulo.AddComponentParameter(12, "Typo", Typo.subtitle1);
            titulo.AddComponentParameter(13, "Class", "app-text-bold");
            titulo.AddAttribute(14, "ChildContent", (RenderFragment)(texto =>
                texto.AddMarkupContent(15, "Nueva Categoría de Gasto")));
            titulo.CloseComponent();
            titulo.CloseElement();
        }));
        builder.AddAttribute(16, "DialogContent", (RenderFragment)(contenido =>
        {
            contenido.OpenComponent<MudStack>(17);
            contenido.AddComponentParameter(18, "Spacing", 3);
            contenido.AddComponentParameter(19, "Class", "py-2");
            contenido.AddAttribute(20, "ChildContent", (RenderFragment)(pila =>
            {
                pila.OpenComponent<MudTextField<string>>(21);
                pila.AddComponentParameter(22, "Label", "Nombre de la Categoría *");
                pila.AddComponentParameter(23, "Margin", Margin.Dense);
                pila.AddComponentParameter(24, "Variant", Variant.Outlined);
                pila.AddComponentParameter(25, "Placeholder", "Ej. Servicios Públicos, Fletes, Mantenimiento...");
                pila.AddComponentParameter(26, "AutoGrow", false);
                pila.AddComponentParameter(27, "Immediate", true);
                // Value plus ValueChanged is the hand-written form of two-way binding.
                pila.AddComponentParameter(28, "Value", _nombre);
                pila.AddComponentParameter(29, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, valor => _nombre = valor));
                pila.CloseComponent();

                pila.OpenElement(31, "div");
                pila.OpenComponent<MudText>(32);
                pila.AddComponentParameter(33, "Typo", Typo.caption);
                pila.AddComponentParameter(34, "Class", "u-text-muted d-block mb-1 font-weight-bold");
                pila.AddAttribute(35, "ChildContent", (RenderFragment)(texto =>
                    texto.AddMarkupContent(36, "NATURALEZA FINANCIERA (Para Dashboard y Balance)")));
                pila.CloseComponent();

                pila.OpenComponent<MudRadioGroup<bool>>(38);
                // Checks whichever radio's Value equals the current flag; for example, false
                // selects "Gasto Variable".
                pila.AddComponentParameter(39, "Value", _esGastoFijo);
                pila.AddComponentParameter(40, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, valor => _esGastoFijo = valor));
                pila.AddAttribute(41, "ChildContent", (RenderFragment)(grupo =>
                {
                    grupo.OpenComponent<MudRadio<bool>>(42);
                    // Choosing this option sends true through ValueChanged.
                    grupo.AddComponentParameter(43, "Value", true);
                    grupo.AddComponentParameter(44, "Color", Color.Primary);
                    grupo.AddComponentParameter(45, "Dense", true);
                    grupo.AddComponentParameter(46, "Class", "mb-1");
                    grupo.AddComponentParameter(47, "ChildContent", (RenderFragment)(opcion =>
                    {
                        opcion.OpenElement(48, "div");
                        opcion.AddMarkupContent(49, "<span class=\"app-text-bold\">Gasto Fijo</span>");
                        opcion.OpenComponent<MudText>(50);
                        opcion.AddComponentParameter(51, "Typo", Typo.caption);
                        opcion.AddComponentParameter(52, "Class", "u-text-muted d-block");
                        opcion.AddAttribute(53, "ChildContent", (RenderFragment)(texto =>
                            texto.AddMarkupContent(54, "Egresos recurrentes obligatorios (Alquiler, Nómina base, Internet, Servicios).")));
                        opcion.CloseComponent();
                        opcion.CloseElement();
                    }));
                    grupo.CloseComponent();

                    grupo.OpenComponent<MudRadio<bool>>(56);
                    // Choosing this option sends false through ValueChanged.
                    grupo.AddComponentParameter(57, "Value", false);
                    grupo.AddComponentParameter(58, "Color", Color.Warning);
                    grupo.AddComponentParameter(59, "Dense", true);
                    grupo.AddComponentParameter(60, "ChildContent", (RenderFragment)(opcion =>
                    {
                        opcion.OpenElement(61, "div");
                        opcion.AddMarkupContent(62, "<span class=\"app-text-bold\">Gasto Variable</span>");
                        opcion.OpenComponent<MudText>(63);
                        opcion.AddComponentParameter(64, "Typo", Typo.caption);
                        opcion.AddComponentParameter(65, "Class", "u-text-muted d-block");
                        opcion.AddAttribute(66, "ChildContent", (RenderFragment)(texto =>
                            texto.AddMarkupContent(67, "Egresos que fluctúan o imprevistos (Viáticos, Insumos, Reparaciones, Fletes).")));
                        opcion.CloseComponent();
                        opcion.CloseElement();
                    }));
                    grupo.CloseComponent();
                }));
                pila.CloseComponent();
                pila.CloseElement();
            }));
            contenido.CloseComponent();
        }));
        builder.AddAttribute(68, "DialogActions", (RenderFragment)(acciones =>
        {
            acciones.OpenComponent<MudButton>(69);
            acciones.AddComponentParameter(70, "Variant", Variant.Text);
            acciones.AddComponentParameter(71, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
            acciones.AddAttribute(72, "ChildContent", (RenderFragment)(texto =>
                texto.AddContent(73, "Cancelar")));
            acciones.CloseComponent();

            acciones.OpenComponent<MudButton>(75);
            acciones.AddComponentParameter(76, "Variant", Variant.Filled);
            acciones.AddComponentParameter(77, "Color", Color.Primary);
            // A name of only spaces counts as blank, so "   " keeps the button disabled, and so
            // does a save in progress.
            acciones.AddComponentParameter(78, "Disabled", string.IsNullOrWhiteSpace(_nombre) || _guardando);
            acciones.AddComponentParameter(79, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, GuardarAsync));
            acciones.AddAttribute(80, "ChildContent", (RenderFragment)(texto =>
                texto.AddContent(81, _guardando ? "Guardando..." : "Guardar Categoría")));
            acciones.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
