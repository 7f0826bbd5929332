/*
 * Renders the shareholders' dividend page as a hand-built Blazor render tree. The page has a
 * header with a button that opens the decree dialog, followed by either a progress bar while data
 * loads or two tabs holding a decree table and a payment table. OnInitializedAsync loads the
 * decrees and, when there is at least one, the payments of the first. "Ver Pagos" swaps in another
 * decree's payments, "Pagar" pays one pending row, and a confirmed dialog creates a decree and
 * reloads everything. Every render reads _cargando, _decretos and _pagos, and each service failure
 * becomes an error snackbar rather than an exception.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Socios.Shared.DTOs;
using ZenvaRa.Socios.Shared.Ports;
using ZenvaRa.Socios.Shared.Enums;
using ZenvaRa.Socios.UI.Components;
using ZenvaRa.UI.Shared.Components.Common;

namespace ZenvaRa.Socios.UI.Pages;

[Route("/socios/dividendos")]
public class DividendosPage : ComponentBase
{
    /// <summary>
    /// SVG markup strings passed to MudBlazor as icon content for the header button, the two tab
    /// panels and the row pay button.
    /// </summary>
    private const string IconoDecretar = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"7\" width=\"3\" x=\"4\" y=\"10\"/><rect height=\"7\" width=\"3\" x=\"10.5\" y=\"10\"/><rect height=\"3\" width=\"20\" x=\"2\" y=\"19\"/><rect height=\"7\" width=\"3\" x=\"17\" y=\"10\"/><polygon points=\"12,1 2,6 2,8 22,8 22,6\"/></g></g>";
    private const string IconoDecretos = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 5v14H5V5h14m1.1-2H3.9c-.5 0-.9.4-.9.9v16.2c0 .4.4.9.9.9h16.2c.4 0 .9-.5.9-.9V3.9c0-.5-.5-.9-.9-.9zM11 7h6v2h-6V7zm0 4h6v2h-6v-2zm0 4h6v2h-6zM7 7h2v2H7zm0 4h2v2H7zm0 4h2v2H7z\"/>";
    private const string IconoPagos = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>";
    private const string IconoPagar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z\"/>";

    /// <summary>
    /// Filled by dependency injection before OnInitializedAsync runs, so the default! placeholders
    /// are never read.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDividendosService DividendosService { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render, which happens before the initial load finishes, shows the
    /// progress bar instead of empty tables.
    /// </summary>
    private bool _cargando = true;
    /// <summary>
    /// Replaced with a new list on each load rather than mutated, so the tables pick up whatever
    /// list the field holds at render time.
    /// </summary>
    private List<DecretoDividendoDto> _decretos = [];
    /// <summary>
    /// Holds the payments of one decree at a time, whichever was loaded last, not the payments of
    /// every decree.
    /// </summary>
    private List<PagoDividendoDto> _pagos = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.ExtraLarge);
        builder.AddComponentParameter(2, "Class", "mt-4 mb-8");
        // The page body is delegated to RenderContenido, so this method only sets the container
        // width and margins.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderContenido);
        builder.CloseComponent();
    }

    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Justify", Justify.SpaceBetween);
        builder.AddComponentParameter(4, "Class", "mb-4");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderEncabezado);
        builder.CloseComponent();

        // While loading, only the header and progress bar are emitted; the early return keeps the
        // tabs and tables out of the tree until the load's finally block clears the flag.
        if (_cargando)
        {
            builder.OpenComponent<MudProgressLinear>(6);
            builder.AddComponentParameter(7, "Color", Color.Primary);
            builder.AddComponentParameter(8, "Indeterminate", true);
            builder.AddComponentParameter(9, "Class", "my-4");
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudTabs>(10);
        builder.AddComponentParameter(11, "Elevation", 2);
        builder.AddComponentParameter(12, "Rounded", true);
        builder.AddComponentParameter(13, "ApplyEffectsToContainer", true);
        builder.AddComponentParameter(14, "PanelClass", "pa-4");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderPestanas);
        builder.CloseComponent();
    }

    private void RenderEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        AgregarTexto(builder, Typo.h4, "Gestión de Dividendos y Repartos", Color.Primary, "fw-bold");
        AgregarTexto(builder, Typo.body2, "Decretos de asamblea, liquidaciones y desembolsos a accionistas con retención fiscal", Color.Secondary);
        builder.CloseElement();

        // The header button is the only way to create a decree from this page; it goes through the
        // dialog in AbrirModalDecretar.
        AgregarBoton(builder, Variant.Filled, Color.Primary, "Decretar Dividendos", AbrirModalDecretar, icono: IconoDecretar);
    }

    private void RenderPestanas(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", "Decretos de Dividendos");
        builder.AddComponentParameter(2, "Icon", IconoDecretos);
        // The lambdas read _decretos and _pagos when the tab renders, so a list replaced by a
        // later load is shown on the next render.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => AgregarContenedorTabla(b, _decretos, EncabezadoDecretos, FilaDecreto)));
        builder.CloseComponent();

        builder.OpenComponent<MudTabPanel>(4);
        builder.AddComponentParameter(5, "Text", "Detalle de Pagos / Liquidaciones");
        builder.AddComponentParameter(6, "Icon", IconoPagos);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(b => AgregarContenedorTabla(b, _pagos, EncabezadoPagos, FilaPago)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared table shell for both tabs: the caller supplies the rows, a header fragment and a
    /// per-item row template, and every table gets the same styling and the AppTablePager as its
    /// pager.
    /// </summary>
    private static void AgregarContenedorTabla<T>(RenderTreeBuilder builder, List<T> items, RenderFragment encabezado, RenderFragment<T> fila)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "jv-table-container app-table-container");
        builder.OpenComponent<MudTable<T>>(2);
        // The list is passed by reference, so the table shows exactly the list object the page
        // field held when this fragment ran.
        builder.AddComponentParameter(3, "Items", items);
        builder.AddComponentParameter(4, "Hover", true);
        builder.AddComponentParameter(5, "Dense", true);
        builder.AddComponentParameter(6, "Striped", true);
        builder.AddComponentParameter(7, "Elevation", 0);
        builder.AddComponentParameter(8, "FixedHeader", true);
        builder.AddComponentParameter(9, "Height", "100%");
        builder.AddComponentParameter(10, "HeaderClass", "v2-table-header w-100");
        builder.AddComponentParameter(11, "HeaderContent", encabezado);
        builder.AddComponentParameter(12, "RowTemplate", fila);
        builder.AddComponentParameter(13, "PagerContent", (RenderFragment)(b =>
        {
            b.OpenComponent<AppTablePager>(0);
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private static void EncabezadoDecretos(RenderTreeBuilder builder)
    {
        AgregarTh(builder, "Fecha");
        AgregarTh(builder, "N° Acta");
        AgregarTh(builder, "Período Fiscal");
        AgregarTh(builder, "Monto Total", true);
        AgregarTh(builder, "Por Acción", true);
        AgregarTh(builder, "Estado");
        AgregarTh(builder, "Asiento Decretación");
        AgregarTh(builder, "Acciones", true);
    }

    /// <summary>
    /// Builds one decree row; the returned fragment captures the decree so the "Ver Pagos" click
    /// can pass its id later.
    /// </summary>
    private RenderFragment FilaDecreto(DecretoDividendoDto decreto) => builder =>
    {
        // The stored UTC date is converted with the time zone of the process running the component
        // before formatting as day/month/year.
        AgregarTd(builder, "Fecha", false, c => c.AddContent(0, decreto.FechaDecretoUtc.ToLocalTime().ToString("dd/MM/yyyy")));
        AgregarTd(builder, "N° Acta", false, c => AgregarTexto(c, Typo.subtitle2, decreto.NumeroActaAsamblea, clase: "fw-bold"));
        AgregarTd(builder, "Período", false, c => AgregarChip(c, Color.Info, decreto.PeriodoFiscal));
        AgregarTd(builder, "Monto Total", true, c => AgregarTexto(c, Typo.body2, $"{decreto.MonedaCodigo} {decreto.MontoTotalDecretado:N2}", clase: "fw-bold"));
        // The per-share amount uses four decimals against two for the total; for example 0.123456
        // is shown as "0.1235" after the currency code.
        AgregarTd(builder, "Por Acción", true, c => c.AddContent(0, $"{decreto.MonedaCodigo} {decreto.MontoDividendoPorAccion:N4}"));
        AgregarTd(builder, "Estado", false, c =>
        {
            // Any state other than the two paid states falls through to the "Decretado" chip.
            if (decreto.Estado == EstadoDecretoDividendo.PagadoTotal)
            {
                AgregarChip(c, Color.Success, "Pagado Total");
                return;
            }
            if (decreto.Estado == EstadoDecretoDividendo.PagadoParcial)
            {
                AgregarChip(c, Color.Warning, "Pagado Parcial");
                return;
            }
            AgregarChip(c, Color.Primary, "Decretado");
        });
        AgregarTd(builder, "Asiento", false, c =>
        {
            // The finance entry chip appears only when the decree has a reference; otherwise the
            // cell is left empty.
            if (decreto.IdMovimientoFinanzasRef.HasValue)
            {
                AgregarChip(c, Color.Dark, $"Asiento Finanzas #{decreto.IdMovimientoFinanzasRef}", Variant.Outlined);
            }
        });
        AgregarTd(builder, "Acciones", true, c =>
            AgregarBoton(c, Variant.Outlined, Color.Primary, "Ver Pagos", () => VerDetallesPagos(decreto.IdDecreto), Size.Small));
    };

    private static void EncabezadoPagos(RenderTreeBuilder builder)
    {
        AgregarTh(builder, "Decreto");
        AgregarTh(builder, "Socio / Accionista");
        AgregarTh(builder, "Acciones", true);
        AgregarTh(builder, "Bruto", true);
        AgregarTh(builder, "Retención Fiscal", true);
        AgregarTh(builder, "Neto Pagadero", true);
        AgregarTh(builder, "Estado");
        AgregarTh(builder, "Acción", true);
    }

    /// <summary>
    /// Builds one payment row; the captured pago is what EjecutarPago receives when the row's
    /// button is clicked.
    /// </summary>
    private RenderFragment FilaPago(PagoDividendoDto pago) => builder =>
    {
        AgregarTd(builder, "Decreto", false, c => c.AddContent(0, $"#{pago.IdDecreto}"));
        AgregarTd(builder, "Socio", false, c => AgregarTexto(c, Typo.subtitle2, pago.NombreSocio, clase: "fw-bold"));
        AgregarTd(builder, "Acciones", true, c => c.AddContent(0, pago.CantidadAccionesAlCorte.ToString("N0")));
        AgregarTd(builder, "Bruto", true, c => c.AddContent(0, pago.MontoBrutoDividendo.ToString("N2")));
        // Percentage and withheld amount share one cell, for example 12.5 and 150 give "(12.5%)
        // 150.00" in the error color.
        AgregarTd(builder, "Retención", true, c => AgregarTexto(c, Typo.button, $"({pago.PorcentajeRetencion:N1}%) {pago.MontoRetenidoImpuesto:N2}", Color.Error));
        AgregarTd(builder, "Neto", true, c => AgregarTexto(c, Typo.body2, pago.NetoPagado.ToString("N2"), Color.Success, "fw-bold"));
        AgregarTd(builder, "Estado", false, c =>
        {
            // Only Pagado shows the green chip; every other state is labelled "Pendiente".
            if (pago.Estado == EstadoPagoDividendo.Pagado)
            {
                AgregarChip(c, Color.Success, "Pagado");
                return;
            }
            AgregarChip(c, Color.Warning, "Pendiente");
        });
        AgregarTd(builder, "Acción", true, c =>
        {
            // This column tests for Pendiente while the Estado column tests for Pagado; only
            // Pendiente rows get a pay button.
            if (pago.Estado == EstadoPagoDividendo.Pendiente)
            {
                AgregarBoton(c, Variant.Filled, Color.Success, "Pagar", () => EjecutarPago(pago), Size.Small, IconoPagar);
                return;
            }
            // A null finance reference interpolates as empty text, giving a chip that reads
            // "Asiento #".
            AgregarChip(c, Color.Dark, $"Asiento #{pago.IdMovimientoFinanzasRef}", Variant.Outlined);
        });
    };

    /// <summary>
    /// With derecha set, the header cell is right-aligned to match the numeric data cells built
    /// with the same flag.
    /// </summary>
    private static void AgregarTh(RenderTreeBuilder builder, string texto, bool derecha = false)
    {
        builder.OpenComponent<MudTh>(0);
        if (derecha)
        {
            builder.AddComponentParameter(1, "Align", Align.Right);
        }
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, texto)));
        builder.CloseComponent();
    }

    private static void AgregarTd(RenderTreeBuilder builder, string etiqueta, bool derecha, RenderFragment contenido)
    {
        builder.OpenComponent<MudTd>(0);
        // MudTable shows the DataLabel beside the value when it stacks rows on narrow screens, so
        // it names the column.
        builder.AddComponentParameter(1, "DataLabel", etiqueta);
        if (derecha)
        {
            builder.AddComponentParameter(2, "Align", Align.Right);
        }
        builder.AddAttribute(3, "ChildContent", contenido);
        builder.CloseComponent();
    }

    /// <summary>
    /// Color and CSS class are set only when given, so omitted arguments leave MudText's own
    /// defaults in place.
    /// </summary>
    private static void AgregarTexto(RenderTreeBuilder builder, Typo typo, object? contenido, Color? color = null, string? clase = null)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", typo);
        if (color.HasValue)
        {
            builder.AddComponentParameter(2, "Color", color.Value);
        }
        if (clase is not null)
        {
            builder.AddComponentParameter(3, "Class", clase);
        }
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b => b.AddContent(0, contenido)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Chips are always small; the variant is set only when supplied, otherwise MudChip keeps its
    /// default.
    /// </summary>
    private static void AgregarChip(RenderTreeBuilder builder, Color color, object? contenido, Variant? variante = null)
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddComponentParameter(2, "Color", color);
        if (variante.HasValue)
        {
            builder.AddComponentParameter(3, "Variant", variante.Value);
        }
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b => b.AddContent(0, contenido)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Instance method rather than static because the click callback is bound to this component,
    /// which makes Blazor re-render the page after the async handler completes.
    /// </summary>
    private void AgregarBoton(RenderTreeBuilder builder, Variant variante, Color color, string texto, Func<Task> alHacerClic, Size? tamano = null, string? icono = null)
    {
        builder.OpenComponent<MudButton>(0);
        if (tamano.HasValue)
        {
            builder.AddComponentParameter(1, "Size", tamano.Value);
        }
        builder.AddComponentParameter(2, "Variant", variante);
        builder.AddComponentParameter(3, "Color", color);
        if (icono is not null)
        {
            builder.AddComponentParameter(4, "StartIcon", icono);
        }
        // Binding the callback with this as receiver is what refreshes the tables after
        // VerDetallesPagos, EjecutarPago or AbrirModalDecretar update the fields.
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, alHacerClic));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(0, texto)));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await CargarDatos();
    }

    /// <summary>
    /// Reloads the decree list and then the first decree's payments, so after any full reload the
    /// payment tab again shows the first decree.
    /// </summary>
    private async Task CargarDatos()
    {
        // Set again here because this method also runs after a new decree is created; the finally
        // block always clears it, even when the service throws.
        _cargando = true;
        try
        {
            var todos = await DividendosService.ObtenerDecretosAsync();
            _decretos = todos.ToList();

            // With no decrees, _pagos is not touched and keeps its previous contents, which is
            // empty on the first load.
            if (_decretos.Count > 0)
            {
                await VerDetallesPagos(_decretos.First().IdDecreto);
            }
        }
        catch (Exception ex)
        {
            // GetBaseException unwraps nested exceptions so the snackbar shows the innermost
            // message.
            Snackbar.Add($"Error al cargar dividendos: {ex.GetBaseException().Message}", Severity.Error);
        }
        finally
        {
            _cargando = false;
        }
    }

    /// <summary>
    /// On failure the previous payment list is kept, so the table keeps showing whatever was loaded
    /// before.
    /// </summary>
    private async Task VerDetallesPagos(long idDecreto)
    {
        try
        {
            var pagos = await DividendosService.ObtenerPagosPorDecretoAsync(idDecreto);
            _pagos = pagos.ToList();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar pagos del decreto: {ex.GetBaseException().Message}", Severity.Error);
        }
    }

    private async Task AbrirModalDecretar()
    {
        var dialog = await DialogService.ShowAsync<DecretoDividendoDialog>("Decretar Dividendos");
        var result = await dialog.Result;
        // A dismissed dialog, a cancel, or result data of any other type ends the method without
        // calling the service.
        if (result is not null && !result.Canceled)
        {
            if (result.Data is CrearDecretoDividendoDto dto)
            {
                try
                {
                    await DividendosService.DecretarDividendosAsync(dto);
                    Snackbar.Add("Dividendos decretados y liquidados a cada socio con éxito", Severity.Success);
                    // Full reload so the new decree appears and its payments can be viewed; the
                    // payment tab returns to the first decree in the list.
                    await CargarDatos();
                }
                catch (Exception ex)
                {
                    Snackbar.Add($"Error: {ex.GetBaseException().Message}", Severity.Error);
                }
            }
        }
    }

    private async Task EjecutarPago(PagoDividendoDto pago)
    {
        // The request takes the decree and shareholder from the row, fixed values for the third
        // and fourth arguments, and a reference built from the payment id; for example payment 42
        // gives "TRANSF-DIV-42".
        var req = new PagarDividendoRequest(
            pago.IdDecreto,
            pago.IdSocio,
            1,
            5.0m,
            $"TRANSF-DIV-{pago.IdPagoDividendo}",
            null);

        try
        {
            await DividendosService.PagarDividendoSocioAsync(req);
            Snackbar.Add("Pago de dividendo ejecutado y contabilizado en Finanzas", Severity.Success);
            // Only this decree's payments are reloaded, so the decree table keeps its previously
            // loaded state chips until the next full reload.
            await VerDetallesPagos(pago.IdDecreto);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al procesar pago: {ex.GetBaseException().Message}", Severity.Error);
        }
    }
}
