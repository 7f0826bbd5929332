/*
 * Renders a MudBlazor dialog for returning part of a purchase to the supplier. The user enters a
 * credit note number, a reason and a quantity to give back for each purchased line. OnInitialized
 * turns the Productos parameter into editable row models. The render methods bind text and numeric
 * fields straight to those models and the two string fields, so every edit changes state that
 * PuedeConfirmar reads to enable the confirm button. ConfirmarAsync sends only rows with a
 * positive quantity to IComprasService, reports the outcome in a snackbar and, on success, closes
 * the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Services;

namespace ZenvaRa.Compras.UI.Components;

/// <summary>
/// The markup is built by hand in BuildRenderTree rather than Razor, and the sequence numbers
/// inside each builder lambda must stay the same on every render so Blazor can diff the tree
/// correctly.
/// </summary>
public class ModalDevolucionCompra : ComponentBase
{
    /// <summary>
    /// SVG path markup passed as the Icon attribute of the title's MudIcon.
    /// </summary>
    private const string IconoDevolucion = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7 0c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm4 12h-4v3l-5-5 5-5v3h4v4z\"/>";

    /// <summary>
    /// Null-conditional calls in Cancelar and ConfirmarAsync mean that, without a dialog instance,
    /// cancelling or closing simply does nothing.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IComprasService ComprasService { get; set; } = default!;

    /// <summary>
    /// Sent unchanged in the DTO; NumeroCompra and NumeroFactura below are only shown in the
    /// warning banner.
    /// </summary>
    [Parameter] public long IdCompra { get; set; }
    [Parameter] public string NumeroCompra { get; set; } = string.Empty;
    [Parameter] public string NumeroFactura { get; set; } = string.Empty;

    /// <summary>
    /// Read only in OnInitialized, which runs once, so later changes to this parameter do not
    /// rebuild the rows.
    /// </summary>
    [Parameter] public List<VerComprasDetalleProductoDTO> Productos { get; set; } = new();

    private string _notaCredito = string.Empty;
    private string _motivo = string.Empty;
    /// <summary>
    /// Set while the service call is pending; it blocks a second confirm and also disables the
    /// confirm button.
    /// </summary>
    private bool _procesando;

    /// <summary>
    /// Row models are mutated in place by the numeric field callbacks in RenderFila, and the table,
    /// PuedeConfirmar and ConfirmarAsync all read this same list.
    /// </summary>
    private List<ItemDevolucionModel> _detallesDevolucion = new();

    /// <summary>
    /// True only when both text fields contain non-whitespace text and at least one row has a
    /// quantity above zero; for example, a filled note and reason with every row at 0 gives false.
    /// </summary>
    private bool PuedeConfirmar => !string.IsNullOrWhiteSpace(_notaCredito) && !string.IsNullOrWhiteSpace(_motivo) && _detallesDevolucion.Any(d => d.CantidadADevolver > 0);

    protected override void OnInitialized()
    {
        // Each row starts with 0 to return and uses the purchased base-unit quantity as its
        // ceiling. Unit cost is the line subtotal divided by base units: a Subtotal of 150.00 over
        // 12 units gives 12.50. When the unit count is 0, the invoice unit cost is used instead,
        // which avoids dividing by zero.
        _detallesDevolucion = Productos.Select(p => new ItemDevolucionModel
        {
            IdDetalleCompra = p.IdDetalleCompra,
            Descripcion = p.ProductoNombre,
            CantidadMax = p.CantidadUnidadesBase,
            CantidadADevolver = 0,
            CostoUnitario = p.CantidadUnidadesBase > 0 ? (p.Subtotal / p.CantidadUnidadesBase) : p.CostoUnitarioFactura
        }).ToList();
    }

    /// <summary>
    /// Closes the dialog as cancelled without calling the service.
    /// </summary>
    private void Cancelar() => MudDialog?.Cancel();

    private async Task ConfirmarAsync()
    {
        // A click that arrives while a previous request is still awaiting is ignored, because the
        // flag is set before the first await.
        if (_procesando) return;
        _procesando = true;
        try
        {
            // Only rows with a quantity above zero become items, and the note and reason are sent
            // exactly as typed, without trimming.
            var dto = new RegistrarDevolucionCompraDTO
            {
                IdCompra = IdCompra,
                NumeroNotaCreditoProveedor = _notaCredito,
                Motivo = _motivo,
                ItemsADevolver = _detallesDevolucion
                    .Where(d => d.CantidadADevolver > 0)
                    .Select(d => new ItemDevolucionDTO
                    {
                        IdDetalleCompraOriginal = d.IdDetalleCompra,
                        CantidadADevolver = d.CantidadADevolver
                    }).ToList()
            };

            // Any exception thrown here goes to the catch, which leaves the dialog open with the
            // entered data so the user can try again.
            await ComprasService.RegistrarDevolucionAsync(dto);

            Snackbar.Add("Devolución registrada exitosamente.", Severity.Success);
            // Closing with Ok(true) lets the caller tell a registered return apart from a
            // cancellation.
            MudDialog?.Close(DialogResult.Ok(true));
        }
        catch (Exception ex)
        {
            // The exception message is shown to the user as is.
            Snackbar.Add("Error al registrar devolución: " + ex.Message, Severity.Error);
        }
        finally
        {
            // Reset in finally so the confirm button becomes enabled again after a failure.
            _procesando = false;
        }
    }

    /// <summary>
    /// The three private methods are converted to RenderFragment delegates and placed in
    /// MudDialog's title, content and action slots, and they run whenever MudDialog renders those
    /// slots.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitulo);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderContenido);
        builder.AddAttribute(3, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    private void RenderTitulo(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "Typo", Typo.h6);
        // The nested fragment gets its own builder, so its sequence numbers only need to be stable
        // within that lambda.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(titulo =>
        {
            titulo.OpenComponent<MudIcon>(3);
            titulo.AddAttribute(4, "Icon", IconoDevolucion);
            titulo.AddAttribute(5, "Class", "mr-2");
            titulo.CloseComponent();
            titulo.AddContent(6, "Registrar Devolución a Proveedor (Nota de Crédito)");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out a full-width warning, then the two text fields side by side from the sm breakpoint
    /// up, then a full-width table of rows.
    /// </summary>
    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(2);
            grid.AddAttribute(3, "xs", 12);
            grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudAlert>(5);
                item.AddAttribute(6, "Severity", Severity.Warning);
                item.AddAttribute(7, "Dense", true);
                item.AddAttribute(8, "ChildContent", (RenderFragment)(alerta =>
                {
                    alerta.AddContent(9, "Devolución sobre Compra ");
                    alerta.OpenElement(10, "b");
                    alerta.AddContent(11, NumeroCompra);
                    alerta.CloseElement();
                    alerta.AddContent(12, " (Factura ");
                    alerta.OpenElement(13, "b");
                    alerta.AddContent(14, NumeroFactura);
                    alerta.CloseElement();
                    alerta.AddContent(15, "). Se emitirá el reverso contable y la salida de existencias a Costo Promedio.");
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(16);
            grid.AddAttribute(17, "xs", 12);
            grid.AddAttribute(18, "sm", 6);
            grid.AddAttribute(19, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(20);
                item.AddAttribute(21, "Label", "N° Nota de Crédito Proveedor");
                item.AddAttribute(22, "Variant", Variant.Outlined);
                item.AddAttribute(23, "Required", true);
                item.AddAttribute(24, "Value", _notaCredito);
                // The callback only assigns the field, but because it is created with this
                // component as receiver, invoking it re-renders the component, which reevaluates
                // PuedeConfirmar and the button's Disabled state.
                item.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _notaCredito = valor));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(26);
            grid.AddAttribute(27, "xs", 12);
            grid.AddAttribute(28, "sm", 6);
            grid.AddAttribute(29, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(30);
                item.AddAttribute(31, "Label", "Motivo de la Devolución");
                item.AddAttribute(32, "Variant", Variant.Outlined);
                item.AddAttribute(33, "Required", true);
                item.AddAttribute(34, "Value", _motivo);
                item.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _motivo = valor));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(36);
            grid.AddAttribute(37, "xs", 12);
            grid.AddAttribute(38, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTable<ItemDevolucionModel>>(39);
                // The table receives the same list instance the callbacks mutate, so edits appear
                // without copying rows back.
                item.AddAttribute(40, "Items", _detallesDevolucion);
                item.AddAttribute(41, "Dense", true);
                item.AddAttribute(42, "Hover", true);
                item.AddAttribute(43, "HeaderContent", (RenderFragment)RenderEncabezado);
                // Adapts RenderFila to MudTable's RenderFragment<T> row template by capturing each
                // row object for its builder.
                item.AddAttribute(44, "RowTemplate", (RenderFragment<ItemDevolucionModel>)(fila => filaBuilder => RenderFila(filaBuilder, fila)));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(th => th.AddContent(2, "Ítem / Presentación")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(th => th.AddContent(5, "Cantidad Comprada")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(th => th.AddContent(8, "Cantidad a Devolver")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(9);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(th => th.AddContent(11, "Costo Unit.")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(th => th.AddContent(14, "Subtotal Devuelto")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Writes five cells per row, and the subtotal cell is recomputed from the row's current
    /// quantity on every render.
    /// </summary>
    private void RenderFila(RenderTreeBuilder builder, ItemDevolucionModel fila)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(td => td.AddContent(2, fila.Descripcion)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(td => td.AddContent(5, fila.CantidadMax)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(td =>
        {
            td.OpenComponent<MudNumericField<int>>(8);
            td.AddAttribute(9, "Min", 0);
            // Caps the input at the purchased quantity, and since Min is 0, negative returns
            // cannot be entered through this field.
            td.AddAttribute(10, "Max", fila.CantidadMax);
            td.AddAttribute(11, "Variant", Variant.Outlined);
            td.AddAttribute(12, "Margin", Margin.Dense);
            td.AddAttribute(13, "Value", fila.CantidadADevolver);
            // Writes straight into the shared row model, so _detallesDevolucion sees the new
            // quantity at once.
            td.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<int>(this, valor => fila.CantidadADevolver = valor));
            td.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(15);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(td => td.AddContent(17, fila.CostoUnitario.ToString("N2"))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(18);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(td =>
        {
            td.OpenElement(20, "b");
            // For example, 3 units at a cost of 12.50 displays 37.50, using the current culture's
            // N2 format.
            td.AddContent(21, (fila.CantidadADevolver * fila.CostoUnitario).ToString("N2"));
            td.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(boton => boton.AddContent(3, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddAttribute(5, "Color", Color.Error);
        builder.AddAttribute(6, "Variant", Variant.Filled);
        builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmarAsync));
        // Disabled until PuedeConfirmar holds and while a request is in flight.
        builder.AddAttribute(8, "Disabled", !PuedeConfirmar || _procesando);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(boton => boton.AddContent(10, "Emitir Devolución")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Editable per-line state for the dialog, where CantidadMax bounds the numeric input and
    /// IdDetalleCompra links the row back to the original purchase line in the DTO.
    /// </summary>
    private class ItemDevolucionModel
    {
        public long IdDetalleCompra { get; set; }
        public string Descripcion { get; set; } = string.Empty;
        public int CantidadMax { get; set; }
        public int CantidadADevolver { get; set; }
        public decimal CostoUnitario { get; set; }
    }
}
