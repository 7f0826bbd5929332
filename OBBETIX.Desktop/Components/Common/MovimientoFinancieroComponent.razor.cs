/*
 * Renders SharedMovimientoFinanciero in place of itself, passing all seventeen of its parameters
 * straight through under the same names. It keeps no state and runs no logic of its own: the
 * amount, the Inicial preloads, the entry rules and the validity notifications all flow down to
 * the shared component, and its callbacks flow back up to whoever hosts this wrapper.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Enums;
using SharedMovimientoFinanciero = ZenvaRa.UI.Shared.Components.Finanzas.MovimientoFinancieroComponent;

namespace OBBETIX.Desktop.Components.Common;

public class MovimientoFinancieroComponent : ComponentBase
{
    /// <summary>
    /// This default wins over any default declared in the shared component, because BuildRenderTree
    /// forwards the value on every render, even when the parent never sets it.
    /// </summary>
    [Parameter] public string Tipo { get; set; } = "EGRESO";
    
    [Parameter] public decimal MontoSugerido { get; set; }
    [Parameter] public EventCallback<decimal> MontoSugeridoChanged { get; set; }
    [Parameter] public bool MontoSugeridoEditable { get; set; } = true;

    /// <summary>
    /// Like Tipo, it is forwarded on every render, so the shared component's own default for it
    /// never applies.
    /// </summary>
    [Parameter] public string ModuloOrigen { get; set; } = "GASTO";
    [Parameter] public int ReferenciaId { get; set; }
    
    [Parameter] public string DescripcionPredeterminada { get; set; } = string.Empty;
    [Parameter] public bool ReadOnly { get; set; }

    // Precargas de estado previo
    [Parameter] public int? FormaPagoIdInicial { get; set; }
    /// <summary>
    /// A null Inicial value is forwarded as null, which leaves the shared component to decide what
    /// an absent preload means.
    /// </summary>
    [Parameter] public string? FormaPagoNombreInicial { get; set; }
    [Parameter] public string? MonedaInicial { get; set; }
    [Parameter] public string? NumeroOperacionInicial { get; set; }
    
    // Reglas de ingreso
    [Parameter] public bool ReferenciaOpcional { get; set; }
    [Parameter] public bool SoloEfectivo { get; set; }
    [Parameter] public bool ModoAdministrativo { get; set; }

    [Parameter] public EventCallback<MovimientoFinancieroData> OnMovimientoValido { get; set; }
    [Parameter] public EventCallback<bool> OnEstadoValidezChanged { get; set; }

    /// <summary>
    /// There are no branches here, so each render emits the same eighteen frames with sequence
    /// numbers 0 to 17 in the same order, and the diff can match each parameter by its number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SharedMovimientoFinanciero>(0);
        builder.AddComponentParameter(1, nameof(Tipo), Tipo);
        builder.AddComponentParameter(2, nameof(MontoSugerido), MontoSugerido);
        // Each callback is rebuilt through EventCallback.Factory with this component as receiver
        // before it is handed down. A callback the parent left unset is forwarded as well.
        builder.AddComponentParameter(3, nameof(MontoSugeridoChanged), EventCallback.Factory.Create<decimal>(this, MontoSugeridoChanged));
        builder.AddComponentParameter(4, nameof(MontoSugeridoEditable), MontoSugeridoEditable);
        builder.AddComponentParameter(5, nameof(ModuloOrigen), ModuloOrigen);
        builder.AddComponentParameter(6, nameof(ReferenciaId), ReferenciaId);
        builder.AddComponentParameter(7, nameof(DescripcionPredeterminada), DescripcionPredeterminada);
        builder.AddComponentParameter(8, nameof(ReadOnly), ReadOnly);
        builder.AddComponentParameter(9, nameof(FormaPagoIdInicial), FormaPagoIdInicial);
        builder.AddComponentParameter(10, nameof(FormaPagoNombreInicial), FormaPagoNombreInicial);
        builder.AddComponentParameter(11, nameof(MonedaInicial), MonedaInicial);
        builder.AddComponentParameter(12, nameof(NumeroOperacionInicial), NumeroOperacionInicial);
        builder.AddComponentParameter(13, nameof(ReferenciaOpcional), ReferenciaOpcional);
        builder.AddComponentParameter(14, nameof(SoloEfectivo), SoloEfectivo);
        builder.AddComponentParameter(15, nameof(ModoAdministrativo), ModoAdministrativo);
        builder.AddComponentParameter(16, nameof(OnMovimientoValido), EventCallback.Factory.Create<MovimientoFinancieroData>(this, OnMovimientoValido));
        builder.AddComponentParameter(17, nameof(OnEstadoValidezChanged), EventCallback.Factory.Create<bool>(this, OnEstadoValidezChanged));
        builder.CloseComponent();
    }
}
