/*
 * Renders a MudBlazor dialog form for creating or editing a Categoria, building its render tree by
 * hand instead of using markup. The Model passed by the caller is edited in place through
 * ValueChanged callbacks. The suggested margin is the exception: it is kept apart as a percentage
 * and converted to and from the model's fractional value. OnInitialized fills that percentage,
 * SaveAsync validates, normalizes and persists through the catalog service, and the dialog closes
 * with the saved entity or is cancelled.
 */
using RENMETIA.Logic.Entities.Catalogo;
using RENMETIA.Logic.Services.Catalogo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace RENMETIA.Desktop.Components.Modals;

public class CategoriaFormModal : ComponentBase
{
    /// <summary>
    /// SVG path markup passed as the icon content of the title's MudIcon; SaveIcon below is used
    /// the same way on the save button.
    /// </summary>
    private const string CategoryIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2l-5.5 9h11z\"/><circle cx=\"17.5\" cy=\"17.5\" r=\"4.5\"/><path d=\"M3 13.5h8v8H3z\"/>";
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";

    /// <summary>
    /// Supplied by the enclosing MudDialog host; used to close the dialog with a result or cancel
    /// it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    [Inject] private ICatalogoCrudService CatalogoService { get; set; } = null!;

    /// <summary>
    /// The caller's instance is mutated directly, so edits are visible to the caller even if saving
    /// later fails.
    /// </summary>
    [Parameter, EditorRequired]
    public Categoria Model { get; set; } = new() { Estado = true };

    /// <summary>
    /// Percentage shown in the numeric field, for example 25.5 for a stored fraction of 0.255.
    /// </summary>
    private decimal? _margenPorcentual;
    /// <summary>
    /// Set during SaveAsync to disable the save button and show the spinner.
    /// </summary>
    private bool _guardando;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diffing can match frames between renders.
    /// Each nested RenderFragment below starts again from 0 because it is its own builder scope.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitle);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderFields);
        builder.AddAttribute(3, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center gap-2");

        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", CategoryIcon);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Typo", Typo.h6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(title =>
            title.AddContent(0, Model.IdCategoria == 0 ? "Nueva Categoría" : "Editar Categoría")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 3);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudTextField<string>>(0);
            stack.AddComponentParameter(1, "Label", "Nombre de la Categoría");
            stack.AddComponentParameter(2, "Required", true);
            stack.AddComponentParameter(3, "RequiredError", "El nombre de la categoría es obligatorio");
            stack.AddComponentParameter(4, "Variant", Variant.Outlined);
            stack.AddComponentParameter(5, "Margin", Margin.Dense);
            stack.AddComponentParameter(6, "AutoFocus", true);
            stack.AddComponentParameter(7, "MaxLength", 100);
            stack.AddComponentParameter(8, "Placeholder", "ej. Bebidas, Ferretería, Limpieza");
            stack.AddComponentParameter(9, "Value", Model.Nombre);
            // Writes straight into Model; the component re-renders after each EventCallback, so
            // the field stays in sync.
            stack.AddComponentParameter(10, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Model.Nombre = value));
            stack.CloseComponent();

            stack.OpenComponent<MudNumericField<decimal?>>(11);
            stack.AddComponentParameter(12, "Label", "Margen Sugerido % (Opcional)");
            // The range is in percent, so it allows stored fractions from 0 to 10.
            stack.AddComponentParameter(13, "Min", (decimal?)0m);
            stack.AddComponentParameter(14, "Max", (decimal?)1000m);
            stack.AddComponentParameter(15, "Format", "N1");
            stack.AddComponentParameter(16, "Adornment", Adornment.End);
            stack.AddComponentParameter(17, "AdornmentText", "%");
            stack.AddComponentParameter(18, "Variant", Variant.Outlined);
            stack.AddComponentParameter(19, "Margin", Margin.Dense);
            stack.AddComponentParameter(20, "HelperText", "Margen de ganancia sugerido por defecto para productos de este rubro");
            stack.AddComponentParameter(21, "Value", _margenPorcentual);
            stack.AddComponentParameter(22, "ValueChanged",
                EventCallback.Factory.Create<decimal?>(this, value => _margenPorcentual = value));
            stack.CloseComponent();

