/*
 * Renders the returns and supplier credit notes panel for one purchase, choosing one of four views
 * from the parameters: a prompt when no purchase is selected, a spinner while loading, an
 * empty-state message when the list is empty, or a MudTable of returns. BuildRenderTree writes the
 * tree by hand. The helper methods write into the same builder, or into child fragments, and rely
 * on regions or their own fragments to keep their sequence numbers apart from the caller's. The
 * parent supplies all state through parameters, and the component holds no state of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using ZenvaRa.Compras.Shared.DTOs;

namespace ZenvaRa.Compras.UI.Components;

public class VerComprasDetalleDevoluciones : ComponentBase
{
    /// <summary>
    /// SVG path markup passed as the MudIcon Icon value in the state where no purchase is selected.
    /// </summary>
    private const string IconoSinSeleccion =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7 0c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm4 12h-4v3l-5-5 5-5v3h4v4z\"/>";

    /// <summary>
    /// SVG path markup for the state where the selected purchase has no returns.
    /// </summary>
    private const string IconoSinDevoluciones =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 7l-1.41-1.41-6.34 6.34 1.41 1.41L18 7zm4.24-1.41L11.66 16.17 7.48 12l-1.41 1.41L11.66 19l12-12-1.42-1.41zM.41 13.41L6 19l1.41-1.41L1.83 12 .41 13.41z\"/>";

    [Parameter] public CompraItemDTO? CompraSeleccionada { get; set; }
    [Parameter] public bool IsLoading { get; set; }
    /// <summary>
    /// Defaults to an empty list, so when the parent omits this parameter the Count check shows the
    /// empty state.
    /// </summary>
    [Parameter] public List<VerComprasDetalleDevolucionDTO> Devoluciones { get; set; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "obbetix-compras-split-col");

        // The branches are checked in order, so a missing purchase wins over IsLoading, and the
        // loading spinner hides any stale rows.
        if (CompraSeleccionada is null)
        {
            // The region gives RenderEstadoVacio its own sequence-number scope, so its numbers
            // starting at 0 do not clash with this method's numbers.
            builder.OpenRegion(2);
            RenderEstadoVacio(builder, IconoSinSeleccion, "Ninguna compra seleccionada");
            builder.CloseRegion();
        }
        else if (IsLoading)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex align-center justify-center pa-6");
            builder.OpenComponent<MudProgressCircular>(5);
            builder.AddComponentParameter(6, "Indeterminate", true);
            builder.AddComponentParameter(7, "Size", Size.Medium);
            builder.AddComponentParameter(8, "Color", Color.Primary);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (Devoluciones.Count == 0)
        {
            // A second region with a different sequence number lets the same helper render again
            // without clashing with the region at sequence 2.
            builder.OpenRegion(9);
            RenderEstadoVacio(builder, IconoSinDevoluciones, "Sin devoluciones ni notas de crédito");
            builder.CloseRegion();
        }
        else
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "flex-grow-1 overflow-auto");
            builder.OpenComponent<MudTable<VerComprasDetalleDevolucionDTO>>(12);
            builder.AddComponentParameter(13, "Items", Devoluciones);
            builder.AddComponentParameter(14, "Dense", true);
            builder.AddComponentParameter(15, "Hover", true);
            builder.AddComponentParameter(16, "Striped", true);
            builder.AddComponentParameter(17, "Elevation", 0);
            builder.AddComponentParameter(18, "FixedHeader", true);
            builder.AddComponentParameter(19, "Class", "v2-table-header");
            builder.AddAttribute(20, "HeaderContent", (RenderFragment)RenderEncabezado);
            // RowTemplate is curried: MudTable calls it once per item to get a fragment, and that
            // fragment calls RenderFila with the row's builder and item.
            builder.AddAttribute(21, "RowTemplate", (RenderFragment<VerComprasDetalleDevolucionDTO>)(devolucion => fila => RenderFila(fila, devolucion)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private static void RenderEstadoVacio(RenderTreeBuilder builder, string icono, string mensaje)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "obbetix-compras-empty-state");
        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", icono);
        builder.AddComponentParameter(4, "Size", Size.Medium);
        builder.AddComponentParameter(5, "Class", "mb-2 u-text-muted");
        builder.CloseComponent();
        builder.OpenComponent<MudText>(6);
        builder.AddComponentParameter(7, "Typo", Typo.body2);
        builder.AddComponentParameter(8, "Class", "app-text-bold");
        // The message goes in as text content, so the builder escapes it rather than rendering it
        // as markup.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(contenido => contenido.AddContent(0, mensaje)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private static void RenderEncabezado(RenderTreeBuilder builder)
    {
        RenderTh(builder, 0, "Fecha", null);
        RenderTh(builder, 1, "N° Nota de Crédito", null);
        RenderTh(builder, 2, "Motivo", null);
        RenderTh(builder, 3, "Monto Reversado", "text-right");
    }

    /// <summary>
    /// Each header cell is wrapped in a region keyed by the caller's index, so the four calls can
    /// all reuse sequence numbers 0 to 2.
    /// </summary>
    private static void RenderTh(RenderTreeBuilder builder, int region, string titulo, string? clase)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<MudTh>(0);
        // A null class omits the Class parameter entirely, so MudTh keeps its default instead of
        // receiving an empty value.
        if (clase is not null)
        {
            builder.AddComponentParameter(1, "Class", clase);
        }
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido => contenido.AddContent(0, titulo)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each MudTd uses a DataLabel equal to its header text, which MudTable can show as the cell
    /// label in its stacked small-screen layout.
    /// </summary>
    private static void RenderFila(RenderTreeBuilder builder, VerComprasDetalleDevolucionDTO devolucion)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", "Fecha");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
            contenido.AddContent(0, devolucion.FechaDevolucion.ToString("dd/MM/yyyy"))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(3);
        builder.AddComponentParameter(4, "DataLabel", "N° Nota de Crédito");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(contenido =>
        {
            contenido.OpenElement(0, "b");
            contenido.AddContent(1, devolucion.NumeroNotaCreditoProveedor);
            contenido.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(6);
        builder.AddComponentParameter(7, "DataLabel", "Motivo");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(contenido =>
            contenido.AddContent(0, devolucion.Motivo)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(9);
        builder.AddComponentParameter(10, "DataLabel", "Monto Reversado");
        builder.AddComponentParameter(11, "Class", "text-right font-weight-bold text-error");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(contenido =>
            contenido.AddContent(0, devolucion.MontoTotalReversado.ToString("N2"))));
        builder.CloseComponent();
    }
}
