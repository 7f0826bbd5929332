/*
 * Renders a titled card section whose body can optionally collapse. The header shows an icon, the
 * title and, while the section is expanded, the subtitle on the left; the caller's actions and,
 * for collapsible sections, a toggle button sit on the right. The collapse state lives only in
 * _isExpanded, which is seeded once from InitiallyExpanded and flipped by ToggleCollapse from
 * either the title group or the toggle button. Each flip re-renders the component, which swaps the
 * toggle icon and drives MudCollapse's Expanded parameter. Sections that are not collapsible
 * render ChildContent directly, and clicks there change nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Common;

public class TransactionSection : ComponentBase
{
    /// <summary>
    /// Inline SVG path markup passed as icon strings: IconExpandLess is shown while the section is
    /// expanded and IconExpandMore while it is collapsed.
    /// </summary>
    private const string IconExpandLess = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7.41 15.41 12 10.83l4.59 4.58L18 14l-6-6-6 6z\"/>";
    private const string IconExpandMore = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7.41 8.59 12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/>";

    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Icon { get; set; } = string.Empty;

    [Parameter]
    public string? Subtitle { get; set; }

    [Parameter]
    public bool Collapsible { get; set; } = false;

    /// <summary>
    /// Read only in OnInitialized, so changing this value after the first render does not open or
    /// close the section.
    /// </summary>
    [Parameter]
    public bool InitiallyExpanded { get; set; } = true;

    [Parameter]
    public RenderFragment? Actions { get; set; }

    [Parameter, EditorRequired]
    public RenderFragment? ChildContent { get; set; }

    private bool _isExpanded = true;

    protected override void OnInitialized()
    {
        // Runs once per component instance, so parameter updates from the parent never reset a
        // section the user has toggled.
        _isExpanded = InitiallyExpanded;
    }

    private void ToggleCollapse()
    {
        // The title-group click is wired even on sections that are not collapsible. There this
        // guard makes it a no-op, though handling the event still triggers a re-render.
        if (Collapsible)
        {
            _isExpanded = !_isExpanded;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "app-card-container");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "app-section-header");

        builder.OpenElement(4, "div");
        // When the section is not collapsible, the class gets no pointer cursor, which matches the
        // click having no effect.
        builder.AddAttribute(5, "class", "app-section-header__title-group " + (Collapsible ? "app-cursor-pointer" : ""));
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapse));

        builder.OpenComponent<MudIcon>(7);
        builder.AddComponentParameter(8, "Icon", Icon);
        builder.AddComponentParameter(9, "Color", Color.Primary);
        builder.AddComponentParameter(10, "Size", Size.Small);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n            ");

        builder.OpenElement(12, "div");
        builder.OpenElement(13, "h3");
        builder.AddAttribute(14, "class", "app-section-header__title");
        builder.AddContent(15, Title);
        builder.CloseElement();

        // Hiding the subtitle while collapsed leaves only the title line in the header, and the
        // subtitle still needs some non-whitespace text to appear.
        if (!string.IsNullOrWhiteSpace(Subtitle) && _isExpanded)
        {
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "app-section-header__subtitle");
            builder.AddContent(18, Subtitle);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n        ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex align-center gap-1");

        if (Actions != null)
        {
            builder.AddContent(22, Actions);
        }

        if (Collapsible)
        {
            builder.OpenComponent<MudIconButton>(23);
            builder.AddComponentParameter(24, "Icon", _isExpanded ? IconExpandLess : IconExpandMore);
            builder.AddComponentParameter(25, "Size", Size.Small);
            builder.AddComponentParameter(26, "Color", Color.Default);
            builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapse));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The two Collapsible checks are complementary, so on each render ChildContent is emitted
        // exactly once, either at sequence 31 inside MudCollapse or at sequence 32.
        if (Collapsible)
        {
            builder.OpenComponent<MudCollapse>(28);
            builder.AddComponentParameter(29, "Expanded", _isExpanded);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, ChildContent)));
            builder.CloseComponent();
        }

        if (!Collapsible)
        {
            builder.AddContent(32, ChildContent);
        }

        builder.CloseElement();
    }
}
