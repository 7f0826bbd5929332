/*
 * Renders a MudBlazor dialog that records one or more payments against a purchase, with an
 * optional tax withholding amount. The amount field and the embedded MovimientoFinancieroComponent
 * feed private state through callbacks, and PuedeConfirmar reads that state to enable the confirm
 * button. ConfirmarAsync sends one RegistrarPagoCompraDTO per captured payment through
 * IComprasService, then closes the dialog with an Ok result. Payments already sent are remembered
 * so that a retry after a failure does not send them again. The render tree is built by hand in
 * BuildRenderTree, and RenderDato draws each read-only label/value pair.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Services;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.UI.Shared.Components.Finanzas;

namespace ZenvaRa.Compras.UI.Components
{
    public class ModalPagarCompra : ComponentBase
    {
        /// <summary>
        /// Cascaded by the dialog host; Cancelar and ConfirmarAsync use it to end the dialog, so
        /// the component only works when opened as a MudBlazor dialog.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IComprasService ComprasService { get; set; } = default!;

        /// <summary>Id de la compra a pagar.</summary>
        [Parameter] public long IdCompra { get; set; }
        [Parameter] public string NumeroCompra { get; set; } = string.Empty;
        [Parameter] public string NumeroFactura { get; set; } = string.Empty;
        /// <summary>Saldo pendiente en la moneda de la compra.</summary>
        [Parameter] public decimal SaldoPendiente { get; set; }
        /// <summary>
        /// Used only as display text in labels and messages and as the initial currency of the
        /// payment capture component; amounts are never converted with it.
        /// </summary>
        [Parameter] public string MonedaCodigo { get; set; } = "USD";

        /// <summary>
        /// Total the user intends to pay now; it starts at SaldoPendiente and must match the
        /// captured payments' MontoBase within 0.01 before confirming.
        /// </summary>
        private decimal _montoPago;
        /// <summary>
        /// Withholding amount entered by the user; it is sent only on the first payment of the
        /// first successful batch.
        /// </summary>
        private decimal _retencion;
        /// <summary>
        /// True while ConfirmarAsync is awaiting the service, which keeps the confirm button
        /// disabled and prevents a second concurrent submission.
        /// </summary>
        private bool _guardando;
        /// <summary>
        /// Render key of the payment capture component; replacing it makes Blazor discard that
        /// component instance and create a fresh one.
        /// </summary>
        private Guid _movimientoKey = Guid.NewGuid();
        /// <summary>
        /// Payments already accepted by the service across confirm attempts, used to skip them on a
        /// retry; it is never cleared while the dialog lives.
        /// </summary>
        private readonly List<MovimientoPagoItem> _pagosEnviados = new();

        protected override void OnInitialized()
        {
            // Runs once, so changes to SaldoPendiente after initialization do not reset an amount
            // the user has edited.
            _montoPago = SaldoPendiente;
        }

        /// <summary>
        /// Changing the total invalidates any captured payments: a new key rebuilds the capture
        /// component with the new suggested amount, and clearing _movimiento disables confirm until
        /// the rebuilt component reports valid data again.
        /// </summary>
        private void OnMontoPagoChanged(decimal nuevoMonto)
        {
            _montoPago = nuevoMonto;
            _movimientoKey = Guid.NewGuid();
            _movimiento = null;
        }

        // ─── Captura de movimiento financiero ───────────────────────────────
        private MovimientoFinancieroData? _movimiento;

        /// <summary>
        /// Called by the capture component each time its data becomes valid; every call replaces
        /// the previous capture.
        /// </summary>
        private void OnMovimientoCapturado(MovimientoFinancieroData data) => _movimiento = data;

        /// <summary>
        /// Example: with SaldoPendiente 500, a total of 100.00 and a captured MontoBase of 99.995
        /// passes (difference 0.005), while a MontoBase of 99.98 fails (difference 0.02).
        /// </summary>
        private bool PuedeConfirmar =>
            _montoPago > 0
            && _montoPago <= SaldoPendiente
            && _movimiento is not null
            && _movimiento.Pagos.Count > 0
            && Math.Abs(_montoPago - _movimiento.MontoBase) <= 0.01m;

        /// <summary>
        /// Closes the dialog with a cancelled result; nothing is sent to the service.
        /// </summary>
        private void Cancelar() => MudDialog.Cancel();

        /// <summary>
        /// Sends the captured payments, then shows a success message and closes the dialog; on an
        /// exception it shows the error message and leaves the dialog open for another attempt.
        /// </summary>
        private async Task ConfirmarAsync()
        {
            // Checks again what PuedeConfirmar already requires, because the handler is reachable
            // whenever the button is enabled and the state may have changed since the last render.
            if (_movimiento is null || _movimiento.Pagos.Count == 0)
            {
                Snackbar.Add("Debe ingresar al menos una forma de pago válida.", Severity.Warning);
                return;
            }

            // Uses the same 0.01 tolerance as PuedeConfirmar, so a total the button accepts is not
            // rejected here.
            if (Math.Abs(_montoPago - _movimiento.MontoBase) > 0.01m)
            {
                Snackbar.Add($"Los pagos ({MonedaCodigo} {_movimiento.MontoBase:N2}) deben cubrir exactamente el total a pagar ({MonedaCodigo} {_montoPago:N2}).", Severity.Warning);
                return;
            }

            // Set before the first await so the render that occurs during the awaited calls shows
            // the button disabled.
            _guardando = true;
            try
            {
                // Registrar un pago en la API por cada forma de pago ingresada
                bool primera = _pagosEnviados.Count == 0;
                // Each edit of the capture hands over new copies, so sent payments are matched by their data.
                var yaEnviados = new List<MovimientoPagoItem>(_pagosEnviados);
                // Each captured payment that finds a match in yaEnviados uses up that copy. Two
                // identical payments therefore need two sent copies before both are skipped.
                foreach (var pago in _movimiento.Pagos)
                {
                    // Compares every field that is sent or that identifies the payment. If any one
                    // of them was edited after a failed attempt, the payment counts as new and is
                    // sent again.
                    var enviado = yaEnviados.FirstOrDefault(p => p.IdFormaPago == pago.IdFormaPago && p.Monto == pago.Monto && p.Moneda == pago.Moneda
                        && p.TasaCambio == pago.TasaCambio && p.NumeroOperacion == pago.NumeroOperacion && p.IdCuentaBancariaTesoreria == pago.IdCuentaBancariaTesoreria);
                    if (enviado != null)
                    {
                        yaEnviados.Remove(enviado);
                        continue;
                    }
                    // The account id comes from the payment when it is set; otherwise it is 2 when
                    // a treasury bank account id is present and 1 when it is not.
                    var dto = new RegistrarPagoCompraDTO
                    {
                        IdCuentaFinanciera = pago.IdCuentaFinanciera ?? (pago.IdCuentaBancariaTesoreria.HasValue ? 2 : 1),
                        FormaPago = pago.FormaPagoNombre,
                        Monto = pago.Monto,
                        Moneda = pago.Moneda,
                        TasaCambio = pago.TasaCambio,
                        ReferenciaOperacion = pago.NumeroOperacion,
                        // La retención se asienta sobre el primer pago únicamente
                        MontoRetencionFiscal = primera ? _retencion : 0m
                    };
                    // Cleared after building the first DTO of this loop, so at most one DTO per
                    // attempt carries _retencion, and none do once a payment from an earlier
                    // attempt has been recorded.
                    primera = false;
                    // Payments are sent one at a time, in capture order. If one throws, the loop
                    // stops and the dialog stays open. Payments already sent are not undone here,
                    // and a later confirm skips them.
                    await ComprasService.RegistrarPagoCompraAsync(IdCompra, dto);
                    // Recorded only after the await returns, so a payment whose call threw stays
                    // unrecorded and is sent again on retry.
                    _pagosEnviados.Add(pago);
                }

                Snackbar.Add("Pago registrado exitosamente.", Severity.Success);
                // Reached only when every payment was sent or skipped; the true result lets the
                // caller know a payment was registered.
                MudDialog.Close(DialogResult.Ok(true));
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; the payments already recorded in
                // _pagosEnviados stay recorded for the next attempt.
                Snackbar.Add($"Error al registrar pago: {ex.Message}", Severity.Error);
            }
            finally
            {
                // Runs on success and failure alike, re-enabling the button when the dialog stays
                // open.
                _guardando = false;
            }
        }

        // ─── Layout del diálogo ─────────────────────────────────────────────
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers in each builder are fixed literals so Blazor's diffing can match
            // frames between renders; each nested RenderFragment has its own numbering starting at
            // 0.
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "TitleContent", (RenderFragment)(titulo =>
            {
                titulo.OpenComponent<MudText>(0);
                titulo.AddComponentParameter(1, "Typo", Typo.h6);
                titulo.AddComponentParameter(2, "ChildContent", (RenderFragment)(texto =>
                {
                    texto.OpenComponent<MudIcon>(0);
                    texto.AddComponentParameter(1, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>");
                    texto.AddComponentParameter(2, "Color", Color.Success);
                    texto.AddComponentParameter(3, "Class", "mr-2");
                    texto.CloseComponent();
                    texto.AddMarkupContent(4, "Registrar Pago a Proveedor");
                }));
                titulo.CloseComponent();
            }));
            builder.AddComponentParameter(2, "DialogContent", (RenderFragment)(contenido =>
            {
                contenido.OpenComponent<MudGrid>(0);
                contenido.AddComponentParameter(1, "Spacing", 2);
                contenido.AddComponentParameter(2, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(0);
                    grid.AddComponentParameter(1, "xs", 12);
                    grid.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(0);
                        item.AddComponentParameter(1, "Elevation", 0);
                        item.AddComponentParameter(2, "Class", "pa-3 app-paper-subtle");
                        item.AddComponentParameter(3, "ChildContent", (RenderFragment)(paper =>
                        {
                            paper.OpenComponent<MudGrid>(0);
                            paper.AddComponentParameter(1, "Spacing", 1);
                            paper.AddComponentParameter(2, "ChildContent", (RenderFragment)(datos =>
                            {
                                // Each call passes its own region sequence (0, 10, 20) so the
                                // frames it emits inside its region never collide with those of
                                // the other calls.
                                RenderDato(datos, 0, 6, "N° COMPRA", NumeroCompra, null);
                                RenderDato(datos, 10, 6, "FACTURA PROVEEDOR", NumeroFactura, null);
                                // Rendered in the error colour with two decimals, for example "USD
                                // 1,250.00" under a culture that uses a comma group separator.
                                RenderDato(datos, 20, 12, "SALDO PENDIENTE", $"{MonedaCodigo} {SaldoPendiente.ToString("N2")}", Color.Error);
                            }));
                            paper.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(3);
                    grid.AddComponentParameter(4, "xs", 12);
                    grid.AddComponentParameter(5, "sm", 6);
                    grid.AddComponentParameter(6, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<decimal>>(0);
                        // Value and ValueChanged form a manual two-way binding; edits go through
                        // OnMontoPagoChanged instead of assigning _montoPago directly.
                        item.AddComponentParameter(1, "Value", _montoPago);
                        item.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal>(this, OnMontoPagoChanged));
                        item.AddComponentParameter(3, "Label", "Total a Pagar");
                        item.AddComponentParameter(4, "Format", "N2");
                        item.AddComponentParameter(5, "Min", 0.01m);
                        // The Min and Max bounds apply only to this field's input; PuedeConfirmar
                        // still checks the range on its own.
                        item.AddComponentParameter(6, "Max", SaldoPendiente);
                        item.AddComponentParameter(7, "Variant", Variant.Outlined);
                        item.AddComponentParameter(8, "Margin", Margin.Dense);
                        item.AddComponentParameter(9, "HelperText", "Máximo: el saldo pendiente");
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(7);
                    grid.AddComponentParameter(8, "xs", 12);
                    grid.AddComponentParameter(9, "sm", 6);
                    grid.AddComponentParameter(10, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<decimal>>(0);
                        item.AddComponentParameter(1, "Label", "Retención Fiscal (IVA/ISLR)");
                        item.AddComponentParameter(2, "Format", "N2");
                        item.AddComponentParameter(3, "Min", 0m);
                        item.AddComponentParameter(4, "Variant", Variant.Outlined);
                        item.AddComponentParameter(5, "Margin", Margin.Dense);
                        item.AddComponentParameter(6, "HelperText", "Opcional");
                        item.AddComponentParameter(7, "Value", _retencion);
                        // Updates only the field; the withholding amount takes no part in
                        // PuedeConfirmar or in the total comparison.
                        item.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<decimal>(this, valor => _retencion = valor));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(11);
                    grid.AddComponentParameter(12, "xs", 12);
                    grid.AddComponentParameter(13, "ChildContent", (RenderFragment)(item =>
                    {
                        // The capture component receives the current total as an editable
                        // suggestion and reports its results through the two callbacks below.
                        item.OpenComponent<MovimientoFinancieroComponent>(0);
                        item.AddComponentParameter(1, "Tipo", "EGRESO");
                        item.AddComponentParameter(2, "MontoSugerido", _montoPago);
                        item.AddComponentParameter(3, "MontoSugeridoEditable", true);
                        item.AddComponentParameter(4, "ModuloOrigen", "COMPRA");
                        item.AddComponentParameter(5, "ReferenciaId", (int)IdCompra);
                        item.AddComponentParameter(6, "ModoAdministrativo", true);
                        item.AddComponentParameter(7, "ReferenciaOpcional", true);
                        item.AddComponentParameter(8, "MonedaInicial", MonedaCodigo);
                        item.AddComponentParameter(9, "DescripcionPredeterminada", "Pago Proveedor Compra " + NumeroCompra);
                        item.AddComponentParameter(10, "OnMovimientoValido", EventCallback.Factory.Create<MovimientoFinancieroData>(this, OnMovimientoCapturado));
                        // Valid data arrives separately through OnMovimientoValido, so this
                        // callback only clears the capture when the component reports that it is
                        // no longer valid.
                        item.AddComponentParameter(11, "OnEstadoValidezChanged", EventCallback.Factory.Create<bool>(this, valido => { if (!valido) _movimiento = null; }));
                        // Keyed by _movimientoKey so a change of total recreates the component
                        // instead of reusing it with stale internal state.
                        item.SetKey(_movimientoKey);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                contenido.CloseComponent();
            }));
            builder.AddComponentParameter(3, "DialogActions", (RenderFragment)(acciones =>
            {
                acciones.OpenComponent<MudButton>(0);
                acciones.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
                acciones.AddComponentParameter(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Cancelar")));
                acciones.CloseComponent();

                acciones.OpenComponent<MudButton>(3);
                acciones.AddComponentParameter(4, "Color", Color.Primary);
                acciones.AddComponentParameter(5, "Variant", Variant.Filled);
                // Wrapping the method as a Func<Task> lets the EventCallback await ConfirmarAsync
                // and re-render the dialog once it completes.
                acciones.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ConfirmarAsync)));
                // Re-evaluated on every render, so the button reflects the latest amount, capture
                // state and save state.
                acciones.AddComponentParameter(7, "Disabled", !PuedeConfirmar || _guardando);
                acciones.AddComponentParameter(8, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(0, "Confirmar Pago")));
                acciones.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one grid cell with a caption label above a bold value; columnas is the cell's xs
        /// width out of 12.
        /// </summary>
        private static void RenderDato(RenderTreeBuilder builder, int secuencia, int columnas, string etiqueta, string valor, Color? color)
        {
            // The region gives the frames inside it their own sequence numbering, which is what
            // lets this helper reuse the literals 0 to 7 on every call.
            builder.OpenRegion(secuencia);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", columnas);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudText>(0);
                item.AddComponentParameter(1, "Typo", Typo.caption);
                item.AddComponentParameter(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, etiqueta)));
                item.CloseComponent();

                item.OpenComponent<MudText>(3);
                item.AddComponentParameter(4, "Typo", Typo.body2);
                // When no colour is given the parameter is omitted entirely, so MudText keeps its
                // default colour.
                if (color.HasValue)
                {
                    item.AddComponentParameter(5, "Color", color.Value);
                }
                item.AddComponentParameter(6, "Class", "font-weight-bold");
                item.AddComponentParameter(7, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, valor)));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
