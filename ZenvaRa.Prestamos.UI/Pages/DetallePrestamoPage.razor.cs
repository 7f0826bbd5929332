/*
 * Blazor page for a single loan, reached by a numeric id, that loads the loan through
 * IPrestamosService. It draws a header, four summary cards and two tabs (amortization schedule and
 * payment history) from MudBlazor components in a hand-written render tree. The loan is fetched
 * again whenever parameters are set and after each successful mutation, except delete, which
 * navigates away. So what is shown always comes from the service and is never patched locally. The
 * four mutating actions each go through an IDialogService prompt, call the service and report the
 * outcome in a snackbar: paying an installment through a ModalPagarCuota dialog, voiding the loan,
 * deleting it, and voiding one payment. The _prestamo and _cargando fields are the only state that
 * the loader, the handlers and BuildRenderTree share, and BuildRenderTree uses them to choose
 * between the progress bar, the not-found alert and the full view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Prestamos.Shared.Enums;
using ZenvaRa.Prestamos.Shared.Ports;
using ZenvaRa.Prestamos.UI.Components;
using ZenvaRa.UI.Shared.Components.Common;

namespace ZenvaRa.Prestamos.UI.Pages;

/// <summary>
/// The {Id:long} constraint lets only URLs whose last segment parses as a 64-bit integer reach this
/// page, and the parsed value is bound to Id below.
/// </summary>
[Route("/prestamos/{Id:long}")]
public class DetallePrestamoPage : ComponentBase
{
    /// <summary>
    /// Set by the router from the route segment. If Id changes while the page stays mounted,
    /// OnParametersSetAsync runs again and reloads the loan.
    /// </summary>
    [Parameter]
    public long Id { get; set; }

    /// <summary>
    /// Injected by the component activator before any lifecycle method runs, so default! only
    /// silences the nullability warning. The same holds for the three injections below.
    /// </summary>
    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// The page's only data source. Every read and every mutation (installment payment, loan void,
    /// delete, payment void) goes through this port, and the page keeps no copy other than
    /// _prestamo.
    /// </summary>
    [Inject]
    private IPrestamosService PrestamosService { get; set; } = default!;

    /// <summary>
    /// The last loan that loaded successfully. It is null before the first load completes, when the
    /// first load fails, or when the service returns nothing. A failed reload leaves the previous
    /// value in place, because the catch in CargarPrestamo does not clear it.
    /// </summary>
    private PrestamoDto? _prestamo;
    /// <summary>
    /// Starts true so the very first render, which happens before the service call completes, shows
    /// the progress bar. Without it, a null _prestamo would show the not-found alert.
    /// </summary>
    private bool _cargando = true;

    /// <summary>
    /// Runs on first mount and every time parameters are set again. Moving in place from one loan
    /// id to another therefore reloads the data instead of keeping the old loan.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await CargarPrestamo();
    }

    /// <summary>
    /// Shared refresh routine, used at startup and after every successful mutation except delete.
    /// It never lets an exception escape. A failure becomes an error snackbar with only the
    /// top-level exception message, unlike the handlers below, which dig into inner exceptions.
    /// </summary>
    private async Task CargarPrestamo()
    {
        // Reset on every call because the method is reused after mutations, not only for the first
        // load.
        _cargando = true;
        try
        {
            // Id is read at call time, so the request always matches the current route parameter.
            _prestamo = await PrestamosService.ObtenerPrestamoPorIdAsync(Id);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar préstamo: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Placed in finally so the page leaves the loading state even when the call fails.
            // Otherwise BuildRenderTree would stay on the progress bar for good.
            _cargando = false;
        }
    }

    /// <summary>
    /// Used by both Volver buttons and after a successful delete. It always goes to the
    /// administration route with tab=prestamos in the query string.
    /// </summary>
    private void Volver()
    {
        Navigation.NavigateTo("/administracion?tab=prestamos");
    }

    /// <summary>
    /// Opens the payment dialog for one installment. It submits the dialog's result and reloads
    /// only when the dialog hands back a RegistrarPagoCuotaRequest; the request is built by the
    /// dialog and passed on unchanged.
    /// </summary>
    private async Task AbrirModalPagar(CuotaAmortizacionDto cuota)
    {
        // Guards against clicks when no loan is loaded. The currency code sent to the dialog comes
        // from the loan, not from the installment.
        if (_prestamo == null) return;

        // Typed dialog parameters bind by property expression, so renaming Cuota or MonedaCodigo
        // on ModalPagarCuota breaks compilation here rather than failing at runtime.
        var parameters = new DialogParameters<ModalPagarCuota>
        {
            { x => x.Cuota, cuota },
            { x => x.MonedaCodigo, _prestamo.MonedaCodigo }
        };

        var dialog = await DialogService.ShowAsync<ModalPagarCuota>("Registrar Pago de Cuota", parameters);
        // Awaiting Result suspends this handler until the dialog closes, however it is closed.
        var result = await dialog.Result;

        // Three conditions must all hold: a result exists, the user did not cancel, and Data is
        // the expected request type. Any other payload, including null Data on a non-cancelled
        // close, does nothing and shows no message.
        if (result != null && !result.Canceled && result.Data is RegistrarPagoCuotaRequest req)
        {
            try
            {
                // Service errors are caught below and shown with the innermost non-empty exception
                // message. On failure nothing is reloaded, so the schedule stays as it was.
                await PrestamosService.RegistrarPagoCuotaAsync(req);
                Snackbar.Add("Pago de cuota registrado e imputado con éxito", Severity.Success);
                await CargarPrestamo(); // refrescar vista
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al procesar pago: {ObtenerMensajeError(ex)}", Severity.Error);
            }
        }
    }

    /// <summary>
    /// Voids the whole loan. It is reachable only from the header button, which is rendered only
    /// while the loan is Activo.
    /// </summary>
    private async Task ConfirmarAnularPrestamo()
    {
        // The loan id used in both the prompt and the service call is read from _prestamo, so
        // nothing happens without a loaded loan.
        if (_prestamo == null) return;

        // ShowMessageBoxAsync yields a nullable bool. The prompt includes the loan number so the
        // user confirms the exact record.
        var confirmado = await DialogService.ShowMessageBoxAsync(
            "Anular Préstamo",
            $"¿Está seguro de que desea anular el préstamo #{_prestamo.IdPrestamo}? Esta acción revertirá el movimiento contable y de tesorería del desembolso.",
            yesText: "Sí, Anular",
            cancelText: "Cancelar");

        // Comparing with true treats both false and null (dialog dismissed without a choice) as a
        // refusal.
        if (confirmado == true)
        {
            try
            {
                // The reason string is fixed, so the user is never asked for one. A false return
                // and a thrown exception take different branches below.
                var success = await PrestamosService.AnularPrestamoAsync(_prestamo.IdPrestamo, "Anulación manual por usuario");
                // A false result gives a warning snackbar and no reload. Exceptions go to the
                // error branch instead.
                if (success)
                {
                    Snackbar.Add($"Préstamo #{_prestamo.IdPrestamo} anulado exitosamente", Severity.Success);
                    // Reloads so the status chip, the Anular button (shown only for Activo) and
                    // the per-row Pagar buttons match the state the service now returns.
                    await CargarPrestamo();
                }
                else
                {
                    Snackbar.Add("No se pudo anular el préstamo.", Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al anular préstamo: {ObtenerMensajeError(ex)}", Severity.Error);
            }
        }
    }

    /// <summary>
    /// Permanent delete. Unlike the void, success navigates back instead of reloading, because the
    /// record no longer exists to be shown.
    /// </summary>
    private async Task ConfirmarEliminarPrestamo()
    {
        if (_prestamo == null) return;

        var confirmado = await DialogService.ShowMessageBoxAsync(
            "Eliminar Préstamo",
            $"¿Está seguro de que desea ELIMINAR definitivamente el préstamo #{_prestamo.IdPrestamo}? Esta acción revertirá todos los movimientos contables vinculados (desembolso y abonos) y borrará el préstamo del sistema.",
            yesText: "Sí, Eliminar Definitivamente",
            cancelText: "Cancelar");

        if (confirmado == true)
        {
            try
            {
                // Same three-way split as the void: true navigates away, false shows a warning and
                // leaves the page as is, and an exception shows an error.
                var success = await PrestamosService.EliminarPrestamoAsync(_prestamo.IdPrestamo);
                if (success)
                {
                    Snackbar.Add($"Préstamo #{_prestamo.IdPrestamo} eliminado exitosamente", Severity.Success);
                    // Navigation replaces the reload here, so _prestamo is never refreshed after a
                    // delete.
                    Volver();
                }
                else
                {
                    Snackbar.Add("No se pudo eliminar el préstamo.", Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al eliminar préstamo: {ObtenerMensajeError(ex)}", Severity.Error);
            }
        }
    }

    /// <summary>
    /// Voids one payment. There is no _prestamo guard because the prompt and the service call use
    /// only the pago row handed in by the history table.
    /// </summary>
    private async Task ConfirmarAnularPago(PagoCuotaDto pago)
    {
        // The amount uses N2. For example, a MontoTotalPagado of 1500 with MonedaCodigo "USD"
        // reads as "USD 1,500.00" under an English culture.
        var confirmado = await DialogService.ShowMessageBoxAsync(
            "Anular Pago",
            $"¿Desea anular el pago #{pago.IdPagoCuota} por {pago.MonedaCodigo} {pago.MontoTotalPagado:N2}? Se revertirán las imputaciones a la cuota y los movimientos asociados.",
            yesText: "Sí, Anular Pago",
            cancelText: "Cancelar");

        if (confirmado == true)
        {
            try
            {
                // The void reason is a fixed string, as in the loan void. Only the payment id
                // identifies what is voided.
                var success = await PrestamosService.AnularPagoCuotaAsync(pago.IdPagoCuota, "Anulación manual de pago");
                if (success)
                {
                    Snackbar.Add($"Pago #{pago.IdPagoCuota} anulado exitosamente", Severity.Success);
                    // Reloads so the payment history, the installment figures and the summary
                    // cards are fetched again after the service call.
                    await CargarPrestamo();
                }
                else
                {
                    Snackbar.Add("No se pudo anular el pago.", Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al anular pago: {ObtenerMensajeError(ex)}", Severity.Error);
            }
        }
    }

    /// <summary>
    /// Builds the user-facing error text from an exception chain. It walks InnerException to the
    /// end and keeps the last message that is not null or whitespace, falling back to the top-level
    /// message only when no inner one qualifies. Example: outer "A", inner "B", innermost "" gives
    /// "B", while a single exception with message "A" gives "A".
    /// </summary>
    private static string ObtenerMensajeError(Exception ex)
    {
        var mensaje = ex.Message;
        // Starts at the first inner exception, since ex itself is already covered by the initial
        // value of mensaje.
        var inner = ex.InnerException;
        // The loop visits every inner exception, so a deeper non-empty message always replaces a
        // shallower one.
        while (inner != null)
        {
            if (!string.IsNullOrWhiteSpace(inner.Message))
            {
                mensaje = inner.Message;
            }
            inner = inner.InnerException;
        }
        return mensaje;
    }

    /// <summary>
    /// Hand-written render tree in place of Razor markup. Every Open call needs a matching Close on
    /// the same builder. The integer sequence numbers are literals that Blazor's diffing uses to
    /// match frames across renders, so any new frame needs its own unused literal, never a computed
    /// value. Nested RenderFragment lambdas run later, when the child component that receives them
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The six icon constants are inline SVG markup strings passed to MudBlazor's StartIcon and
        // Icon parameters. As const locals they are compile-time literals.
        const string iconoVolver = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>";
        const string iconoAnular = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";
        const string iconoEliminar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
        const string iconoPagar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z\"/>";
        const string iconoCronograma = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18h-2v-2h2V18z\"/></g>";
        const string iconoHistorial = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M9,4v1.38c-0.83-0.33-1.72-0.5-2.61-0.5c-1.79,0-3.58,0.68-4.95,2.05l3.33,3.33h1.11v1.11c0.86,0.86,1.98,1.31,3.11,1.36 V15H6v3c0,1.1,0.9,2,2,2h10c1.66,0,3-1.34,3-3V4H9z M7.89,10.41V8.26H5.61L4.57,7.22C5.14,7,5.76,6.88,6.39,6.88 c1.34,0,2.59,0.52,3.54,1.46l1.41,1.41l-0.2,0.2c-0.51,0.51-1.19,0.8-1.92,0.8C8.75,10.75,8.29,10.63,7.89,10.41z M19,17 c0,0.55-0.45,1-1,1s-1-0.45-1-1v-2h-6v-2.59c0.57-0.23,1.1-0.57,1.56-1.03l0.2-0.2L15.59,14H17v-1.41l-6-5.97V6h8V17z\"/></g></g>";

        // Single root component: the loading bar, the not-found state and the full view are all
        // rendered inside this container.
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Large);
        builder.AddComponentParameter(2, "Class", "mt-4 mb-8");
        // The early returns below exit only this lambda. The container is still closed by the
        // builder.CloseComponent at the end of the method.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(contenedor =>
        {
            // Checked before _prestamo so a load still in progress never shows the not-found
            // alert.
            if (_cargando)
            {
                // The bar is indeterminate because the service call reports no progress.
                contenedor.OpenComponent<MudProgressLinear>(4);
                contenedor.AddComponentParameter(5, "Color", Color.Primary);
                contenedor.AddComponentParameter(6, "Indeterminate", true);
                contenedor.AddComponentParameter(7, "Class", "my-4");
                contenedor.CloseComponent();
                return;
            }

            // Reached when loading has finished without a loan, whether the service returned
            // nothing or the first load threw.
            if (_prestamo == null)
            {
                // No retry is offered here; the only way forward is the button back to the loans
                // list.
                contenedor.OpenComponent<MudAlert>(8);
                contenedor.AddComponentParameter(9, "Severity", Severity.Error);
                contenedor.AddAttribute(10, "ChildContent", (RenderFragment)(b => b.AddContent(11, "Préstamo no encontrado")));
                contenedor.CloseComponent();

                contenedor.OpenComponent<MudButton>(12);
                contenedor.AddComponentParameter(13, "Variant", Variant.Outlined);
                contenedor.AddComponentParameter(14, "Color", Color.Secondary);
                contenedor.AddComponentParameter(15, "StartIcon", iconoVolver);
                // The EventCallback is created with this as receiver, so the page re-renders after
                // Volver runs.
                contenedor.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Volver));
                contenedor.AddComponentParameter(17, "Class", "mt-3");
                contenedor.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(19, "Volver a Préstamos")));
                contenedor.CloseComponent();
                return;
            }

            // Copied into a local so the nested lambdas, which run later during child renders,
            // capture a reference already known to be non-null instead of reading the field again.
            var prestamo = _prestamo;

            // Encabezado
            contenedor.OpenComponent<MudStack>(20);
            // Header row: the title block on the left and the action buttons on the right, pushed
            // apart by SpaceBetween.
            contenedor.AddComponentParameter(21, "Row", true);
            contenedor.AddComponentParameter(22, "AlignItems", AlignItems.Center);
            contenedor.AddComponentParameter(23, "Justify", Justify.SpaceBetween);
            contenedor.AddComponentParameter(24, "Class", "mb-4");
            contenedor.AddAttribute(25, "ChildContent", (RenderFragment)(encabezado =>
            {
                // The plain div groups the title stack and the subtitle into one flex child, so
                // SpaceBetween sets them as a unit against the action buttons.
                encabezado.OpenElement(26, "div");

                encabezado.OpenComponent<MudStack>(27);
                encabezado.AddComponentParameter(28, "Row", true);
                encabezado.AddComponentParameter(29, "AlignItems", AlignItems.Center);
                encabezado.AddComponentParameter(30, "Spacing", 2);
                encabezado.AddAttribute(31, "ChildContent", (RenderFragment)(titulo =>
                {
                    titulo.OpenComponent<MudText>(32);
                    titulo.AddComponentParameter(33, "Typo", Typo.h4);
                    titulo.AddComponentParameter(34, "Color", Color.Primary);
                    titulo.AddComponentParameter(35, "Class", "fw-bold");
                    // The title is the literal text followed by the numeric id, e.g. "Préstamo
                    // #57".
                    titulo.AddAttribute(36, "ChildContent", (RenderFragment)(b =>
                    {
                        b.AddContent(37, "Préstamo #");
                        b.AddContent(38, prestamo.IdPrestamo);
                    }));
                    titulo.CloseComponent();

                    // Fixed chip, shown for every loan whatever its status.
                    titulo.OpenComponent<MudChip<string>>(39);
                    titulo.AddComponentParameter(40, "Color", Color.Error);
                    titulo.AddComponentParameter(41, "Size", Size.Small);
                    titulo.AddAttribute(42, "ChildContent", (RenderFragment)(b => b.AddContent(43, "Pasivo Financiero")));
                    titulo.CloseComponent();

                    // Only Activo and Cancelado get a status chip. Any other EstadoPrestamo value
                    // shows no status chip at all.
                    if (prestamo.Estado == EstadoPrestamo.Activo)
                    {
                        titulo.OpenComponent<MudChip<string>>(44);
                        titulo.AddComponentParameter(45, "Color", Color.Primary);
                        titulo.AddComponentParameter(46, "Size", Size.Small);
                        titulo.AddAttribute(47, "ChildContent", (RenderFragment)(b => b.AddContent(48, "Activo")));
                        titulo.CloseComponent();
                    }
                    else if (prestamo.Estado == EstadoPrestamo.Cancelado)
                    {
                        titulo.OpenComponent<MudChip<string>>(49);
                        titulo.AddComponentParameter(50, "Color", Color.Success);
                        titulo.AddComponentParameter(51, "Size", Size.Small);
                        titulo.AddAttribute(52, "ChildContent", (RenderFragment)(b => b.AddContent(53, "Cancelado / Pagado")));
                        titulo.CloseComponent();
                    }
                }));
                encabezado.CloseComponent();

                // Subtitle line with the counterparty, disbursement date and currency, written as
                // plain text segments around two bold elements.
                encabezado.OpenComponent<MudText>(54);
                encabezado.AddComponentParameter(55, "Typo", Typo.body2);
                encabezado.AddComponentParameter(56, "Color", Color.Secondary);
                encabezado.AddAttribute(57, "ChildContent", (RenderFragment)(b =>
                {
                    b.AddContent(58, "Acreedor / Prestamista: ");
                    b.OpenElement(59, "b");
                    // The fallback applies only when NombreContraparteExterno is null; an empty
                    // string still renders as an empty bold element. Example: a null name with
                    // IdTercero 42 shows "Tercero #42".
                    b.AddContent(60, prestamo.NombreContraparteExterno ?? $"Tercero #{prestamo.IdTercero}");
                    b.CloseElement();
                    b.AddContent(61, " | Desembolsado: ");
                    // ToLocalTime converts the UTC value into the time zone of the process running
                    // the component. In a custom format "/" is the culture's date separator, so
                    // slashes are not guaranteed.
                    b.AddContent(62, prestamo.FechaDesembolsoUtc.ToLocalTime().ToString("dd/MM/yyyy"));
                    b.AddContent(63, " | Moneda: ");
                    b.OpenElement(64, "b");
                    b.AddContent(65, prestamo.MonedaCodigo);
                    b.CloseElement();
                }));
                encabezado.CloseComponent();

                encabezado.CloseElement();

                // The action buttons sit in their own row stack, so leaving out Anular just closes
                // the gap.
                encabezado.OpenComponent<MudStack>(66);
                encabezado.AddComponentParameter(67, "Row", true);
                encabezado.AddComponentParameter(68, "Spacing", 2);
                encabezado.AddAttribute(69, "ChildContent", (RenderFragment)(acciones =>
                {
                    acciones.OpenComponent<MudButton>(70);
                    acciones.AddComponentParameter(71, "Variant", Variant.Outlined);
                    acciones.AddComponentParameter(72, "Color", Color.Secondary);
                    acciones.AddComponentParameter(73, "StartIcon", iconoVolver);
                    acciones.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Volver));
                    acciones.AddAttribute(75, "ChildContent", (RenderFragment)(b => b.AddContent(76, "Volver")));
                    acciones.CloseComponent();

                    // Void is offered only for Activo loans, while the Eliminar button below is
                    // rendered for every status.
                    if (prestamo.Estado == EstadoPrestamo.Activo)
                    {
                        acciones.OpenComponent<MudButton>(77);
                        acciones.AddComponentParameter(78, "Variant", Variant.Outlined);
                        acciones.AddComponentParameter(79, "Color", Color.Warning);
                        acciones.AddComponentParameter(80, "StartIcon", iconoAnular);
                        acciones.AddComponentParameter(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmarAnularPrestamo));
                        acciones.AddAttribute(82, "ChildContent", (RenderFragment)(b => b.AddContent(83, "Anular Préstamo")));
                        acciones.CloseComponent();
                    }

                    // Rendered for every loan status. A click still goes through the confirmation
                    // prompt in ConfirmarEliminarPrestamo first.
                    acciones.OpenComponent<MudButton>(84);
                    acciones.AddComponentParameter(85, "Variant", Variant.Filled);
                    acciones.AddComponentParameter(86, "Color", Color.Error);
                    acciones.AddComponentParameter(87, "StartIcon", iconoEliminar);
                    acciones.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmarEliminarPrestamo));
                    acciones.AddAttribute(89, "ChildContent", (RenderFragment)(b => b.AddContent(90, "Eliminar Préstamo")));
                    acciones.CloseComponent();
                }));
                encabezado.CloseComponent();
            }));
            contenedor.CloseComponent();

            // Tarjetas de resumen
            contenedor.OpenComponent<MudGrid>(91);
            // With sm=3, the four cards fill the 12-column grid in one row from the small
            // breakpoint up. Below that breakpoint each card takes the full width (xs=12).
            contenedor.AddComponentParameter(92, "Spacing", 3);
            contenedor.AddComponentParameter(93, "Class", "mb-6");
            contenedor.AddAttribute(94, "ChildContent", (RenderFragment)(grilla =>
            {
                grilla.OpenComponent<MudItem>(95);
                grilla.AddComponentParameter(96, "xs", 12);
                grilla.AddComponentParameter(97, "sm", 3);
                grilla.AddAttribute(98, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(99);
                    item.AddComponentParameter(100, "Elevation", 2);
                    // The border utility classes give each card a colored left edge, and each of
                    // the four cards uses a different color.
                    item.AddComponentParameter(101, "Class", "pa-4 border-l-4 border-primary");
                    item.AddAttribute(102, "ChildContent", (RenderFragment)(papel =>
                    {
                        papel.OpenComponent<MudText>(103);
                        papel.AddComponentParameter(104, "Typo", Typo.caption);
                        papel.AddComponentParameter(105, "Color", Color.Secondary);
                        papel.AddAttribute(106, "ChildContent", (RenderFragment)(b => b.AddContent(107, "Monto Principal")));
                        papel.CloseComponent();

                        papel.OpenComponent<MudText>(108);
                        papel.AddComponentParameter(109, "Typo", Typo.h5);
                        papel.AddComponentParameter(110, "Class", "fw-bold");
                        papel.AddAttribute(111, "ChildContent", (RenderFragment)(b =>
                        {
                            b.AddContent(112, prestamo.MonedaCodigo);
                            b.AddContent(113, " ");
                            // N2 gives two decimals with culture group separators after the
                            // currency code and a space, e.g. 250000 shows as "USD 250,000.00" in
                            // an English culture.
                            b.AddContent(114, prestamo.MontoPrincipal.ToString("N2"));
                        }));
                        papel.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grilla.CloseComponent();

                grilla.OpenComponent<MudItem>(115);
                grilla.AddComponentParameter(116, "xs", 12);
                grilla.AddComponentParameter(117, "sm", 3);
                grilla.AddAttribute(118, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(119);
                    item.AddComponentParameter(120, "Elevation", 2);
                    item.AddComponentParameter(121, "Class", "pa-4 border-l-4 border-warning");
                    item.AddAttribute(122, "ChildContent", (RenderFragment)(papel =>
                    {
                        papel.OpenComponent<MudText>(123);
                        papel.AddComponentParameter(124, "Typo", Typo.caption);
                        papel.AddComponentParameter(125, "Color", Color.Secondary);
                        papel.AddAttribute(126, "ChildContent", (RenderFragment)(b => b.AddContent(127, "Saldo Capital Pendiente")));
                        papel.CloseComponent();

                        papel.OpenComponent<MudText>(128);
                        papel.AddComponentParameter(129, "Typo", Typo.h5);
                        papel.AddComponentParameter(130, "Class", "fw-bold");
                        papel.AddComponentParameter(131, "Color", Color.Warning);
                        papel.AddAttribute(132, "ChildContent", (RenderFragment)(b =>
                        {
                            b.AddContent(133, prestamo.MonedaCodigo);
                            b.AddContent(134, " ");
                            // Outstanding principal is taken straight from the DTO; the page
                            // computes no balance of its own.
                            b.AddContent(135, prestamo.SaldoCapitalPendiente.ToString("N2"));
                        }));
                        papel.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grilla.CloseComponent();

                grilla.OpenComponent<MudItem>(136);
                grilla.AddComponentParameter(137, "xs", 12);
                grilla.AddComponentParameter(138, "sm", 3);
                grilla.AddAttribute(139, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(140);
                    item.AddComponentParameter(141, "Elevation", 2);
                    item.AddComponentParameter(142, "Class", "pa-4 border-l-4 border-success");
                    item.AddAttribute(143, "ChildContent", (RenderFragment)(papel =>
                    {
                        papel.OpenComponent<MudText>(144);
                        papel.AddComponentParameter(145, "Typo", Typo.caption);
                        papel.AddComponentParameter(146, "Color", Color.Secondary);
                        papel.AddAttribute(147, "ChildContent", (RenderFragment)(b => b.AddContent(148, "Intereses Pagados")));
                        papel.CloseComponent();

                        papel.OpenComponent<MudText>(149);
                        papel.AddComponentParameter(150, "Typo", Typo.h5);
                        papel.AddComponentParameter(151, "Class", "fw-bold");
                        papel.AddComponentParameter(152, "Color", Color.Success);
                        papel.AddAttribute(153, "ChildContent", (RenderFragment)(b =>
                        {
                            b.AddContent(154, prestamo.MonedaCodigo);
                            b.AddContent(155, " ");
                            // The value is the DTO's TotalInteresesPagados, not a sum over the
                            // payment rows shown in the history tab.
                            b.AddContent(156, prestamo.TotalInteresesPagados.ToString("N2"));
                        }));
                        papel.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grilla.CloseComponent();

                grilla.OpenComponent<MudItem>(157);
                grilla.AddComponentParameter(158, "xs", 12);
                grilla.AddComponentParameter(159, "sm", 3);
                grilla.AddAttribute(160, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(161);
                    item.AddComponentParameter(162, "Elevation", 2);
                    item.AddComponentParameter(163, "Class", "pa-4 border-l-4 border-secondary");
                    item.AddAttribute(164, "ChildContent", (RenderFragment)(papel =>
                    {
                        papel.OpenComponent<MudText>(165);
                        papel.AddComponentParameter(166, "Typo", Typo.caption);
                        papel.AddComponentParameter(167, "Color", Color.Secondary);
                        papel.AddAttribute(168, "ChildContent", (RenderFragment)(b => b.AddContent(169, "Tasa / Modalidad")));
                        papel.CloseComponent();

                        papel.OpenComponent<MudText>(170);
                        papel.AddComponentParameter(171, "Typo", Typo.h5);
                        papel.AddComponentParameter(172, "Class", "fw-bold");
                        papel.AddAttribute(173, "ChildContent", (RenderFragment)(b =>
                        {
                            // The rate is shown as stored, with two decimals and a literal percent
                            // sign: 12.5 becomes "12.50%". The page applies no scaling.
                            b.AddContent(174, prestamo.TasaInteresPorcentual.ToString("N2"));
                            b.AddContent(175, "%");
                        }));
                        papel.CloseComponent();

                        papel.OpenComponent<MudText>(176);
                        papel.AddComponentParameter(177, "Typo", Typo.caption);
                        papel.AddAttribute(178, "ChildContent", (RenderFragment)(b =>
                        {
                            b.AddContent(179, "Cuotas Fijas - ");
                            // "Cuotas Fijas" is constant text; only the Periodicidad string comes
                            // from the loan.
                            b.AddContent(180, prestamo.Periodicidad);
                        }));
                        papel.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grilla.CloseComponent();
            }));
            contenedor.CloseComponent();

            // Pestañas
            contenedor.OpenComponent<MudTabs>(181);
            contenedor.AddComponentParameter(182, "Elevation", 2);
            contenedor.AddComponentParameter(183, "Rounded", true);
            contenedor.AddComponentParameter(184, "ApplyEffectsToContainer", true);
            contenedor.AddAttribute(185, "ChildContent", (RenderFragment)(pestanas =>
            {
                pestanas.OpenComponent<MudTabPanel>(186);
                pestanas.AddComponentParameter(187, "Text", "Cronograma de Amortización");
                pestanas.AddComponentParameter(188, "Icon", iconoCronograma);
                pestanas.AddAttribute(189, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<MudStack>(190);
                    panel.AddComponentParameter(191, "Row", true);
                    panel.AddComponentParameter(192, "AlignItems", AlignItems.Center);
                    panel.AddComponentParameter(193, "Justify", Justify.SpaceBetween);
                    panel.AddComponentParameter(194, "Class", "mb-3");
                    panel.AddAttribute(195, "ChildContent", (RenderFragment)(fila =>
                    {
                        fila.OpenComponent<MudText>(196);
                        fila.AddComponentParameter(197, "Typo", Typo.h6);
                        fila.AddAttribute(198, "ChildContent", (RenderFragment)(b =>
                        {
                            // The counter, e.g. "Cuotas del Cronograma (3 de 12 pagadas)", uses
                            // the DTO's counts rather than counting rows whose EstaPagada is set.
                            b.AddContent(199, "Cuotas del Cronograma (");
                            b.AddContent(200, prestamo.CuotasPagadas);
                            b.AddContent(201, " de ");
                            b.AddContent(202, prestamo.CantidadCuotasTotal);
                            b.AddContent(203, " pagadas)");
                        }));
                        fila.CloseComponent();

                        // The accounting-entry chip appears only when the disbursement has a
                        // linked movement id.
                        if (prestamo.IdMovimientoFinanzasDesembolso.HasValue)
                        {
                            fila.OpenComponent<MudChip<string>>(204);
                            fila.AddComponentParameter(205, "Size", Size.Small);
                            fila.AddComponentParameter(206, "Color", Color.Dark);
                            fila.AddComponentParameter(207, "Variant", Variant.Outlined);
                            fila.AddAttribute(208, "ChildContent", (RenderFragment)(b =>
                            {
                                b.AddContent(209, "Asiento Desembolso Contable #");
                                b.AddContent(210, prestamo.IdMovimientoFinanzasDesembolso);
                            }));
                            fila.CloseComponent();
                        }
                    }));
                    panel.CloseComponent();

                    panel.OpenElement(211, "div");
                    panel.AddAttribute(212, "class", "jv-table-container app-table-container");
                    // Schedule table bound to the loan's Cuotas collection. It has no sort labels,
                    // so rows keep the order the service returns.
                    panel.OpenComponent<MudTable<CuotaAmortizacionDto>>(213);
                    // The collection reference comes from the current DTO. A reload replaces the
                    // DTO, so the next render hands the table the new collection.
                    panel.AddComponentParameter(214, "Items", prestamo.Cuotas);
                    panel.AddComponentParameter(215, "Hover", true);
                    panel.AddComponentParameter(216, "Dense", true);
                    panel.AddComponentParameter(217, "Striped", true);
                    panel.AddComponentParameter(218, "Elevation", 0);
                    panel.AddComponentParameter(219, "FixedHeader", true);
                    panel.AddComponentParameter(220, "Height", "100%");
                    panel.AddComponentParameter(221, "Class", "v2-table-header w-100");
                    // The nine header cells must stay in the same order as the nine MudTd cells in
                    // RowTemplate, because columns line up by position only.
                    panel.AddComponentParameter(222, "HeaderContent", (RenderFragment)(encabezados =>
                    {
                        encabezados.OpenComponent<MudTh>(223);
                        encabezados.AddAttribute(224, "ChildContent", (RenderFragment)(b => b.AddContent(225, "N°")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(226);
                        encabezados.AddAttribute(227, "ChildContent", (RenderFragment)(b => b.AddContent(228, "Vencimiento")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(229);
                        encabezados.AddComponentParameter(230, "Class", "text-end");
                        encabezados.AddAttribute(231, "ChildContent", (RenderFragment)(b => b.AddContent(232, "Capital")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(233);
                        encabezados.AddComponentParameter(234, "Class", "text-end");
                        encabezados.AddAttribute(235, "ChildContent", (RenderFragment)(b => b.AddContent(236, "Interés")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(237);
                        encabezados.AddComponentParameter(238, "Class", "text-end");
                        encabezados.AddAttribute(239, "ChildContent", (RenderFragment)(b => b.AddContent(240, "Total Prog.")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(241);
                        encabezados.AddComponentParameter(242, "Class", "text-end");
                        encabezados.AddAttribute(243, "ChildContent", (RenderFragment)(b => b.AddContent(244, "Mora")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(245);
                        encabezados.AddComponentParameter(246, "Class", "text-end");
                        encabezados.AddAttribute(247, "ChildContent", (RenderFragment)(b => b.AddContent(248, "Pagado")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(249);
                        encabezados.AddAttribute(250, "ChildContent", (RenderFragment)(b => b.AddContent(251, "Estado")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(252);
                        encabezados.AddComponentParameter(253, "Class", "text-end");
                        encabezados.AddAttribute(254, "ChildContent", (RenderFragment)(b => b.AddContent(255, "Acción")));
                        encabezados.CloseComponent();
                    }));
                    // RowTemplate is invoked once per installment. The curried lambda takes the
                    // row item and returns the fragment that writes that row's cells.
                    panel.AddComponentParameter(256, "RowTemplate", (RenderFragment<CuotaAmortizacionDto>)(cuota => celdas =>
                    {
                        celdas.OpenComponent<MudTd>(257);
                        // DataLabel is the caption MudTable shows beside the value when it
                        // switches to its stacked small-screen layout.
                        celdas.AddComponentParameter(258, "DataLabel", "N°");
                        celdas.AddAttribute(259, "ChildContent", (RenderFragment)(b => b.AddContent(260, cuota.NumeroCuota)));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(261);
                        celdas.AddComponentParameter(262, "DataLabel", "Vencimiento");
                        // The due date is formatted as is, with no time zone conversion, unlike
                        // the UTC-based dates in the header and in the history.
                        celdas.AddAttribute(263, "ChildContent", (RenderFragment)(b => b.AddContent(264, cuota.FechaVencimiento.ToString("dd/MM/yyyy"))));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(265);
                        celdas.AddComponentParameter(266, "DataLabel", "Capital");
                        celdas.AddComponentParameter(267, "Class", "text-end");
                        celdas.AddAttribute(268, "ChildContent", (RenderFragment)(b => b.AddContent(269, cuota.MontoCapitalProgramado.ToString("N2"))));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(270);
                        celdas.AddComponentParameter(271, "DataLabel", "Interés");
                        celdas.AddComponentParameter(272, "Class", "text-end");
                        celdas.AddAttribute(273, "ChildContent", (RenderFragment)(b => b.AddContent(274, cuota.MontoInteresProgramado.ToString("N2"))));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(275);
                        celdas.AddComponentParameter(276, "DataLabel", "Total Prog.");
                        celdas.AddComponentParameter(277, "Class", "text-end");
                        celdas.AddAttribute(278, "ChildContent", (RenderFragment)(celda =>
                        {
                            celda.OpenComponent<MudText>(279);
                            celda.AddComponentParameter(280, "Typo", Typo.body2);
                            celda.AddComponentParameter(281, "Class", "fw-bold");
                            celda.AddAttribute(282, "ChildContent", (RenderFragment)(b => b.AddContent(283, cuota.CuotaTotalProgramada.ToString("N2"))));
                            celda.CloseComponent();
                        }));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(284);
                        celdas.AddComponentParameter(285, "DataLabel", "Mora");
                        celdas.AddComponentParameter(286, "Class", "text-end");
                        celdas.AddAttribute(287, "ChildContent", (RenderFragment)(celda =>
                        {
                            // Only a strictly positive late charge is shown, in red. Zero or a
                            // negative value renders a plain dash.
                            if (cuota.MontoMoraAcumulado > 0m)
                            {
                                celda.OpenComponent<MudText>(288);
                                celda.AddComponentParameter(289, "Typo", Typo.caption);
                                celda.AddComponentParameter(290, "Color", Color.Error);
                                celda.AddAttribute(291, "ChildContent", (RenderFragment)(b => b.AddContent(292, cuota.MontoMoraAcumulado.ToString("N2"))));
                                celda.CloseComponent();
                            }
                            else
                            {
                                // A fixed markup literal inserted as is, used as the empty marker
                                // in this column.
                                celda.AddMarkupContent(293, "<span>-</span>");
                            }
                        }));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(294);
                        celdas.AddComponentParameter(295, "DataLabel", "Pagado");
                        celdas.AddComponentParameter(296, "Class", "text-end");
                        celdas.AddAttribute(297, "ChildContent", (RenderFragment)(celda =>
                        {
                            celda.OpenComponent<MudText>(298);
                            celda.AddComponentParameter(299, "Typo", Typo.body2);
                            // Turns green once the accumulated payment reaches the scheduled
                            // total: 500.00 paid against 500.00 is green, 499.99 is dark. Late
                            // charges are left out of this comparison.
                            celda.AddComponentParameter(300, "Color", cuota.TotalPagadoAcumulado >= cuota.CuotaTotalProgramada ? Color.Success : Color.Dark);
                            celda.AddAttribute(301, "ChildContent", (RenderFragment)(b => b.AddContent(302, cuota.TotalPagadoAcumulado.ToString("N2"))));
                            celda.CloseComponent();
                        }));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(303);
                        celdas.AddComponentParameter(304, "DataLabel", "Estado");
                        celdas.AddAttribute(305, "ChildContent", (RenderFragment)(celda =>
                        {
                            // EstaPagada takes precedence, so a paid row shows "Pagada" whatever
                            // its status text says. Otherwise only the exact, case-sensitive text
                            // "Vencida" gives the red chip, and any other value shows "Pendiente".
                            if (cuota.EstaPagada)
                            {
                                celda.OpenComponent<MudChip<string>>(306);
                                celda.AddComponentParameter(307, "Size", Size.Small);
                                celda.AddComponentParameter(308, "Color", Color.Success);
                                celda.AddAttribute(309, "ChildContent", (RenderFragment)(b => b.AddContent(310, "Pagada")));
                                celda.CloseComponent();
                            }
                            else if (cuota.EstadoCuota == "Vencida")
                            {
                                celda.OpenComponent<MudChip<string>>(311);
                                celda.AddComponentParameter(312, "Size", Size.Small);
                                celda.AddComponentParameter(313, "Color", Color.Error);
                                celda.AddAttribute(314, "ChildContent", (RenderFragment)(b => b.AddContent(315, "Vencida")));
                                celda.CloseComponent();
                            }
                            else
                            {
                                celda.OpenComponent<MudChip<string>>(316);
                                celda.AddComponentParameter(317, "Size", Size.Small);
                                celda.AddComponentParameter(318, "Color", Color.Warning);
                                celda.AddAttribute(319, "ChildContent", (RenderFragment)(b => b.AddContent(320, "Pendiente")));
                                celda.CloseComponent();
                            }
                        }));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(321);
                        celdas.AddComponentParameter(322, "DataLabel", "Acción");
                        celdas.AddComponentParameter(323, "Class", "text-end");
                        celdas.AddAttribute(324, "ChildContent", (RenderFragment)(celda =>
                        {
                            // Pagar needs both an unpaid installment and an Activo loan. In every
                            // other case the cell stays empty.
                            if (!cuota.EstaPagada && prestamo.Estado == EstadoPrestamo.Activo)
                            {
                                celda.OpenComponent<MudButton>(325);
                                celda.AddComponentParameter(326, "Size", Size.Small);
                                celda.AddComponentParameter(327, "Variant", Variant.Filled);
                                celda.AddComponentParameter(328, "Color", Color.Primary);
                                celda.AddComponentParameter(329, "StartIcon", iconoPagar);
                                // Wrapping the call in Func<Task> selects the async overload, so
                                // the callback awaits the whole dialog-and-submit flow. The lambda
                                // captures this row's cuota, so each button pays its own
                                // installment.
                                celda.AddComponentParameter(330, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => AbrirModalPagar(cuota))));
                                celda.AddAttribute(331, "ChildContent", (RenderFragment)(b => b.AddContent(332, "Pagar")));
                                celda.CloseComponent();
                            }
                        }));
                        celdas.CloseComponent();
                    }));
                    panel.AddComponentParameter(333, "PagerContent", (RenderFragment)(pie =>
                    {
                        // The app's shared pager component, rendered without parameters in the
                        // table's pager slot.
                        pie.OpenComponent<AppTablePager>(334);
                        pie.CloseComponent();
                    }));
                    panel.CloseComponent();
                    panel.CloseElement();
                }));
                pestanas.CloseComponent();

                pestanas.OpenComponent<MudTabPanel>(335);
                pestanas.AddComponentParameter(336, "Text", "Historial de Pagos y Abonos");
                pestanas.AddComponentParameter(337, "Icon", iconoHistorial);
                pestanas.AddAttribute(338, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<MudText>(339);
                    panel.AddComponentParameter(340, "Typo", Typo.h6);
                    panel.AddComponentParameter(341, "Class", "mb-3");
                    panel.AddAttribute(342, "ChildContent", (RenderFragment)(b => b.AddContent(343, "Registro de Pagos e Imputaciones")));
                    panel.CloseComponent();

                    // A null list and an empty list both end with an info alert.
                    if (prestamo.Pagos == null || !prestamo.Pagos.Any())
                    {
                        panel.OpenComponent<MudAlert>(344);
                        panel.AddComponentParameter(345, "Severity", Severity.Info);
                        panel.AddAttribute(346, "ChildContent", (RenderFragment)(b => b.AddContent(347, "No se han registrado pagos para este préstamo aún.")));
                        panel.CloseComponent();
                        // Exits only this panel's lambda, so no table and no pager are built for
                        // an empty history.
                        return;
                    }

                    panel.OpenElement(348, "div");
                    panel.AddAttribute(349, "class", "jv-table-container app-table-container");
                    panel.OpenComponent<MudTable<PagoCuotaDto>>(350);
                    // Unlike the schedule tab, this table exists only when there is at least one
                    // payment.
                    panel.AddComponentParameter(351, "Items", prestamo.Pagos);
                    panel.AddComponentParameter(352, "Hover", true);
                    panel.AddComponentParameter(353, "Dense", true);
                    panel.AddComponentParameter(354, "Striped", true);
                    panel.AddComponentParameter(355, "Elevation", 0);
                    panel.AddComponentParameter(356, "FixedHeader", true);
                    panel.AddComponentParameter(357, "Height", "100%");
                    panel.AddComponentParameter(358, "Class", "v2-table-header w-100");
                    panel.AddComponentParameter(359, "HeaderContent", (RenderFragment)(encabezados =>
                    {
                        encabezados.OpenComponent<MudTh>(360);
                        encabezados.AddAttribute(361, "ChildContent", (RenderFragment)(b => b.AddContent(362, "ID Pago")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(363);
                        encabezados.AddAttribute(364, "ChildContent", (RenderFragment)(b => b.AddContent(365, "Fecha")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(366);
                        encabezados.AddAttribute(367, "ChildContent", (RenderFragment)(b => b.AddContent(368, "Referencia")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(369);
                        encabezados.AddComponentParameter(370, "Class", "text-end");
                        encabezados.AddAttribute(371, "ChildContent", (RenderFragment)(b => b.AddContent(372, "Capital")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(373);
                        encabezados.AddComponentParameter(374, "Class", "text-end");
                        encabezados.AddAttribute(375, "ChildContent", (RenderFragment)(b => b.AddContent(376, "Interés")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(377);
                        encabezados.AddComponentParameter(378, "Class", "text-end");
                        encabezados.AddAttribute(379, "ChildContent", (RenderFragment)(b => b.AddContent(380, "Mora")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(381);
                        encabezados.AddComponentParameter(382, "Class", "text-end");
                        encabezados.AddAttribute(383, "ChildContent", (RenderFragment)(b => b.AddContent(384, "Total Pagado")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(385);
                        encabezados.AddAttribute(386, "ChildContent", (RenderFragment)(b => b.AddContent(387, "Asiento")));
                        encabezados.CloseComponent();

                        encabezados.OpenComponent<MudTh>(388);
                        encabezados.AddComponentParameter(389, "Class", "text-end");
                        encabezados.AddAttribute(390, "ChildContent", (RenderFragment)(b => b.AddContent(391, "Acción")));
                        encabezados.CloseComponent();
                    }));
                    // Same curried row pattern as the schedule. The nine cells must stay aligned
                    // with the nine headers above.
                    panel.AddComponentParameter(392, "RowTemplate", (RenderFragment<PagoCuotaDto>)(pago => celdas =>
                    {
                        celdas.OpenComponent<MudTd>(393);
                        celdas.AddComponentParameter(394, "DataLabel", "ID");
                        celdas.AddAttribute(395, "ChildContent", (RenderFragment)(b =>
                        {
                            b.AddContent(396, "#");
                            b.AddContent(397, pago.IdPagoCuota);
                        }));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(398);
                        celdas.AddComponentParameter(399, "DataLabel", "Fecha");
                        // Payment timestamps are UTC in the DTO and are shown in local time, with
                        // hours and minutes added.
                        celdas.AddAttribute(400, "ChildContent", (RenderFragment)(b => b.AddContent(401, pago.FechaPagoUtc.ToLocalTime().ToString("dd/MM/yyyy HH:mm"))));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(402);
                        celdas.AddComponentParameter(403, "DataLabel", "Referencia");
                        // The reference text is printed as given, and a null reference renders
                        // nothing.
                        celdas.AddAttribute(404, "ChildContent", (RenderFragment)(b => b.AddContent(405, pago.ReferenciaPago)));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(406);
                        celdas.AddComponentParameter(407, "DataLabel", "Capital");
                        celdas.AddComponentParameter(408, "Class", "text-end");
                        celdas.AddAttribute(409, "ChildContent", (RenderFragment)(b =>
                        {
                            b.AddContent(410, pago.MonedaCodigo);
                            b.AddContent(411, " ");
                            // The capital, interest, late charge and total columns use the
                            // payment's own MonedaCodigo rather than the loan's.
                            b.AddContent(412, pago.MontoCapitalAplicado.ToString("N2"));
                        }));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(413);
                        celdas.AddComponentParameter(414, "DataLabel", "Interés");
                        celdas.AddComponentParameter(415, "Class", "text-end");
                        celdas.AddAttribute(416, "ChildContent", (RenderFragment)(b =>
                        {
                            b.AddContent(417, pago.MonedaCodigo);
                            b.AddContent(418, " ");
                            b.AddContent(419, pago.MontoInteresAplicado.ToString("N2"));
                        }));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(420);
                        celdas.AddComponentParameter(421, "DataLabel", "Mora");
                        celdas.AddComponentParameter(422, "Class", "text-end");
                        celdas.AddAttribute(423, "ChildContent", (RenderFragment)(b =>
                        {
                            b.AddContent(424, pago.MonedaCodigo);
                            b.AddContent(425, " ");
                            b.AddContent(426, pago.MontoMoraAplicado.ToString("N2"));
                        }));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(427);
                        celdas.AddComponentParameter(428, "DataLabel", "Total Pagado");
                        celdas.AddComponentParameter(429, "Class", "text-end");
                        celdas.AddAttribute(430, "ChildContent", (RenderFragment)(celda =>
                        {
                            celda.OpenComponent<MudText>(431);
                            celda.AddComponentParameter(432, "Typo", Typo.body2);
                            celda.AddComponentParameter(433, "Class", "fw-bold");
                            celda.AddComponentParameter(434, "Color", Color.Success);
                            celda.AddAttribute(435, "ChildContent", (RenderFragment)(b =>
                            {
                                b.AddContent(436, pago.MonedaCodigo);
                                b.AddContent(437, " ");
                                b.AddContent(438, pago.MontoTotalPagado.ToString("N2"));
                            }));
                            celda.CloseComponent();
                        }));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(439);
                        celdas.AddComponentParameter(440, "DataLabel", "Asiento");
                        celdas.AddAttribute(441, "ChildContent", (RenderFragment)(celda =>
                        {
                            // Shows a chip with the linked movement number when
                            // IdMovimientoFinanzasRef has a value, otherwise a dash.
                            if (pago.IdMovimientoFinanzasRef.HasValue)
                            {
                                celda.OpenComponent<MudChip<string>>(442);
                                celda.AddComponentParameter(443, "Size", Size.Small);
                                celda.AddComponentParameter(444, "Variant", Variant.Outlined);
                                celda.AddAttribute(445, "ChildContent", (RenderFragment)(b =>
                                {
                                    b.AddContent(446, "#");
                                    b.AddContent(447, pago.IdMovimientoFinanzasRef);
                                }));
                                celda.CloseComponent();
                            }
                            else
                            {
                                celda.AddMarkupContent(448, "<span>-</span>");
                            }
                        }));
                        celdas.CloseComponent();

                        celdas.OpenComponent<MudTd>(449);
                        celdas.AddComponentParameter(450, "DataLabel", "Acción");
                        celdas.AddComponentParameter(451, "Class", "text-end");
                        celdas.AddAttribute(452, "ChildContent", (RenderFragment)(celda =>
                        {
                            // Anular is rendered on every payment row. Unlike the Pagar button in
                            // the schedule, it does not check the loan status.
                            celda.OpenComponent<MudButton>(453);
                            celda.AddComponentParameter(454, "Size", Size.Small);
                            celda.AddComponentParameter(455, "Variant", Variant.Outlined);
                            celda.AddComponentParameter(456, "Color", Color.Error);
                            celda.AddComponentParameter(457, "StartIcon", iconoEliminar);
                            // Captures this row's pago, so the prompt text and the service call
                            // both refer to the clicked payment.
                            celda.AddComponentParameter(458, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => ConfirmarAnularPago(pago))));
                            celda.AddAttribute(459, "ChildContent", (RenderFragment)(b => b.AddContent(460, "Anular")));
                            celda.CloseComponent();
                        }));
                        celdas.CloseComponent();
                    }));
                    // The same shared pager as the schedule table.
                    panel.AddComponentParameter(461, "PagerContent", (RenderFragment)(pie =>
                    {
                        pie.OpenComponent<AppTablePager>(462);
                        pie.CloseComponent();
                    }));
                    panel.CloseComponent();
                    panel.CloseElement();
                }));
                pestanas.CloseComponent();
            }));
            // Closes MudTabs, the last child of the container.
            contenedor.CloseComponent();
        }));
        // Closes the MudContainer opened at the top of the method, balancing the outermost
        // OpenComponent.
        builder.CloseComponent();
    }

}
