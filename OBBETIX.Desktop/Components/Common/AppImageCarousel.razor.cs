/*
 * Shows one image at a time from a list of URLs, with previous and next stepping, and builds its
 * output by hand through a RenderTreeBuilder. The only state is _currentIndex. OnParametersSet
 * clamps it when the parent supplies a new list, PrevImage and NextImage move it by one within
 * bounds, and Blazor re-renders after each event callback created against this component.
 * BuildRenderTree renders either the image with its controls or an empty-list placeholder. The
 * styling helpers switch between a fixed Height and a flex layout that fills the parent. Clicks on
 * the image or the open button go through HandleImageClick, which forwards the current URL to
 * OnImageClick.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OBBETIX.Desktop.Components.Common;

/// <summary>
/// Carrusel visual de imágenes con botones de navegación y soporte para relleno de contenedor (ExpandToFill).
/// </summary>
public class AppImageCarousel : ComponentBase
{
    /// <summary>
    /// These constants hold raw SVG inner markup that MudIcon and MudIconButton take as their Icon
    /// value. Which one appears depends on the branch: the broken-image icon for a blank entry, the
    /// hide-image icon for an empty list, and the chevron and open icons on the controls.
    /// </summary>
    private const string IconBrokenImage = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0zm0 0h24v24H0zm21 19c0 1.1-.9 2-2 2H5c-1.1 0-2-.9-2-2V5c0-1.1.9-2 2-2h14c1.1 0 2 .9 2 2\" fill=\"none\"/><path d=\"M21 5v6.59l-3-3.01-4 4.01-4-4-4 4-3-3.01V5c0-1.1.9-2 2-2h14c1.1 0 2 .9 2 2zm-3 6.42l3 3.01V19c0 1.1-.9 2-2 2H5c-1.1 0-2-.9-2-2v-6.58l3 2.99 4-4 4 4 4-3.99z\"/>";
    private const string IconChevronLeft = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.41 7.41L14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>";
    private const string IconChevronRight = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";
    private const string IconOpenInNew = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";
    private const string IconHideImage = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M21.9,21.9l-8.49-8.49l0,0L3.59,3.59l0,0L2.1,2.1L0.69,3.51L3,5.83V19c0,1.1,0.9,2,2,2h13.17l2.31,2.31L21.9,21.9z M5,18 l3.5-4.5l2.5,3.01L12.17,15l3,3H5z M21,18.17L5.83,3H19c1.1,0,2,0.9,2,2V18.17z\"/></g>";

    /// <summary>
    /// Zero-based position in Images, kept within 0 to Count-1 for a non-empty list and reset to 0
    /// when the list is null or empty.
    /// </summary>
    private int _currentIndex;

    /// <summary>
    /// Lista de URLs de imágenes a visualizar.
    /// </summary>
    [Parameter]
    public IReadOnlyList<string> Images { get; set; }

    /// <summary>
    /// Altura del carrusel en píxeles (por defecto 180px).
    /// Ignorado si ExpandToFill es true.
    /// </summary>
    [Parameter]
    public string Height { get; set; } = "180px";

    /// <summary>
    /// Indica si el carrusel debe expandirse para llenar todo el espacio disponible en el contenedor padre.
    /// </summary>
    [Parameter]
    public bool ExpandToFill { get; set; }

    /// <summary>
    /// Evento que se dispara al hacer clic sobre la imagen actual.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnImageClick { get; set; }

    /// <summary>
    /// Runs whenever the parent passes parameters, so the index is rechecked each time Images may
    /// have been replaced. When the new list is still long enough, the index is kept rather than
    /// reset.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Images == null || Images.Count == 0)
        {
            _currentIndex = 0;
            return;
        }

        // Validación de bordes por si la lista cambia en caliente
        if (_currentIndex >= Images.Count)
        {
            // With three images and index 2, a new two-item list drops the index to 1, so the last
            // remaining image is shown instead of reading past the end.
            _currentIndex = Images.Count - 1;
        }
    }

    /// <summary>
    /// The expand class is added alongside the base class and never replaces it.
    /// </summary>
    private string GetContainerClass() =>
        ExpandToFill ? "app-image-carousel-container app-image-carousel-expand" : "app-image-carousel-container";

    /// <summary>
    /// In fixed mode Height is written verbatim into height, max-height and min-height, which pins
    /// the box to exactly that size, so it needs a CSS unit such as "180px". In expand mode the box
    /// becomes a full-size flex column, and min-height 0 lets it shrink inside a flex parent.
    /// </summary>
    private string GetContainerStyle() =>
        ExpandToFill
            ? "height: 100%; min-height: 0; display: flex; flex-direction: column; width: 100%; box-sizing: border-box;"
            : $"height: {Height}; max-height: {Height}; min-height: {Height};";

    /// <summary>
    /// In expand mode this gives the image area, or the placeholder, all remaining column space. In
    /// fixed mode it returns an empty string, which leaves the style attribute empty.
    /// </summary>
    private string GetImageBoxStyle() =>
        ExpandToFill
            ? "flex: 1 1 0; flex-grow: 1; min-height: 0; width: 100%; height: 100%;"
            : string.Empty;

    /// <summary>
    /// Returns the URL at the current index, or an empty string for a null or empty list. An
    /// out-of-range index falls back to 0 here instead of throwing.
    /// </summary>
    private string GetCurrentImage()
    {
        if (Images == null || Images.Count == 0) return string.Empty;
        if (_currentIndex < 0 || _currentIndex >= Images.Count)
        {
            _currentIndex = 0;
        }
        return Images[_currentIndex];
    }

    /// <summary>
    /// Steps back one; at index 0 it does nothing, matching the disabled previous button.
    /// </summary>
    private void PrevImage()
    {
        if (Images != null && _currentIndex > 0)
        {
            _currentIndex--;
        }
    }

    private void NextImage()
    {
        // For an empty list Count - 1 is -1, so no step happens. With 3 images the index stops at
        // 2.
        if (Images != null && _currentIndex < Images.Count - 1)
        {
            _currentIndex++;
        }
    }

    /// <summary>
    /// Both the image box and the open button call this. The callback only receives a non-blank
    /// URL, so a blank entry or a missing delegate makes the click do nothing.
    /// </summary>
    private async Task HandleImageClick()
    {
        var current = GetCurrentImage();
        if (!string.IsNullOrWhiteSpace(current))
        {
            if (OnImageClick.HasDelegate)
            {
                await OnImageClick.InvokeAsync(current);
            }
        }
    }

    /// <summary>
    /// The sequence numbers are fixed per source position so Blazor's diff can match nodes between
    /// renders. Each must stay unique and constant, and must never be computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetContainerClass());
        builder.AddAttribute(2, "style", GetContainerStyle());

        // Only a non-empty list gets the image box and controls; otherwise the else branch renders
        // the placeholder.
        if (Images != null && Images.Count > 0)
        {
            var current = GetCurrentImage();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "app-carousel-image-box app-cursor-pointer");
            builder.AddAttribute(5, "style", GetImageBoxStyle());
            // The whole box takes clicks whether or not OnImageClick has a handler;
            // HandleImageClick decides whether anything happens.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleImageClick));

            // A null, empty or whitespace entry renders a broken-image icon with a caption instead
            // of an img with an empty src.
            if (!string.IsNullOrWhiteSpace(current))
            {
                builder.OpenElement(7, "img");
                builder.AddAttribute(8, "src", current);
                builder.AddAttribute(9, "alt", "Fotografía de producto");
                builder.AddAttribute(10, "class", "app-carousel-img");
                builder.AddAttribute(11, "style", "width: 100%; height: 100%; object-fit: contain; display: block;");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "d-flex flex-column align-center justify-center u-text-muted pa-2 h-100");

                builder.OpenComponent<MudIcon>(14);
                builder.AddComponentParameter(15, "Icon", IconBrokenImage);
                builder.AddComponentParameter(16, "Size", Size.Medium);
                builder.AddComponentParameter(17, "Class", "mb-1");
                builder.CloseComponent();

                // These markup strings only insert whitespace between sibling components.
                builder.AddMarkupContent(18, "\r\n                    ");

                builder.OpenComponent<MudText>(19);
                builder.AddComponentParameter(20, "Typo", Typo.caption);
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.AddContent(22, "Imagen no disponible");
                }));
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();

            // The control row holds the previous button, a middle group with the counter chip and
            // the optional open button, then the next button.
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "app-carousel-controls");

            builder.OpenComponent<MudIconButton>(25);
            builder.AddComponentParameter(26, "Icon", IconChevronLeft);
            builder.AddComponentParameter(27, "Size", Size.Small);
            builder.AddComponentParameter(28, "Color", Color.Primary);
            builder.AddComponentParameter(29, "Variant", Variant.Outlined);
            // The disabled state mirrors the bound checked in PrevImage, so the button never
            // offers a step that would be ignored.
            builder.AddComponentParameter(30, "Disabled", _currentIndex <= 0);
            builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PrevImage));
            builder.AddComponentParameter(32, "Title", "Imagen anterior");
            builder.CloseComponent();

            builder.AddMarkupContent(33, "\r\n\r\n            ");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "d-flex align-center gap-1");

            builder.OpenComponent<MudChip<string>>(36);
            builder.AddComponentParameter(37, "Size", (Size?)Size.Small);
            builder.AddComponentParameter(38, "Variant", (Variant?)Variant.Filled);
            builder.AddComponentParameter(39, "Color", (Color?)Color.Default);
            builder.AddComponentParameter(40, "Class", "font-weight-bold ma-0");
            builder.AddComponentParameter(41, "Style", "font-size: 0.75rem; height: 24px;");
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(childBuilder =>
            {
                // Shows a one-based position: index 1 of 3 images renders "2 / 3".
                childBuilder.AddContent(43, $"{_currentIndex + 1} / {Images.Count}");
            }));
            builder.CloseComponent();

            // The open button appears only when a parent listens to OnImageClick.
            if (OnImageClick.HasDelegate)
            {
                builder.OpenComponent<MudIconButton>(44);
                builder.AddComponentParameter(45, "Icon", IconOpenInNew);
                builder.AddComponentParameter(46, "Size", Size.Small);
                builder.AddComponentParameter(47, "Color", Color.Default);
                builder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleImageClick));
                builder.AddComponentParameter(49, "Title", "Abrir en visor");
                builder.CloseComponent();
            }

            builder.CloseElement();

            builder.AddMarkupContent(50, "\r\n\r\n            ");

            builder.OpenComponent<MudIconButton>(51);
            builder.AddComponentParameter(52, "Icon", IconChevronRight);
            builder.AddComponentParameter(53, "Size", Size.Small);
            builder.AddComponentParameter(54, "Color", Color.Primary);
            builder.AddComponentParameter(55, "Variant", Variant.Outlined);
            // With 4 images this button is disabled at index 3, matching the bound checked in
            // NextImage.
            builder.AddComponentParameter(56, "Disabled", _currentIndex >= Images.Count - 1);
            builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextImage));
            builder.AddComponentParameter(58, "Title", "Siguiente imagen");
            builder.CloseComponent();

            builder.CloseElement();
        }
        else
        {
            // The placeholder reuses GetImageBoxStyle so it takes the same space as the image box
            // in expand mode.
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "app-carousel-placeholder pa-4");
            builder.AddAttribute(61, "style", GetImageBoxStyle());

            builder.OpenComponent<MudIcon>(62);
            builder.AddComponentParameter(63, "Icon", IconHideImage);
            builder.AddComponentParameter(64, "Size", Size.Large);
            builder.AddComponentParameter(65, "Class", "mb-1 opacity-60");
            builder.CloseComponent();

            builder.AddMarkupContent(66, "\r\n            ");

            builder.OpenComponent<MudText>(67);
            builder.AddComponentParameter(68, "Typo", Typo.caption);
            builder.AddComponentParameter(69, "Class", "app-text-bold");
            builder.AddAttribute(70, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddMarkupContent(71, "Sin fotografías registradas");
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        // This closes the outer container opened first. Every Open call in each branch is paired
        // with a Close, and that pairing is what keeps the tree valid.
        builder.CloseElement();
    }
}
