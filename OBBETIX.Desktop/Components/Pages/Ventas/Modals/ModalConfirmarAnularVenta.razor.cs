/*
 * Shows a confirmation dialog for voiding one sale and, when confirmed, voids it through
 * IVentaService.AnularVentaAsync. BuildRenderTree fills MudDialog's three slots from RenderTitulo,
 * RenderContenido and RenderAcciones, writing the render tree by hand instead of with markup.
 * Motivo is the shared state: the text field's ValueChanged callback writes it, the confirm
 * button's Disabled rule reads it, and ConfirmAsync sends it. _isProcessing is true while the
 * service call runs, which disables both buttons and swaps the confirm label for a spinner. The
 * cascaded dialog instance ends the dialog either way: Cancel dismisses it, and a successful void
 * closes it with DialogResult.Ok(true) so the caller can tell the two outcomes apart.
 */
using OBBETIX.Desktop.Extensions;
using OBBETIX.StoreLogic.DTOs.Ventas;
using OBBETIX.StoreLogic.Services.Comercial;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Threading.Tasks;

namespace OBBETIX.Desktop.Components.Pages.Ventas.Modals
{
    public class ModalConfirmarAnularVenta : ComponentBase
    {
        /// <summary>
        /// Raw SVG inner markup, passed as the Icon of the title's MudIcon and as the StartIcon of
        /// the confirm button.
        /// </summary>
        private const string IconoAdvertencia = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M12,5.99L19.53,19H4.47L12,5.99 M12,2L1,21h22L12,2L12,2z\"/><polygon points=\"13,16 11,16 11,18 13,18\"/><polygon points=\"13,10 11,10 11,15 13,15\"/></g></g></g>";
        private const string IconoEliminar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zm2.46-7.12l1.41-1.41L12 12.59l2.12-2.12 1.41 1.41L13.41 14l2.12 2.12-1.41 1.41L12 15.41l-2.12 2.12-1.41-1.41L10.59 14l-2.13-2.12zM15.5 4l-1-1h-5l-1 1H5v2h14V4z\"/>";

        /// <summary>
        /// Supplied by MudBlazor when the dialog is shown through its dialog service, and the only
        /// route for closing or cancelling it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        /// <summary>
        /// Both RenderContenido and ConfirmAsync read this, so it must be set before the first
        /// render.
        /// </summary>
        [Parameter, EditorRequired] public VerVentasItemDTO Venta { get; set; } = null!;

        public string Motivo { get; set; } = string.Empty;
        /// <summary>
        /// Set only around the service call in ConfirmAsync, and read by RenderAcciones for
        /// Disabled and button content.
        /// </summary>
        private bool _isProcessing = false;

        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IVentaService VentaService { get; set; } = null!;

        private void Cancel() => MudDialog.Cancel();

        private async Task ConfirmAsync()
        {
            // Repeats the confirm button's Disabled rule, so a reason made only of spaces never
            // reaches the service, even if the handler runs anyway.
            if (string.IsNullOrWhiteSpace(Motivo))
                return;

            // Set before the await, so the render Blazor does when the handler first yields
            // already shows the spinner and disabled buttons.
            _isProcessing = true;
            try
            {
                // The reason is trimmed before sending: "  stock error " goes out as "stock
                // error".
                await VentaService.AnularVentaAsync(Venta.IdVenta, Motivo.Trim());
                Snackbar.Add($"Venta #{Venta.IdVenta} anulada correctamente.", Severity.Warning);
                // Reached only if the call did not throw, so a failed void leaves the dialog open
                // for a retry or a cancel.
                MudDialog.Close(DialogResult.Ok(true));
            }
            catch (Exception ex)
            {
                // Shows the exception message as the error toast, and the dialog stays open.
                Snackbar.Add($"Error al anular la venta: {ex.Message}", Severity.Error);
            }
            finally
            {
                // Runs on success and on failure, so the buttons come back after an error instead
                // of staying locked.
                _isProcessing = false;
            }
        }

