/*
 * Renders a MudBlazor dialog for creating or editing a Categoria, built by hand through
 * RenderTreeBuilder instead of Razor markup. BuildRenderTree fills the dialog's three slots from
 * the Build* methods, and the text field and switch write user edits straight back into Model.
 * SaveAsync checks the description, upserts through the inventory CRUD service and then closes the
 * cascaded dialog instance with the model as its result, while Cancel closes it with no result.
 * Feedback for each save outcome goes through the injected snackbar.
 */
using OBBETIX.Desktop.Services.Inventario;
using OBBETIX.StoreLogic.Entities.Inventario;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.UI.Shared.Components.Licensing;

namespace OBBETIX.Desktop.Components.Forms.Inventario;

public class CategoriaFormDialog : ComponentBase
{
    /// <summary>
    /// SVG markup passed as the MudIcon Icon parameter in the title.
    /// </summary>
    private const string CategoriaIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2l-5.5 9h11z\"/><circle cx=\"17.5\" cy=\"17.5\" r=\"4.5\"/><path d=\"M3 13.5h8v8H3z\"/>";

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = default!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private IInventarioCrudService InventarioCrudService { get; set; } = default!;

    /// <summary>
    /// Edited in place: the ValueChanged callbacks assign into this object, and this same object is
    /// handed back through DialogResult.Ok.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public Categoria Model { get; set; } = new Categoria { Estado = true };

    [Parameter]
    public string DialogTitle { get; set; } = "Categoría";

    private async Task SaveAsync()
    {
        // A blank or whitespace-only description, such as "   ", stops here with a warning, so the
        // dialog stays open and the service is not called.
        if (string.IsNullOrWhiteSpace(Model.Descripcion))
        {
            Snackbar.Add("La descripción de la categoría es requerida.", Severity.Warning);
            return;
        }

        try
        {
            // Close only runs after the upsert completes, so an exception skips both the success
            // message and closing.
            await InventarioCrudService.UpsertCategoriaAsync(Model);
            Snackbar.Add("Categoría guardada correctamente.", Severity.Success);
            MudDialog.Close(DialogResult.Ok(Model));
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open and shows the exception message, so the user can
            // correct the input and retry.
            Snackbar.Add($"Error al guardar la categoría: {ex.Message}", Severity.Error);
        }
    }

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Sequence numbers are fixed literals at each call site so Blazor's diff can match frames
    /// across renders, and each nested RenderFragment starts its own numbering at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)BuildTitleContent);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(3, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildTitleContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudIcon>(0);
            title.AddComponentParameter(1, "Icon", CategoriaIcon);
            title.AddComponentParameter(2, "Class", "mr-2");
            title.CloseComponent();
            title.AddMarkupContent(3, "\r\n            ");
            // An IdCategoria of 0 marks an unsaved category and gives "Nueva Categoría", while any
            // other value, for example 5, gives "Editar Categoría".
            title.AddContent(4, Model.IdCategoria == 0 ? "Nueva Categoría" : "Editar Categoría");
        }));
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudTextField<string>>(0);
            content.AddComponentParameter(1, "Label", "Descripción de la Categoría");
            content.AddComponentParameter(2, "Required", true);
            content.AddComponentParameter(3, "RequiredError", "La descripción es obligatoria");
            content.AddComponentParameter(4, "Variant", Variant.Outlined);
            content.AddComponentParameter(5, "Margin", Margin.Dense);
            content.AddComponentParameter(6, "Value", Model.Descripcion);
            // Two-way binding done by hand: Value feeds the field from Model and the callback
            // writes each change back, created with this as receiver so the component re-renders
            // after the event.
            content.AddComponentParameter(7, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Model.Descripcion = value));
            content.CloseComponent();
            content.AddMarkupContent(8, "\r\n            ");
            content.OpenComponent<MudSwitch<bool>>(9);
            content.AddComponentParameter(10, "Label", "Estado Activo");
            content.AddComponentParameter(11, "Color", Color.Success);
            content.AddComponentParameter(12, "Value", Model.Estado);
            content.AddComponentParameter(13, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, value => Model.Estado = value));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(cancel => cancel.AddContent(0, "Cancelar")));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n        ");
        // Only the save button sits inside ZenvaRaActionGuard, and the cancel button is rendered
        // outside it.
        builder.OpenComponent<ZenvaRaActionGuard>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(guard =>
        {
            guard.OpenComponent<MudButton>(0);
            guard.AddComponentParameter(1, "Variant", Variant.Filled);
            guard.AddComponentParameter(2, "Color", Color.Primary);
            guard.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            guard.AddAttribute(4, "ChildContent", (RenderFragment)(save => save.AddContent(0, "Guardar")));
            guard.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