            stack.OpenComponent<MudTextField<string>>(23);
            stack.AddComponentParameter(24, "Label", "Descripción (Opcional)");
            stack.AddComponentParameter(25, "Lines", 2);
            stack.AddComponentParameter(26, "Variant", Variant.Outlined);
            stack.AddComponentParameter(27, "Margin", Margin.Dense);
            stack.AddComponentParameter(28, "MaxLength", 200);
            stack.AddComponentParameter(29, "Placeholder", "Detalles o notas sobre los productos agrupados...");
            stack.AddComponentParameter(30, "Value", Model.Descripcion);
            stack.AddComponentParameter(31, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Model.Descripcion = value));
            stack.CloseComponent();

            stack.OpenComponent<MudSwitch<bool>>(32);
            stack.AddComponentParameter(33, "Color", Color.Success);
            // The label is recomputed on every render, so it follows the switch state.
            stack.AddComponentParameter(34, "Label", Model.Estado ? "Categoría Activa" : "Categoría Inactiva");
            stack.AddComponentParameter(35, "Value", Model.Estado);
            stack.AddComponentParameter(36, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, value => Model.Estado = value));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(label => label.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "StartIcon", SaveIcon);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        // Disabling the button while saving keeps a second click from starting a parallel save.
        builder.AddComponentParameter(9, "Disabled", _guardando);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
        {
            if (_guardando)
            {
                content.OpenComponent<MudProgressCircular>(0);
                content.AddComponentParameter(1, "Size", Size.Small);
                content.AddComponentParameter(2, "Indeterminate", true);
                content.AddComponentParameter(3, "Class", "mr-2");
                content.CloseComponent();
                content.AddMarkupContent(4, "<span>Guardando...</span>");
            }
            else
            {
                content.AddMarkupContent(5, "<span>Guardar</span>");
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once before the first render, so the field opens with the stored margin. For example,
    /// 0.12345 gives 12.345, which rounds to 12.3.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Model.MargenSugerido.HasValue)
        {
            _margenPorcentual = Math.Round(Model.MargenSugerido.Value * 100, 1);
        }
    }

    /// <summary>
    /// Clicking the button starts this handler. The component renders when the handler awaits, so
    /// the spinner appears while the service call runs, and renders again when it completes.
    /// </summary>
    private async Task SaveAsync()
    {
        // The check runs before _guardando is set, so an empty or blank name returns without any
        // saving state to undo.
        if (string.IsNullOrWhiteSpace(Model.Nombre))
        {
            Snackbar.Add("El nombre de la categoría es obligatorio.", Severity.Warning);
            return;
        }

        _guardando = true;
        try
        {
            // These normalizations change Model before the service call, so they persist even if
            // the save throws. A blank description becomes null.
            Model.Nombre = Model.Nombre.Trim();
            Model.Descripcion = string.IsNullOrWhiteSpace(Model.Descripcion) ? null : Model.Descripcion.Trim();
            // This reverses the percentage conversion: 12.3 becomes 0.123, and an empty field
            // clears the stored margin.
            Model.MargenSugerido = _margenPorcentual.HasValue ? _margenPorcentual.Value / 100m : null;

            var saved = await CatalogoService.GuardarCategoriaAsync(Model);
            // The message branch reads IdCategoria after the save has completed.
            Snackbar.Add(Model.IdCategoria == 0 ? "Categoría creada con éxito." : "Categoría actualizada con éxito.", Severity.Success);
            // The caller receives the service's returned entity as the dialog result data.
            MudDialog.Close(DialogResult.Ok(saved));
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open, so the user can correct the input and retry.
            Snackbar.Add("Error al guardar la categoría: " + ex.Message, Severity.Error);
        }
        finally
        {
            // This runs on success and on failure, re-enabling the button.
            _guardando = false;
        }
    }

    private void Cancel()
    {
        // This closes the dialog with a cancelled result, without calling the service.
        MudDialog.Cancel();
    }
}
