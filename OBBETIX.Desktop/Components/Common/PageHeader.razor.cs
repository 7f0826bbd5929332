/*
 * Draws a page header as a flat MudPaper that holds a horizontal MudStack. The left column stacks
 * the title in h5 type and, when one is given, a muted body2 subtitle. The right side holds the
 * caller's actions, centered vertically, and Justify.SpaceBetween pushes the two groups to
 * opposite ends. The component has no state, so each render reflects only the current Title,
 * Subtitle and Actions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Common;

public class PageHeader : ComponentBase
{
    /// <summary>
    /// EditorRequired only makes the Razor tooling warn when a caller leaves the title out. At
    /// runtime an omitted title still renders, as an empty h5 line.
    /// </summary>
    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string? Subtitle { get; set; }

    [Parameter]
    public RenderFragment? Actions { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "c-page-header");
        // Elevation 0 renders the paper without a shadow.
        builder.AddComponentParameter(2, "Elevation", 0);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(4);
            paper.AddComponentParameter(5, "Row", true);
            paper.AddComponentParameter(6, "AlignItems", (AlignItems?)AlignItems.Center);
            paper.AddComponentParameter(7, "Justify", (Justify?)Justify.SpaceBetween);
            paper.AddComponentParameter(8, "Spacing", 2);
            paper.AddAttribute(9, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudStack>(10);
                row.AddComponentParameter(11, "Spacing", 0);
                row.AddAttribute(12, "ChildContent", (RenderFragment)(texts =>
                {
                    texts.OpenComponent<MudText>(13);
                    texts.AddComponentParameter(14, "Typo", Typo.h5);
                    // Each nested RenderFragment lambda receives its own builder (paper, row,
                    // texts, title). Frames must be written to that builder and not to an outer
                    // one, or they end up under the wrong parent.
                    texts.AddAttribute(15, "ChildContent", (RenderFragment)(title => title.AddContent(16, Title)));
                    texts.CloseComponent();

                    // IsNullOrWhiteSpace drops a subtitle made only of spaces instead of rendering
                    // it as an empty muted line.
                    if (!string.IsNullOrWhiteSpace(Subtitle))
                    {
                        texts.OpenComponent<MudText>(17);
                        texts.AddComponentParameter(18, "Typo", Typo.body2);
                        texts.AddComponentParameter(19, "Class", "u-text-muted");
                        texts.AddAttribute(20, "ChildContent", (RenderFragment)(subtitle => subtitle.AddContent(21, Subtitle)));
                        texts.CloseComponent();
                    }
                }));
                row.CloseComponent();

                // Without Actions the right-hand stack is not emitted at all, so only the text
                // column is left inside the SpaceBetween row.
                if (Actions != null)
                {
                    row.OpenComponent<MudStack>(22);
                    row.AddComponentParameter(23, "Row", true);
                    row.AddComponentParameter(24, "AlignItems", (AlignItems?)AlignItems.Center);
                    row.AddComponentParameter(25, "Spacing", 1);
                    row.AddAttribute(26, "ChildContent", (RenderFragment)(actions => actions.AddContent(27, Actions)));
                    row.CloseComponent();
                }
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
