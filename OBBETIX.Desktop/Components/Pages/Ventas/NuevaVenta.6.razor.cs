/*
 * Part of the NuevaVenta page: builds the sale action buttons, the cart table rows and the
 * payment-method and currency select options by hand with RenderTreeBuilder. It also holds UI
 * state for the sale type, the payment-method list, the chosen currency and the inline payment
 * inputs. Cart lines, subtotal and total are read from the shared State object on every access, so
 * each render shows its current values. Whether a button is enabled depends on TipoVenta, on
 * whether the cart has lines, and on TotalPagadoInline compared with the sale total. Clicks and
 * value changes are routed to handlers such as ProcesarVentaAsync, OnCantidadCarritoChanged and
 * RemoverDelCarrito.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using QRCoder;
using OBBETIX.Desktop.Services;
using OBBETIX.Desktop.Services.Ventas;
using OBBETIX.Desktop.Services.State;
using OBBETIX.Desktop.Services.Printing;
using OBBETIX.Desktop.Components.Forms.Common;
using OBBETIX.Desktop.Components.Pages.Inventario;
using OBBETIX.StoreLogic.Contracts;
using OBBETIX.StoreLogic.Entities.Sales;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Sales.Enum;
using OBBETIX.StoreLogic.Entities.Inventory.Enum;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.UI.Shared.Components.Licensing;
using System.Security.Cryptography;

namespace OBBETIX.Desktop.Components.Pages.Ventas;

public partial class NuevaVenta : ComponentBase, IDisposable
{
    /// <summary>
    /// Filled by CapturarSelectorProducto when the component reference is captured. It stays null
    /// until that has happened, so any code that reads it must allow for null.
    /// </summary>
    private SelectorProductoControl? _selectorProductoControl;

      // Estado de UI
    private string TipoVenta { get; set; } = "CREDITO";
    /// <summary>
    /// Source of the items built in RenderOpcionesFormaPago. While this list is empty, the select
    /// shows no options.
    /// </summary>
    private List<FormaPago> _formasPagoList = new();

    // Escuchar estado compartido
    private List<VentaCartLineItemState> CartLines => State.CartLines;
    private decimal Subtotal => State.Subtotal;
    private decimal TotalFinalCalculado => State.TotalVenta;

    // === HELPERS DE MONEDA ===
    private string? _selectedMonedaCodigo { get; set; }

    // Lista dinámica para evitar advertencias CS8602 de null-safety
    private IEnumerable<MonedaDto> MonedasDisponiblesParaPago
    {
        get
        {
            // A null MonedasDisponibles gives an empty list, so the foreach in
            // RenderOpcionesMoneda still runs without throwing.
            if (MonedasDisponibles == null) return new List<MonedaDto>();
            // Keeps only currencies with Activo set. The Where is lazy, so the filter runs again
            // each time the result is enumerated.
            return MonedasDisponibles.Where(m => m.Activo) ?? new List<MonedaDto>();
        }
    }

    /// <summary>
    /// Holds the inline payment amount. It is written only through SetMontoPagoInline.
    /// </summary>
    private decimal _montoPagoInlineInput { get; set; }
    /// <summary>
    /// Holds the inline operation number, starting empty. It is written only through
    /// SetNumeroOperacionInline.
    /// </summary>
    private string _numeroOperacionInlineInput { get; set; } = string.Empty;

    /// <summary>
    /// Sums the Monto of every inline payment and gives 0 when there are none. For example,
    /// payments of 50 and 30 give 80.
    /// </summary>
    private decimal TotalPagadoInline => _pagosInline.Sum(p => p.Monto);

    // === ACCIONES DE VENTA ===
    private void RenderAccionesVenta(RenderTreeBuilder builder)
    {
        // Only "Registrar Venta" and "Guardar" are wrapped in ZenvaRaActionGuard. "En Espera",
        // "Imprimir" and "Limpiar" are rendered outside it.
        builder.OpenComponent<ZenvaRaActionGuard>(149);
        // The button is passed as the guard's ChildContent, so it renders only as that guard
        // chooses to render its content.
        builder.AddAttribute(150, "ChildContent", (RenderFragment)(guard =>
        {
            guard.OpenComponent<MudButton>(151);
            guard.AddComponentParameter(152, "Variant", Variant.Filled);
            guard.AddComponentParameter(153, "Color", Color.Primary);
            guard.AddComponentParameter(154, "Size", Size.Large);
            guard.AddComponentParameter(155, "StartIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 15l-6 6-1.42-1.42L15.17 16H4V4h2v10h9.17l-3.59-3.58L13 9l6 6z\"/>");
            guard.AddComponentParameter(156, "Class", "mud-width-full py-2");
            guard.AddComponentParameter(157, "Style", "font-size: 1rem; font-weight: 800;");
            // && binds tighter than ||. The button is therefore disabled when the cart is empty,
            // or when the sale is CONTADO and the amount paid is below the total. Example: CONTADO
            // with a total of 120 and payments of 100 gives disabled; payments of 120 give
            // enabled. Under CREDITO only the empty cart matters.
            guard.AddComponentParameter(158, "Disabled", !CartLines.Any() || TipoVenta == "CONTADO" && TotalPagadoInline < TotalFinalCalculado);
            // A click runs ProcesarVentaAsync through an EventCallback bound to this component, so
            // the component re-renders after the handler finishes.
            guard.AddComponentParameter(159, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ProcesarVentaAsync));
            guard.AddAttribute(160, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(161, "\r\n                    Registrar Venta\r\n                ")));
            guard.CloseComponent();
        }));
        builder.CloseComponent();
        // The sequence numbers are fixed constants for each call site, which lets the renderer
        // match frames between renders. When editing, keep them unique within this method and
        // don't derive them from runtime values.
        builder.AddMarkupContent(162, "\r\n\r\n            ");
        // Four MudItems with xs set to 6 each take half the row, so the secondary buttons lay out
        // as two rows of two.
        builder.OpenComponent<MudGrid>(163);
        builder.AddComponentParameter(164, "Spacing", 1);
        builder.AddAttribute(165, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(166);
            grid.AddComponentParameter(167, "xs", 6);
            grid.AddAttribute(168, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<ZenvaRaActionGuard>(169);
                item.AddAttribute(170, "ChildContent", (RenderFragment)(guard =>
                {
                    guard.OpenComponent<MudButton>(171);
                    guard.AddComponentParameter(172, "Variant", Variant.Filled);
                    guard.AddComponentParameter(173, "Color", Color.Warning);
                    guard.AddComponentParameter(174, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>");
                    guard.AddComponentParameter(175, "Class", "mud-width-full");
                    guard.AddComponentParameter(176, "Size", Size.Small);
                    // Guardar has the same empty-cart rule as Registrar Venta, but it ignores
                    // TipoVenta and the payments.
                    guard.AddComponentParameter(177, "Disabled", !CartLines.Any());
                    // Saves the current cart as a sale on hold through GuardarVentaEnEsperaAsync.
                    guard.AddComponentParameter(178, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarVentaEnEsperaAsync));
                    guard.AddAttribute(179, "ChildContent", (RenderFragment)(content =>
                        content.AddMarkupContent(180, "\r\n                            Guardar\r\n                        ")));
                    guard.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
            grid.AddMarkupContent(181, "\r\n                ");
            grid.OpenComponent<MudItem>(182);
            grid.AddComponentParameter(183, "xs", 6);
            grid.AddAttribute(184, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(185);
                item.AddComponentParameter(186, "Variant", Variant.Filled);
                item.AddComponentParameter(187, "Color", Color.Info);
                item.AddComponentParameter(188, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M17,12c-2.76,0-5,2.24-5,5s2.24,5,5,5c2.76,0,5-2.24,5-5S19.76,12,17,12z M18.65,19.35l-2.15-2.15V14h1v2.79l1.85,1.85 L18.65,19.35z M18,3h-3.18C14.4,1.84,13.3,1,12,1S9.6,1.84,9.18,3H6C4.9,3,4,3.9,4,5v15c0,1.1,0.9,2,2,2h6.11 c-0.59-0.57-1.07-1.25-1.42-2H6V5h2v3h8V5h2v5.08c0.71,0.1,1.38,0.31,2,0.6V5C20,3.9,19.1,3,18,3z M12,5c-0.55,0-1-0.45-1-1 c0-0.55,0.45-1,1-1c0.55,0,1,0.45,1,1C13,4.55,12.55,5,12,5z\"/></g>");
                item.AddComponentParameter(189, "Class", "mud-width-full");
                item.AddComponentParameter(190, "Size", Size.Small);
                // En Espera has no Disabled parameter, so the dialog of held sales can be opened
                // even with an empty cart.
                item.AddComponentParameter(191, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenVerVentasEnEsperaDialogAsync));
                item.AddAttribute(192, "ChildContent", (RenderFragment)(content =>
                    content.AddMarkupContent(193, "\r\n                        En Espera\r\n                    ")));
                item.CloseComponent();
            }));
            grid.CloseComponent();
            grid.AddMarkupContent(194, "\r\n                ");
            grid.OpenComponent<MudItem>(195);
            grid.AddComponentParameter(196, "xs", 6);
            grid.AddAttribute(197, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(198);
                item.AddComponentParameter(199, "Variant", Variant.Outlined);
                item.AddComponentParameter(200, "Color", Color.Default);
                item.AddComponentParameter(201, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><path d=\"M15,21h-2v-2h2V21z M13,14h-2v5h2V14z M21,12h-2v4h2V12z M19,10h-2v2h2V10z M7,12H5v2h2V12z M5,10H3v2h2V10z M12,5h2V3h-2V5 z M4.5,4.5v3h3v-3H4.5z M9,9H3V3h6V9z M4.5,16.5v3h3v-3H4.5z M9,21H3v-6h6V21z M16.5,4.5v3h3v-3H16.5z M21,9h-6V3h6V9z M19,19v-3 l-4,0v2h2v3h4v-2H19z M17,12l-4,0v2h4V12z M13,10H7v2h2v2h2v-2h2V10z M14,9V7h-2V5h-2v4L14,9z M6.75,5.25h-1.5v1.5h1.5V5.25z M6.75,17.25h-1.5v1.5h1.5V17.25z M18.75,5.25h-1.5v1.5h1.5V5.25z\"/>");
                item.AddComponentParameter(202, "Class", "mud-width-full");
                item.AddComponentParameter(203, "Size", Size.Small);
                // Imprimir is likewise always enabled. ReimprimirUltimoTicket runs whether or not
                // the cart holds anything.
                item.AddComponentParameter(204, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReimprimirUltimoTicket));
                item.AddAttribute(205, "ChildContent", (RenderFragment)(content =>
                    content.AddMarkupContent(206, "\r\n                        Imprimir\r\n                    ")));
                item.CloseComponent();
            }));
            grid.CloseComponent();
            grid.AddMarkupContent(207, "\r\n                ");
            grid.OpenComponent<MudItem>(208);
            grid.AddComponentParameter(209, "xs", 6);
            grid.AddAttribute(210, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(211);
                item.AddComponentParameter(212, "Variant", Variant.Outlined);
                item.AddComponentParameter(213, "Color", Color.Default);
                // The Replace turns the token "3.310-6" into "3.31 0-6" in the path data before
                // the icon is passed on.
                item.AddComponentParameter(214, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.310-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>".Replace("3.310-6", "3.31 0-6"));
                item.AddComponentParameter(215, "Class", "mud-width-full");
                item.AddComponentParameter(216, "Size", Size.Small);
                // LimpiarFormularioCompleto runs with no confirmation step in this markup.
                item.AddComponentParameter(217, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarFormularioCompleto));
                item.AddAttribute(218, "ChildContent", (RenderFragment)(content =>
                    content.AddMarkupContent(219, "\r\n                        Limpiar\r\n                    ")));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void CapturarSelectorProducto(object value)
    {
        // Used as a component-reference capture callback. The direct cast throws
        // InvalidCastException if value is not a SelectorProductoControl.
        _selectorProductoControl = (SelectorProductoControl)value;
    }

    // === FILAS DEL CARRITO ===
    private RenderFragment RenderFilaCarrito(VentaCartLineItemState context) => builder =>
    {
        // Renders one table row's cells for a single cart line. The lambdas close over context, so
        // the quantity and delete handlers act on that line only.
        builder.OpenComponent<MudTd>(307);
        builder.AddComponentParameter(308, "DataLabel", "Descripción");
        builder.AddAttribute(309, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenElement(310, "strong");
            // Together with the next steps, this produces text such as "Arroz - Saco (50 un.)":
            // the product name in bold, then the presentation description and its unit count.
            cell.AddContent(311, context.Producto.NombreProducto);
            cell.CloseElement();
            cell.AddContent(312, " - ");
            cell.AddContent(313, context.Presentacion.Descripcion);
            cell.AddContent(314, " (");
            cell.AddContent(315, context.Presentacion.Unidades);
            cell.AddMarkupContent(316, " un.)\r\n                    ");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(317, "\r\n                    ");
        builder.OpenComponent<MudTd>(318);
        builder.AddComponentParameter(319, "DataLabel", "Precio V.");
        builder.AddComponentParameter(320, "Class", "text-right");
        builder.AddComponentParameter(321, "Style", "width: 185px;");
        builder.AddAttribute(322, "ChildContent", (RenderFragment)(cell =>
            cell.AddContent(323, context.PrecioUnitario.ToString("N2"))));
        builder.CloseComponent();
        builder.AddMarkupContent(324, "\r\n                    ");
        builder.OpenComponent<MudTd>(325);
        builder.AddComponentParameter(326, "DataLabel", "Cantidad");
        builder.AddComponentParameter(327, "Class", "text-right");
        builder.AddComponentParameter(328, "Style", "width: 185px;");
        builder.AddAttribute(329, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenElement(330, "div");
            cell.AddAttribute(331, "class", "d-flex justify-end");
            cell.OpenComponent<MudNumericField<int>>(332);
            // The field shows context.Cantidad. It doesn't bind two-way: each edit goes through
            // ValueChanged, and the new value appears only once the handler updates the line and
            // the row re-renders.
            cell.AddComponentParameter(333, "Value", context.Cantidad);
            // Sends the edited line together with the new integer to OnCantidadCarritoChanged. Min
            // 1 keeps the field from stepping below one.
            cell.AddComponentParameter(334, "ValueChanged", EventCallback.Factory.Create<int>(this, (int val) => OnCantidadCarritoChanged(context, val)));
            cell.AddComponentParameter(335, "Min", 1);
            cell.AddComponentParameter(336, "Margin", Margin.Dense);
            cell.AddComponentParameter(337, "Style", "max-width: 100%;");
            cell.AddComponentParameter(338, "InputClass", "mud-text-align-right");
            cell.AddComponentParameter(339, "InputStyle", "padding-right: 15px;");
            cell.CloseComponent();
            cell.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(340, "\r\n                    ");
        builder.OpenComponent<MudTd>(341);
        builder.AddComponentParameter(342, "DataLabel", "SubTotal");
        builder.AddComponentParameter(343, "Class", "text-right");
        builder.AddComponentParameter(344, "Style", "width: 185px;");
        builder.AddAttribute(345, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenElement(346, "strong");
            // Shows the line's own Subtotal, not the sale Subtotal read from State.
            cell.AddContent(347, context.Subtotal.ToString("N2"));
            cell.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(348, "\r\n                    ");
        builder.OpenComponent<MudTd>(349);
        builder.AddComponentParameter(350, "Class", "app-col-action-icon");
        builder.AddComponentParameter(351, "Style", "width: 50px;");
        builder.AddAttribute(352, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudIconButton>(353);
            cell.AddComponentParameter(354, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
            cell.AddComponentParameter(355, "Size", Size.Small);
            cell.AddComponentParameter(356, "Color", Color.Error);
            // Removes this exact line through RemoverDelCarrito, using the context captured when
            // the row was built.
            cell.AddComponentParameter(357, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoverDelCarrito(context)));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    };

    // === OPCIONES DE PAGO ===
    private void RenderOpcionesFormaPago(RenderTreeBuilder builder)
    {
        // Every payment method gets the same sequence numbers inside this loop. With no @key, the
        // renderer matches the items by their position.
        foreach (var fp in _formasPagoList)
        {
            builder.OpenComponent<MudSelectItem<int>>(387);
            // The item's value is IdFormaPago, so the select that hosts these items is bound to an
            // int id.
            builder.AddComponentParameter(388, "Value", fp.IdFormaPago);
            builder.AddAttribute(389, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(390, "div");
                item.AddAttribute(391, "class", "d-flex align-center gap-1");
                item.OpenComponent<MudIcon>(392);
                // Methods tied to a bank account (IdCuentaBancaria has a value) get the bank icon
                // in Info color. All others get the cash icon in Default color.
                item.AddComponentParameter(393, "Icon", fp.IdCuentaBancaria.HasValue
                    ? "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"7\" width=\"3\" x=\"4\" y=\"10\"/><rect height=\"7\" width=\"3\" x=\"10.5\" y=\"10\"/><rect height=\"3\" width=\"20\" x=\"2\" y=\"19\"/><rect height=\"7\" width=\"3\" x=\"17\" y=\"10\"/><polygon points=\"12,1 2,6 2,8 22,8 22,6\"/></g></g>"
                    : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>");
                item.AddComponentParameter(394, "Size", Size.Small);
                item.AddComponentParameter(395, "Class", "mr-1");
                item.AddComponentParameter(396, "Color", fp.IdCuentaBancaria.HasValue ? Color.Info : Color.Default);
                item.CloseComponent();
                item.AddMarkupContent(397, "\r\n                                        ");
                item.OpenElement(398, "span");
                // The label comes from GetFormaPagoDisplayName looked up by id, not from a field
                // on fp.
                item.AddContent(399, GetFormaPagoDisplayName(fp.IdFormaPago));
                item.CloseElement();
                item.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    private void RenderOpcionesMoneda(RenderTreeBuilder builder)
    {
        // Lists only the active currencies; each item uses Codigo as both its value and its
        // visible text.
        foreach (var m in MonedasDisponiblesParaPago)
        {
            builder.OpenComponent<MudSelectItem<string>>(413);
            builder.AddComponentParameter(414, "Value", m.Codigo);
            builder.AddAttribute(415, "ChildContent", (RenderFragment)(item =>
                item.AddContent(416, m.Codigo)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Uses ordinal, case-sensitive string equality: "usd" does not match "USD".
    /// </summary>
    private bool EsMonedaSeleccionada(MonedaDto m) => m.Codigo == _selectedMonedaCodigo;

    private void SetMontoPagoInline(decimal value)
    {
        // No validation happens here, so zero or negative amounts are stored as given.
        _montoPagoInlineInput = value;
    }

    private void SetNumeroOperacionInline(string value)
    {
        // Stores the operation number exactly as typed, with no trimming.
        _numeroOperacionInlineInput = value;
    }
}
