/*
 * Declares the settings of a Blazor button component: label text, optional icon, HTML button type,
 * extra CSS classes, disabled and loading flags, a click callback and optional inner content.
 */
namespace ZenvaRa.UI.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

public partial class BotonPrimario
{
    // Personalización
    [Parameter] public string Texto { get; set; } = "Aceptar";
    [Parameter] public string? Icon { get; set; }
    /// <summary>
    /// No check in this class limits Type to the three listed values; any string is accepted.
    /// </summary>
    [Parameter] public string Type { get; set; } = "button"; // button, submit, reset
    [Parameter] public string Class { get; set; } = ""; // Para clases adicionales

    // Estado
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool IsLoading { get; set; } // Muestra spinner

    // Eventos
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    // Contenido adicional
    [Parameter] public RenderFragment? ChildContent { get; set; }
}
