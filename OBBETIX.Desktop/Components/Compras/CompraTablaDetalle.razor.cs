/*
 * Renders a purchase-order cart as a MudTable with one row per line item, showing product data, an
 * editable presentation quantity, unit totals, invoice costs, CBM, an optional per-unit cost
 * allocation, the real cost per product, the subtotal and edit/delete buttons. The component
 * changes no cart data itself: quantity edits and edit or remove clicks are passed to the parent
 * through EventCallbacks, and new values appear only when the parent passes updated parameters.
 * The per-unit allocation comes from a delegate the parent supplies. When TotalCostos is positive,
 * both the header and every row gain the allocation column, so their column counts stay aligned.
 * The markup is built by hand with RenderTreeBuilder.
 */
using OBBETIX.Desktop.Extensions;
using OBBETIX.Desktop.Services.State;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Compras;

public class CompraTablaDetalle : ComponentBase
{
    /// <summary>
    /// Passed straight to MudTable as Items. It defaults to an empty list, so with no value from
    /// the parent the table shows the NoRecordsContent message.
    /// </summary>
    [Parameter] public List<CompraCartLineItemState> CartLines { get; set; } = new();
    /// <summary>
    /// Only used here as a switch: a value above zero adds the Prorrateo/Unid column to both the
    /// header and the rows.
    /// </summary>
    [Parameter] public decimal TotalCostos { get; set; }
    [Parameter] public decimal TotalProductos { get; set; }

    /// <summary>
    /// Carries the row's item together with the requested quantity, and is only raised by
    /// OnCantidadChanged for values above zero.
    /// </summary>
    [Parameter] public EventCallback<(CompraCartLineItemState Item, int NuevaCantidad)> OnCantidadItemChanged { get; set; }
    [Parameter] public EventCallback<CompraCartLineItemState> OnEditarDelCarrito { get; set; }
    [Parameter] public EventCallback<CompraCartLineItemState> OnRemoverDelCarrito { get; set; }

    /// <summary>
    /// Supplies the allocated cost per unit for a line. When it is null, the allocation counts as
    /// zero.
    /// </summary>
    [Parameter] public Func<CompraCartLineItemState, decimal>? CalcularProrrateoFunc { get; set; }

    /// <summary>
    /// Returning 0 when no delegate is set makes the real cost fall back to the plain invoice cost
    /// per product.
    /// </summary>
    private decimal ObtenerProrrateoUnitario(CompraCartLineItemState item)
    {
        if (CalcularProrrateoFunc == null) return 0;
        return CalcularProrrateoFunc(item);
    }

    /// <summary>
    /// For example, a base invoice cost of 10.00 plus an allocation of 1.50 gives 11.50, which
    /// appears in the Costo Real/Prod chip.
    /// </summary>
    private decimal ObtenerCostoRealPorProducto(CompraCartLineItemState item)
    {
        return item.CostoBaseUnitarioFactura + ObtenerProrrateoUnitario(item);
    }

    /// <summary>
    /// Drops zero or negative values, such as a typed 0, so the parent never receives a
    /// non-positive quantity. The field's shown value still comes from item.CantidadPresentacion,
    /// so a dropped value is not stored anywhere.
    /// </summary>
    private async Task OnCantidadChanged(CompraCartLineItemState item, int newCant)
    {
        if (newCant <= 0) return;
        await OnCantidadItemChanged.InvokeAsync((item, newCant));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants at each call site. Blazor's diffing matches frames
        // by them between renders, so they should stay stable when this code is edited.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "compra-table-container");
        builder.OpenComponent<MudTable<CompraCartLineItemState>>(2);
        builder.AddComponentParameter(3, "Items", CartLines);
        builder.AddComponentParameter(4, "Class", "compra-detail-table v2-table-header");
        builder.AddComponentParameter(5, "Dense", true);
        builder.AddComponentParameter(6, "Hover", true);
        builder.AddComponentParameter(7, "Striped", true);
        builder.AddComponentParameter(8, "Elevation", 0);
        builder.AddComponentParameter(9, "FixedHeader", true);
        builder.AddComponentParameter(10, "Height", "100%");
        // HeaderContent and NoRecordsContent are plain fragments. RowTemplate is a generic
        // fragment that MudTable calls once per item in CartLines.
        builder.AddAttribute(11, "HeaderContent", (RenderFragment)RenderHeader);
        // For each item this yields a fragment that hands the row's builder and that item to
        // RenderRow.
        builder.AddAttribute(12, "RowTemplate", (RenderFragment<CompraCartLineItemState>)(item => rowBuilder => RenderRow(rowBuilder, item)));
        builder.AddAttribute(13, "NoRecordsContent", (RenderFragment)RenderNoRecords);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The header order must match the cell order in RenderRow. The TotalCostos check repeats the
    /// one in RenderRow so the columns line up.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        AddHeader(builder, "Código", null);
        AddHeader(builder, "Producto", null);
        AddHeader(builder, "Presentación", null);
        AddHeader(builder, "Link", "text-center");
        AddHeader(builder, "Cant. Pres.", "text-center");
        AddHeader(builder, "Total Unid.", "text-center");
        AddHeader(builder, "Costo Fact.", "text-right");
        AddHeader(builder, "Costo/Prod (Fact.)", "text-right");
        AddHeader(builder, "CBM (m³)", "text-right");
        if (TotalCostos > 0)
        {
            AddHeader(builder, "Prorrateo/Unid", "text-right");
        }
        AddHeader(builder, "Costo Real/Prod", "text-right");
        AddHeader(builder, "Subtotal", "text-right");

        // Empty header cell for the actions column that RenderRow adds last.
        builder.OpenComponent<MudTh>(0);
        builder.AddComponentParameter(1, "Class", "text-center");
        builder.CloseComponent();
    }

