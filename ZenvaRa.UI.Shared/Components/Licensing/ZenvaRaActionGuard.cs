using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Licensing.Servicios;

namespace ZenvaRa.UI.Shared.Components.Licensing;

/// <summary>
/// Guarda de control de acciones para Modo Solo Lectura de ZenvaRa.UI.Shared:
/// - Sin Modo Solo Lectura: renderiza el contenido tal cual.
/// - En modo Solo Lectura <b>SIN FullFormNotice</b>: deshabilita el contenido
///   envolviéndolo en un <c>&lt;fieldset disabled&gt;</c>, detiene la propagación de clics y muestra un MudTooltip
///   de hover "Función no disponible en Modo Solo Lectura".
/// - En modo Solo Lectura <b>CON FullFormNotice</b>: no deshabilita campos ni aplica tooltip,
///   muestra el aviso de solo lectura y envuelve el contenido con atenuación visual (<c>zenvara-form-readonly-dimmed</c>).
/// - Suscripción a eventos globales de <see cref="ILicenciaStateService"/>
///   con desuscripción en <see cref="IDisposable.Dispose"/>.
/// </summary>
public class ZenvaRaActionGuard : ComponentBase, IDisposable
{
    /// <summary>
    /// Contenido de la vista o formulario que se desea proteger.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Nombre del negocio o sistema mostrado en la pantalla densa de bloqueo.
    /// Por defecto toma el nombre de distribución del portal ("OBBETIX Soft").
    /// </summary>
    [Parameter]
    public string SistemaNombre { get; set; } = "OBBETIX Soft";

    /// <summary>
    /// URL de redirección oficial a la plataforma ZenvaRa Web para planes corporativos de suscripción.
    /// </summary>
    [Parameter]
    public string ZenvaRaWebUrl { get; set; } = "https://portal-web.example";

    /// <summary>
    /// Configuración de despliegue:
    /// <c>false</c> (Default) → Guarda Hover/Tooltip deshabilitando controles e interacciones de clics/envío de formularios.
    /// <c>true</c> → Guarda de Fullform: Renderiza aviso con enlace a ZenvaRaWeb + Wrapper visual atenuador sin disabled visual.
    /// </summary>
    [Parameter]
    public bool FullFormNotice { get; set; }

    [Inject]
    private ILicenciaStateService LicenciaState { get; set; } = default!;

    protected override void OnInitialized()
    {
        LicenciaState.OnLicenciaStateChanged += HandleStateChanged;
    }

    private void HandleStateChanged()
    {
        // The handler returns void, so the InvokeAsync task is discarded and any failure it
        // carries is not observed here.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        LicenciaState.OnLicenciaStateChanged -= HandleStateChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Read on every render, so the re-render after OnLicenciaStateChanged switches between
        // normal, notice and disabled modes without rebuilding the component.
        if (!LicenciaState.EsSoloLectura)
        {
            builder.AddContent(0, ChildContent);
            return;
        }

        // In this mode nothing is disabled or intercepted; the controls stay usable, and only the
        // notice and the dimming class mark the read-only state.
        if (FullFormNotice)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "zenvara-form-readonly-container");

            builder.OpenComponent<ZenvaRaReadOnlyNotice>(3);
            builder.AddComponentParameter(4, "SistemaNombre", SistemaNombre);
            builder.AddComponentParameter(5, "ZenvaRaWebUrl", ZenvaRaWebUrl);
            builder.CloseComponent();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "zenvara-form-readonly-dimmed");
            builder.AddContent(8, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
            return;
        }

        // This fragment becomes the tooltip's child, so hovering anywhere over the disabled
        // wrapper shows the hint. It has its own builder, so its sequence numbers start again at
        // 0.
        RenderFragment disabledContent = inner =>
        {
            inner.OpenElement(0, "div");
            inner.AddAttribute(1, "class", "zenvara-action-disabled-wrapper");
            // Clicks inside the wrapper do not bubble past it to ancestor handlers.
            inner.AddEventStopPropagationAttribute(2, "onclick", true);

            inner.OpenElement(3, "fieldset");
            // In HTML, a disabled fieldset disables every form control it contains, so inputs and
            // submit buttons cannot be used or submit the form.
            inner.AddAttribute(4, "disabled", "disabled");
            inner.AddAttribute(5, "class", "zenvara-disabled-fieldset");
            inner.AddContent(6, ChildContent);
            inner.CloseElement();

            inner.CloseElement();
        };

        // Each call site keeps its own fixed sequence number across the three branches, so the
        // diff can match frames when the mode changes.
        builder.OpenComponent<MudTooltip>(9);
        builder.AddComponentParameter(10, "Text", "Función no disponible en Modo Solo Lectura. Renueva tu membresía para habilitar.");
        builder.AddComponentParameter(11, "Arrow", true);
        builder.AddComponentParameter(12, "Placement", Placement.Start);
        builder.AddAttribute(13, "ChildContent", disabledContent);
        builder.CloseComponent();
    }
}
