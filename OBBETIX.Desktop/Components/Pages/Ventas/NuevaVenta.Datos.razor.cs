using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using MudBlazor;
using QRCoder;
using OBBETIX.Desktop.Models;
using OBBETIX.Desktop.Services;
using OBBETIX.Desktop.Services.Notifications;
using OBBETIX.Desktop.Services.Printing;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Inventario;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Networking;
using System.Collections.Generic;
using OBBETIX.Desktop.Components.Forms.Common;
using OBBETIX.Desktop.Components.Forms.Ventas;
using ZenvaRa.Auditoria.UI.Pages;
using ZenvaRa.Auditoria.Shared.DTOs;

namespace OBBETIX.Desktop.Components.Pages.Ventas;

public partial class NuevaVenta
{
    // --- SELECCIONAR CLIENTE ---
    private List<OBBETIX.StoreLogic.Entities.Comercial.Cliente> _clientesList = new();
    private List<OBBETIX.StoreLogic.Entities.Inventario.Producto> _productosList = new();

    // 🔥 VARIABLES PARA IMPUESTOS
    private string _tipoImpuesto = "IGV";
    /// <summary>
    /// Kept as a percentage figure (18.0), not a fraction (0.18).
    /// </summary>
    private decimal _porcentajeImpuesto = 18.0m;


    // -------------------------------------------------------
    // --- DETALLES DE MONEDA Y TOTALES ---
    private List<MonedaDto> _monedasList = new();

    // --- DETALLES DE PAGO ---
    private List<FormaPago> _formasPagoList = new();
    private List<CuentaBancariaDto> _cuentasBancarias = new();