    /// <summary>
    /// When cssClass is null, no Class parameter is set, so the cell keeps MudTh's default styling.
    /// </summary>
    private static void AddHeader(RenderTreeBuilder builder, string text, string? cssClass)
    {
        builder.OpenComponent<MudTh>(0);
        if (cssClass != null)
        {
            builder.AddComponentParameter(1, "Class", cssClass);
        }
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, text)));
        builder.CloseComponent();
    }

    private void RenderRow(RenderTreeBuilder builder, CompraCartLineItemState item)
    {
        // The DataLabel strings repeat the header texts, giving each cell its label in MudTable's
        // stacked layout.
        AddCell(builder, "Código", null, content => content.AddContent(0, item.Producto.Codigo));

        AddCell(builder, "Producto", null, content =>
        {
            content.OpenElement(0, "span");
            content.AddAttribute(1, "class", "app-text-bold");
            content.AddContent(2, item.Producto.NombreProducto);
            content.CloseElement();
        });

        // With a presentation whose Descripcion is "Caja" and 12 units per presentation, the text
        // becomes "Caja (12 un.)". Without a presentation it always reads "UND (1 un.)".
        var presentacion = item.Presentacion != null
            ? $"{item.Presentacion.Descripcion} ({item.UnidadesPorPresentacion} un.)"
            : "UND (1 un.)";
        AddCell(builder, "Presentación", null, content => AddChip(content, presentacion, Color.Secondary, Variant.Text, "ma-0 py-0"));

        AddCell(builder, "Link", "text-center", content => RenderLink(content, item));

        AddCell(builder, "Cant. Pres.", "text-center", content =>
        {
            // Value and ValueChanged are wired by hand rather than bound. A change goes up through
            // OnCantidadChanged and never writes to the item here.
            content.OpenComponent<MudNumericField<int>>(0);
            content.AddComponentParameter(1, "Value", item.CantidadPresentacion);
            // Creating the callback with this as receiver makes this component re-render after the
            // handler finishes.
            content.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<int>(this, val => OnCantidadChanged(item, val)));
            content.AddComponentParameter(3, "Min", 1);
            content.AddComponentParameter(4, "Margin", Margin.Dense);
            content.AddComponentParameter(5, "Class", "mx-auto");
            content.CloseComponent();
        });

        // Bold total of base units for the line, read from the item as is.
        AddCell(builder, "Total Unid.", "text-center", content =>
        {
            content.OpenElement(0, "b");
            content.AddContent(1, item.CantidadBaseTotal);
            content.CloseElement();
        });

        AddCell(builder, "Costo Fact.", "text-right", content => content.AddContent(0, item.CostoUnitario.ToBaseCurrencyFormat()));

        AddCell(builder, "Costo/Prod (Fact.)", "text-right", content =>
        {
            content.OpenElement(0, "span");
            content.AddAttribute(1, "class", "color-primary app-text-semibold");
            content.AddContent(2, item.CostoBaseUnitarioFactura.ToBaseCurrencyFormat());
            content.CloseElement();
        });

        // Formatted with four decimals, so 0.5 shows as "0.5000", using the current culture's
        // separators.
        AddCell(builder, "CBM", "text-right", content => content.AddContent(0, item.CBM.ToString("N4")));

        // Same condition as in RenderHeader. If only one of the two changes, the cells shift under
        // the wrong headers.
        if (TotalCostos > 0)
        {
            AddCell(builder, "Prorrateo/Unid", "text-right", content =>
            {
                content.OpenElement(0, "span");
                content.AddAttribute(1, "class", "compra-impact-chip");
                content.AddContent(2, "+ ");
                // The "+ " prefix marks the allocation as an amount added on top of the invoice
                // cost.
                content.AddContent(3, ObtenerProrrateoUnitario(item).ToBaseCurrencyFormat());
                content.CloseElement();
            });
        }

        AddCell(builder, "Costo Real/Prod", "text-right", content =>
            AddChip(content, ObtenerCostoRealPorProducto(item).ToBaseCurrencyFormat(), Color.Success, Variant.Filled, "ma-0 app-text-bold"));

        AddCell(builder, "Subtotal", "text-right", content =>
        {
            content.OpenElement(0, "strong");
            content.AddContent(1, item.Subtotal.ToBaseCurrencyFormat());
            content.CloseElement();
        });

        // A null dataLabel skips the DataLabel parameter for the actions cell.
        AddCell(builder, null, "text-center", content => RenderActions(content, item));
    }

    /// <summary>
    /// Wraps any fragment in a MudTd, adding DataLabel and Class only when they are non-null.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, string? dataLabel, string? cssClass, RenderFragment childContent)
    {
        builder.OpenComponent<MudTd>(0);
        if (dataLabel != null)
        {
            builder.AddComponentParameter(1, "DataLabel", dataLabel);
        }
        if (cssClass != null)
        {
            builder.AddComponentParameter(2, "Class", cssClass);
        }
        builder.AddAttribute(3, "ChildContent", childContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Small chip showing a single text, used for the presentation and the real-cost values.
    /// </summary>
    private static void AddChip(RenderTreeBuilder builder, string text, Color color, Variant variant, string cssClass)
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Size", (Size?)Size.Small);
        builder.AddComponentParameter(2, "Color", (Color?)color);
        builder.AddComponentParameter(3, "Variant", (Variant?)variant);
        builder.AddComponentParameter(4, "Class", cssClass);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// A link that is not blank becomes an icon button inside a tooltip that opens the ad in a new
    /// tab. Otherwise a muted dash is shown. The early return keeps the two branches exclusive.
    /// </summary>
    private static void RenderLink(RenderTreeBuilder builder, CompraCartLineItemState item)
    {
        if (!string.IsNullOrWhiteSpace(item.LinkAnuncio))
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Text", "Ver Anuncio / Publicación");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudIconButton>(3);
                content.AddComponentParameter(4, "Icon", Icons.Material.Filled.OpenInNew);
                content.AddComponentParameter(5, "Size", Size.Small);
                content.AddComponentParameter(6, "Color", Color.Primary);
                content.AddComponentParameter(7, "Href", item.LinkAnuncio);
                content.AddComponentParameter(8, "Target", "_blank");
                content.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        // The sequence numbers here continue after the first branch's numbers, so the two
        // alternatives never share a number.
        builder.OpenComponent<MudText>(9);
        builder.AddComponentParameter(10, "Typo", Typo.caption);
        builder.AddComponentParameter(11, "Class", "u-text-muted");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, "-")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each button's callback captures this row's item, so the parent receives the exact line that
    /// was clicked.
    /// </summary>
    private void RenderActions(RenderTreeBuilder builder, CompraCartLineItemState item)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 0);
        builder.AddComponentParameter(3, "Justify", (Justify?)Justify.Center);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIconButton>(5);
            content.AddComponentParameter(6, "Icon", Icons.Material.Filled.Edit);
            content.AddComponentParameter(7, "Size", Size.Small);
            content.AddComponentParameter(8, "Color", Color.Primary);
            content.AddComponentParameter(9, "Title", "Editar producto de la orden");
            content.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditarDelCarrito.InvokeAsync(item)));
            content.CloseComponent();

            content.OpenComponent<MudIconButton>(11);
            content.AddComponentParameter(12, "Icon", Icons.Material.Filled.Delete);
            content.AddComponentParameter(13, "Size", Size.Small);
            content.AddComponentParameter(14, "Color", Color.Error);
            content.AddComponentParameter(15, "Title", "Eliminar producto de la orden");
            content.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoverDelCarrito.InvokeAsync(item)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shown by MudTable in place of rows when CartLines has no items.
    /// </summary>
    private static void RenderNoRecords(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "Class", "pa-6 u-text-muted text-center");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, "Sin productos en la orden de compra.")));
        builder.CloseComponent();
    }
}