        /// <summary>
        /// The sequence numbers are constants for each call site, which Blazor's diffing needs to
        /// match frames between renders.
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
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddComponentParameter(2, "Color", Color.Error);
            builder.AddComponentParameter(3, "Class", "d-flex align-center");
            // The title content is the warning icon followed by the plain text "Anular Venta".
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(titulo =>
            {
                titulo.OpenComponent<MudIcon>(5);
                titulo.AddComponentParameter(6, "Icon", IconoAdvertencia);
                titulo.AddComponentParameter(7, "Class", "mr-2");
                titulo.AddComponentParameter(8, "Color", Color.Error);
                titulo.CloseComponent();
                titulo.AddContent(9, "Anular Venta");
            }));
            builder.CloseComponent();
        }

        private void RenderContenido(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Spacing", 3);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudAlert>(3);
                stack.AddComponentParameter(4, "Severity", Severity.Error);
                stack.AddComponentParameter(5, "Dense", false);
                stack.AddComponentParameter(6, "Class", "border-solid border");
                stack.AddAttribute(7, "ChildContent", (RenderFragment)(alerta =>
                {
                    alerta.OpenComponent<MudText>(8);
                    alerta.AddComponentParameter(9, "Typo", Typo.subtitle2);
                    alerta.AddComponentParameter(10, "Class", "font-weight-bold");
                    alerta.AddAttribute(11, "ChildContent", (RenderFragment)(texto =>
                        texto.AddContent(12, "¡ADVERTENCIA DE ACCIÓN CRÍTICA E IRREVERSIBLE!")));
                    alerta.CloseComponent();

                    alerta.OpenComponent<MudText>(13);
                    alerta.AddComponentParameter(14, "Typo", Typo.body2);
                    // Added as markup rather than text, so the strong tags render as bold instead
                    // of appearing as escaped characters.
                    alerta.AddAttribute(15, "ChildContent", (RenderFragment)(texto =>
                        texto.AddMarkupContent(16,
                            "Al anular esta venta, se <strong>revertirá automáticamente el stock</strong> de todos los productos vendidos " +
                            "(reintegrándolos al inventario disponible) y se <strong>anularán todos los cobros y movimientos financieros</strong> " +
                            "asociados en el Libro Mayor.")));
                    alerta.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudPaper>(17);
                stack.AddComponentParameter(18, "Class", "pa-3 app-paper-subtle border-solid border");
                stack.AddComponentParameter(19, "Elevation", 0);
                stack.AddAttribute(20, "ChildContent", (RenderFragment)(papel =>
                {
                    papel.OpenComponent<MudGrid>(21);
                    papel.AddComponentParameter(22, "Spacing", 1);
                    papel.AddAttribute(23, "ChildContent", (RenderFragment)(grilla =>
                    {
                        // MudGrid rows hold 12 columns, so two items of width 6 share a row and
                        // CLIENTE, at 12, takes a whole row.
                        grilla.AddContent(24, Dato(6, "N° VENTA:", $"#{Venta.IdVenta}", "font-weight-bold"));
                        // With no receipt number, a code is built from the id padded to at least
                        // five digits: IdVenta 42 gives "VTA-00042" and 123456 gives "VTA-123456".
                        grilla.AddContent(25, Dato(6, "N° COMPROBANTE:",
                            string.IsNullOrWhiteSpace(Venta.NumeroComprobante) ? $"VTA-{Venta.IdVenta:D5}" : Venta.NumeroComprobante,
                            "font-weight-bold"));
                        grilla.AddContent(26, Dato(12, "CLIENTE:", Venta.ClienteNombre, "font-weight-bold"));
                        grilla.AddContent(27, Dato(6, "TOTAL VENTA:", Venta.TotalFinal.ToBaseCurrencyFormat(), "font-weight-bold color-primary"));
                        // The only call to Dato that passes a color, so only this value is shown
                        // as Color.Success.
                        grilla.AddContent(28, Dato(6, "TOTAL COBRADO:", Venta.MontoPagado.ToBaseCurrencyFormat(), "font-weight-bold", Color.Success));
                    }));
                    papel.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudTextField<string>>(29);
                stack.AddComponentParameter(30, "Label", "Motivo de la anulación (Requerido)");
                stack.AddComponentParameter(31, "Required", true);
                stack.AddComponentParameter(32, "RequiredError", "Debe indicar el motivo de la anulación");
                stack.AddComponentParameter(33, "Lines", 3);
                stack.AddComponentParameter(34, "Variant", Variant.Outlined);
                stack.AddComponentParameter(35, "Margin", Margin.Dense);
                stack.AddComponentParameter(36, "HelperText", "Indique detalladamente por qué se anula esta venta.");
                // The value is pushed in from Motivo on each render, and ValueChanged writes it
                // back, giving two-way binding.
                stack.AddComponentParameter(37, "Value", Motivo);
                // Created with this component as receiver, so each change re-renders it and the
                // confirm button's Disabled rule is checked again against the new reason.
                stack.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, (string valor) => { Motivo = valor; }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one grid cell: a muted caption label over a body2 value, with xs setting the
        /// column span and claseValor setting the value's CSS classes. The fragment captures its
        /// arguments, so each call fixes the values it shows.
        /// </summary>
        private static RenderFragment Dato(int xs, string etiqueta, string? valor, string claseValor, Color? color = null) => builder =>
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", xs);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudText>(3);
                item.AddComponentParameter(4, "Typo", Typo.caption);
                item.AddComponentParameter(5, "Class", "u-text-muted");
                item.AddAttribute(6, "ChildContent", (RenderFragment)(texto => texto.AddContent(7, etiqueta)));
                item.CloseComponent();

                item.OpenComponent<MudText>(8);
                item.AddComponentParameter(9, "Typo", Typo.body2);
                item.AddComponentParameter(10, "Class", claseValor);
                // Without a color the parameter is left out, so MudText keeps its default color
                // rather than getting an explicit one.
                if (color.HasValue)
                    item.AddComponentParameter(11, "Color", color.Value);
                // The value may be null here, as in a sale with no ClienteNombre.
                item.AddAttribute(12, "ChildContent", (RenderFragment)(texto => texto.AddContent(13, valor)));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Renders two buttons, Cancel and confirm, both wired through EventCallback.Factory with
        /// this component as receiver, so their handlers trigger a re-render.
        /// </summary>
        private void RenderAcciones(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            // Disabled while the call runs, so the dialog can't be dismissed halfway through a
            // void.
            builder.AddComponentParameter(2, "Disabled", _isProcessing);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(texto => texto.AddContent(4, "Cancelar")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(5);
            builder.AddComponentParameter(6, "Color", Color.Error);
            builder.AddComponentParameter(7, "Variant", Variant.Filled);
            builder.AddComponentParameter(8, "StartIcon", IconoEliminar);
            // Enabled only with a non-blank reason and no call in progress. For example, Motivo "
            // " keeps it disabled, and so does any reason while _isProcessing is true.
            builder.AddComponentParameter(9, "Disabled", string.IsNullOrWhiteSpace(Motivo) || _isProcessing);
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAsync));
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(boton =>
            {
                // While processing, the label becomes a small indeterminate spinner plus
                // "Anulando..."; otherwise it is the fixed confirm text.
                if (_isProcessing)
                {
                    boton.OpenComponent<MudProgressCircular>(12);
                    boton.AddComponentParameter(13, "Class", "ms-n1");
                    boton.AddComponentParameter(14, "Size", Size.Small);
                    boton.AddComponentParameter(15, "Indeterminate", true);
                    boton.CloseComponent();

                    boton.OpenComponent<MudText>(16);
                    boton.AddComponentParameter(17, "Class", "ms-2");
                    boton.AddAttribute(18, "ChildContent", (RenderFragment)(texto => texto.AddContent(19, "Anulando...")));
                    boton.CloseComponent();
                }
                else
                {
                    // A constant markup string, added as markup so the span is rendered as an
                    // element rather than as text.
                    boton.AddMarkupContent(20, "<span>CONFIRMAR ANULACIÓN</span>");
                }
            }));
            builder.CloseComponent();
        }
    }
}