    // Unused split of the markup (BuildRenderTree in NuevaVenta.BuildRenderTree.razor.cs is the one used).
#if false
    // --- DATOS DE LA VENTA ---
    private void RenderDatosVenta(RenderTreeBuilder builder)
    {
        // Sequence numbers in this builder are fixed literals so the renderer can match frames
        // between renders. They must not be computed, reordered or reused. New frames take fresh
        // numbers after the highest one in use.
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        // The cast is needed because AddAttribute takes an object. It makes the lambda the
        // RenderFragment delegate that ChildContent expects.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudDatePicker>(3);
            content.AddComponentParameter(4, "Label", "FECHA:");
            content.AddComponentParameter(5, "Margin", Margin.Dense);
            content.AddComponentParameter(6, "Variant", Variant.Outlined);
            content.AddComponentParameter(7, "DateFormat", "dd/MM/yyyy");
            content.AddComponentParameter(8, "Class", "app-datepicker");
            content.AddComponentParameter(9, "Date", _fechaVenta);
            // Passing this as the receiver re-renders the page after the date is set. The value is
            // a DateTime? and becomes null if the picker is cleared.
            content.AddComponentParameter(10, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _fechaVenta = value));
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(11);
        builder.AddComponentParameter(12, "xs", 12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<TipoDocumentoSelectorControl>(14);
            content.AddComponentParameter(15, "Label", "TIPO DOC:");
            content.AddComponentParameter(16, "Value", TipoDocumento);
            // The change is routed through a handler rather than assigned directly, so any
            // follow-up work runs on each selection.
            content.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTipoDocumentoChanged));
            content.AddComponentParameter(18, "Margin", Margin.Dense);
            content.AddComponentParameter(19, "Variant", Variant.Outlined);
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(20);
        builder.AddComponentParameter(21, "xs", 12);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudSelect<string>>(23);
            content.AddComponentParameter(24, "Label", "TIPO VENTA:");
            content.AddComponentParameter(25, "Value", TipoVenta);
            content.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTipoVentaChanged));
            content.AddComponentParameter(27, "Margin", Margin.Dense);
            content.AddComponentParameter(28, "Variant", Variant.Outlined);
            content.AddAttribute(29, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudSelectItem<string>>(30);
                // The item's Value is the exact string written to TipoVenta. Editing the text,
                // including the accent in CRÉDITO, changes the stored value and not just the
                // label.
                items.AddComponentParameter(31, "Value", "CONTADO");
                items.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, "CONTADO")));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<string>>(34);
                items.AddComponentParameter(35, "Value", "CRÉDITO");
                items.AddAttribute(36, "ChildContent", (RenderFragment)(text => text.AddContent(37, "CRÉDITO")));
                items.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    // --- DATOS DEL CLIENTE ---
    private void RenderDatosCliente(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAutocomplete<OBBETIX.StoreLogic.Entities.Comercial.Cliente>>(0);
        builder.AddComponentParameter(1, "Label", "BUSCAR CLIENTE:");
        builder.AddComponentParameter(2, "Placeholder", "Nombre o DNI / Documento...");
        builder.AddComponentParameter(3, "Value", _clienteSeleccionado);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<OBBETIX.StoreLogic.Entities.Comercial.Cliente>(this, OnClienteSelectedChanged));
        // The autocomplete supplies the token, so each search can be cancelled when a newer one
        // replaces it.
        builder.AddComponentParameter(5, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<OBBETIX.StoreLogic.Entities.Comercial.Cliente>>>(SearchClienteAsync));
        // The autocomplete can format a null value after it is cleared, so null maps to an empty
        // string instead of failing.
        builder.AddComponentParameter(6, "ToStringFunc", new Func<OBBETIX.StoreLogic.Entities.Comercial.Cliente, string>(c => c == null ? string.Empty : $"{c.NombreCompleto} ({c.Documento})"));
        // Emptying the search text also clears the selected customer. CoerceText and CoerceValue
        // stay off so typed search text neither replaces nor is turned into a selection.
        builder.AddComponentParameter(7, "ResetValueOnEmptyText", true);
        builder.AddComponentParameter(8, "CoerceText", false);
        builder.AddComponentParameter(9, "CoerceValue", false);
        builder.AddComponentParameter(10, "Clearable", true);
        builder.AddComponentParameter(11, "Margin", Margin.Dense);
        builder.AddComponentParameter(12, "Variant", Variant.Outlined);
        builder.AddComponentParameter(13, "Adornment", Adornment.Start);
        builder.AddComponentParameter(14, "AdornmentIcon", Icons.Material.Filled.Search);
        // Each ItemTemplate lambda runs on its own builder, but its numbers are kept apart from
        // the outer ones (16–33, then 34 onward) so none is repeated in this method.
        builder.AddAttribute(15, "ItemTemplate", (RenderFragment<OBBETIX.StoreLogic.Entities.Comercial.Cliente>)(context => item =>
        {
            item.OpenElement(16, "div");
            item.AddAttribute(17, "class", "d-flex align-center justify-space-between w-100 gap-2");

            item.OpenElement(18, "div");
            item.AddAttribute(19, "class", "d-flex flex-column");

            item.OpenComponent<MudText>(20);
            item.AddComponentParameter(21, "Typo", Typo.body2);
            item.AddComponentParameter(22, "Class", "app-text-bold");
            item.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, context.NombreCompleto)));
            item.CloseComponent();

            item.OpenComponent<MudText>(25);
            item.AddComponentParameter(26, "Typo", Typo.caption);
            item.AddComponentParameter(27, "Class", "u-text-muted");
            item.AddAttribute(28, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(29, "Doc: ");
                // A blank or whitespace-only document shows a label in place of an empty "Doc: "
                // line.
                text.AddContent(30, string.IsNullOrWhiteSpace(context.Documento) ? "Sin documento" : context.Documento);
            }));
            item.CloseComponent();

            item.CloseElement();

            // The phone span only appears when a phone exists. Its fixed sequence numbers let the
            // diff add or remove it cleanly between renders.
            if (!string.IsNullOrWhiteSpace(context.Telefono))
            {
                item.OpenElement(31, "span");
                item.AddAttribute(32, "class", "fs-11 u-text-muted");
                item.AddContent(33, context.Telefono);
                item.CloseElement();
            }

            item.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(34);
        builder.AddComponentParameter(35, "Label", "Documento:");
        builder.AddComponentParameter(36, "Value", _clienteDocumento);
        // Unlike the other customer fields, the document goes through a handler instead of a
        // direct field assignment.
        builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, OnClienteDocumentoChanged));
        builder.AddComponentParameter(38, "Margin", Margin.Dense);
        builder.AddComponentParameter(39, "Variant", Variant.Outlined);
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(40);
        builder.AddComponentParameter(41, "Label", "Nombre:");
        builder.AddComponentParameter(42, "Margin", Margin.Dense);
        builder.AddComponentParameter(43, "Variant", Variant.Outlined);
        builder.AddComponentParameter(44, "Value", _clienteNombre);
        builder.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _clienteNombre = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(46);
        builder.AddComponentParameter(47, "Label", "Telefono:");
        builder.AddComponentParameter(48, "Margin", Margin.Dense);
        builder.AddComponentParameter(49, "Variant", Variant.Outlined);
        builder.AddComponentParameter(50, "Value", _clienteTelefono);
        builder.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _clienteTelefono = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(52);
        builder.AddComponentParameter(53, "Label", "Correo:");
        builder.AddComponentParameter(54, "Margin", Margin.Dense);
        builder.AddComponentParameter(55, "Variant", Variant.Outlined);
        builder.AddComponentParameter(56, "Value", _clienteCorreo);
        builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _clienteCorreo = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(58);
        builder.AddComponentParameter(59, "Label", "Dirección:");
        builder.AddComponentParameter(60, "Lines", 2);
        builder.AddComponentParameter(61, "Margin", Margin.Dense);
        builder.AddComponentParameter(62, "Variant", Variant.Outlined);
        builder.AddComponentParameter(63, "Value", _clienteDireccion);
        builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _clienteDireccion = value));
        builder.CloseComponent();
    }
#endif
}
