/*
 * Renders one table row for the sale cart and one for the inline payments of the NuevaVenta page,
 * writing MudTd cells straight into a RenderTreeBuilder. Each template gets the page in Owner and
 * the row object in context before Render runs, and Render reads both without null checks. Cell
 * contents are RenderFragment lambdas over locals. The quantity and delete controls send changes
 * back to page methods through EventCallbacks bound to the page, so the page re-renders after
 * each. Sequence numbers are fixed literals, which lets Blazor's diff match the same cell across
 * renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.Desktop.Services.State;

namespace OBBETIX.Desktop.Components.Pages.Ventas;

public partial class NuevaVenta
{
    // Filas de las tablas de BuildRenderTree (carrito 307-357, pagos 487-536).
    private sealed class CartLineRowTemplate
    {
        /// <summary>
        /// Must be set to the page before Render; the callbacks built in Render call its methods
        /// and use it as the event receiver.
        /// </summary>
        public NuevaVenta Owner = default!;
        /// <summary>
        /// The cart line this row draws; must be set before Render.
        /// </summary>
        public VentaCartLineItemState context = default!;

        public void Render(RenderTreeBuilder builder)
        {
            // Copied to locals so each cell lambda captures the values present when Render ran; a
            // later assignment to the fields does not change fragments already built.
            var owner = Owner;
            var item = context;

            builder.OpenComponent<MudTd>(307);
            builder.AddComponentParameter(308, "DataLabel", "Descripción");
            builder.AddAttribute(309, "ChildContent", (RenderFragment)(cell =>
            {
                // Name in bold, then presentation and its unit count, so a line renders as '<name>
                // - Caja (12 un.)'.
                cell.OpenElement(310, "strong");
                cell.AddContent(311, item.Producto.NombreProducto);
                cell.CloseElement();
                cell.AddContent(312, " - ");
                cell.AddContent(313, item.Presentacion.Descripcion);
                cell.AddContent(314, " (");
                cell.AddContent(315, item.Presentacion.Unidades);
                cell.AddContent(316, " un.)");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(318);
            builder.AddComponentParameter(319, "DataLabel", "Precio V.");
            builder.AddComponentParameter(320, "Class", "text-right");
            builder.AddComponentParameter(321, "Style", "width: 185px;");
            // N2 gives two decimals with group separators by current culture, e.g. 1234.5 shows as
            // 1,234.50 under en-US.
            builder.AddAttribute(322, "ChildContent", (RenderFragment)(cell => cell.AddContent(323, item.PrecioUnitario.ToString("N2"))));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(325);
            builder.AddComponentParameter(326, "DataLabel", "Cantidad");
            builder.AddComponentParameter(327, "Class", "text-right");
            builder.AddComponentParameter(328, "Style", "width: 185px;");
            builder.AddAttribute(329, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenElement(330, "div");
                cell.AddAttribute(331, "class", "d-flex justify-end");
                // The field shows Cantidad but does not bind it: each edit goes to
                // OnCantidadCarritoChanged with this line, and Min 1 keeps the value from going
                // below one.
                cell.OpenComponent<MudNumericField<int>>(332);
                cell.AddComponentParameter(333, "Value", item.Cantidad);
                cell.AddComponentParameter(334, "ValueChanged", EventCallback.Factory.Create<int>(owner, (int val) => owner.OnCantidadCarritoChanged(item, val)));
                cell.AddComponentParameter(335, "Min", 1);
                cell.AddComponentParameter(336, "Margin", Margin.Dense);
                cell.AddComponentParameter(337, "Style", "max-width: 100%;");
                cell.AddComponentParameter(338, "InputClass", "mud-text-align-right");
                cell.AddComponentParameter(339, "InputStyle", "padding-right: 15px;");
                cell.CloseComponent();
                cell.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(341);
            builder.AddComponentParameter(342, "DataLabel", "SubTotal");
            builder.AddComponentParameter(343, "Class", "text-right");
            builder.AddComponentParameter(344, "Style", "width: 185px;");
            builder.AddAttribute(345, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenElement(346, "strong");
                cell.AddContent(347, item.Subtotal.ToString("N2"));
                cell.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(349);
            builder.AddComponentParameter(350, "Class", "app-col-action-icon");
            builder.AddComponentParameter(351, "Style", "width: 50px;");
            builder.AddAttribute(352, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudIconButton>(353);
                cell.AddComponentParameter(354, "Icon", Icons.Material.Filled.Delete);
                cell.AddComponentParameter(355, "Size", Size.Small);
                cell.AddComponentParameter(356, "Color", Color.Error);
                // Deletes through the page with the captured item, so the click removes the line
                // this row was drawn for.
                cell.AddComponentParameter(357, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, () => owner.RemoverDelCarrito(item)));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Row for an inline payment, with the same contract as the cart row: Owner and context are set
    /// before Render.
    /// </summary>
    private sealed class PagoInlineRowTemplate
    {
        public NuevaVenta Owner = default!;
        public VentaPagoInlineState context = default!;

        public void Render(RenderTreeBuilder builder)
        {
            var owner = Owner;
            var pago = context;

            builder.OpenComponent<MudTd>(487);
            builder.AddComponentParameter(488, "DataLabel", "Forma de Pago");
            builder.AddAttribute(489, "ChildContent", (RenderFragment)(cell =>
            {
                cell.AddContent(490, pago.FormaPagoNombre);
                // The operation number is added in a muted span only when it has visible text,
                // e.g. '(00123)' after the method name; sequence numbers 491 to 493 occur only in
                // that branch, so the diff sees the span appear or vanish.
                if (!string.IsNullOrWhiteSpace(pago.NumeroOperacion))
                {
                    cell.OpenElement(491, "span");
                    cell.AddAttribute(492, "class", "fs-11 u-text-muted ml-1");
                    cell.AddContent(493, "(" + pago.NumeroOperacion + ")");
                    cell.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(495);
            builder.AddComponentParameter(496, "DataLabel", "Moneda");
            builder.AddAttribute(497, "ChildContent", (RenderFragment)(cell => cell.AddContent(498, pago.Moneda)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(500);
            builder.AddComponentParameter(501, "DataLabel", "Tasa");
            // G29 prints the rate without trailing zeros, e.g. 3.6500 shows as 3.65, unlike the N2
            // used for amounts.
            builder.AddAttribute(502, "ChildContent", (RenderFragment)(cell => cell.AddContent(503, pago.TasaCambio.ToString("G29"))));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(505);
            builder.AddComponentParameter(506, "DataLabel", "Monto");
            builder.AddComponentParameter(507, "Class", "text-right");
            builder.AddAttribute(508, "ChildContent", (RenderFragment)(cell => cell.AddContent(509, pago.Monto.ToString("N2"))));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(511);
            builder.AddComponentParameter(512, "DataLabel", "Equiv. Base");
            builder.AddComponentParameter(513, "Class", "text-right");
            builder.AddAttribute(514, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenElement(515, "strong");
                // MontoBase is shown bold, set apart from the plain Monto cell before it.
                cell.AddContent(516, pago.MontoBase.ToString("N2"));
                cell.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(530);
            builder.AddComponentParameter(531, "Class", "app-col-action-icon");
            builder.AddAttribute(532, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudIconButton>(533);
                cell.AddComponentParameter(534, "Icon", Icons.Material.Filled.Delete);
                cell.AddComponentParameter(535, "Size", Size.Small);
                cell.AddComponentParameter(536, "Color", Color.Error);
                // Removes the payment through RemoverPagoInline with the captured row.
                cell.AddComponentParameter(537, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, () => owner.RemoverPagoInline(pago)));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
