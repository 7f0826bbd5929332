/*
 * Renders a not-found page in the main layout: a card holding a heading, a muted explanation and a
 * filled primary button that links to the root route. The render tree is built by hand. Each
 * MudBlazor component's content is nested as a RenderFragment lambda, so components must be closed
 * in reverse order of opening.
 */
using OBBETIX.Desktop.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Pages;

[Layout(typeof(MainLayout))]
[Route("/not-found")]
public class NotFound : ComponentBase
{
    /// <summary>
    /// Sequence numbers 0 to 25 are fixed literals, each unique within the method. The renderer
    /// diffs by them, so edits must keep each number tied to its position rather than computing it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "page-root");
        builder.OpenComponent<MudPaper>(2);
        builder.AddComponentParameter(3, "Class", "c-section-card");
        builder.AddComponentParameter(4, "Elevation", 1);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(6);
            paper.AddComponentParameter(7, "Spacing", 1);
            paper.AddAttribute(8, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudText>(9);
                stack.AddComponentParameter(10, "Typo", Typo.h5);
                stack.AddAttribute(11, "ChildContent", (RenderFragment)(title =>
                {
                    title.AddMarkupContent(12, "Página no encontrada");
                }));
                stack.CloseComponent();
                // Whitespace-only markup between the stacked children, kept as text nodes.
                stack.AddMarkupContent(13, "\r\n            ");

                stack.OpenComponent<MudText>(14);
                stack.AddComponentParameter(15, "Typo", Typo.body2);
                stack.AddComponentParameter(16, "Class", "u-text-muted");
                stack.AddAttribute(17, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(18, "\r\n                El contenido solicitado no existe o no está disponible.\r\n            ");
                }));
                stack.CloseComponent();
                stack.AddMarkupContent(19, "\r\n            ");

                stack.OpenComponent<MudButton>(20);
                stack.AddComponentParameter(21, "Variant", Variant.Filled);
                stack.AddComponentParameter(22, "Color", Color.Primary);
                // The root route is served by the splash page, which redirects again to login or
                // home once the app is initialized.
                stack.AddComponentParameter(23, "Href", "/");
                stack.AddAttribute(24, "ChildContent", (RenderFragment)(button =>
                {
                    // AddContent inserts the label as encoded text, whereas the strings above go
                    // in through AddMarkupContent as raw markup.
                    button.AddContent(25, "Volver al inicio");
                }));
                stack.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
