/*
 * Renders a Blazor page for the monthly depreciation close: the user picks a month, loads a
 * preview of that month's assets and amounts from IActivosFijosService, and can then post the
 * close for that month. BuildRenderTree builds the markup by hand. It always draws the header and
 * the filter bar, then shows either a progress bar while _cargando is set or the summary cards and
 * per-asset table from _previsualizacion. The date picker writes _periodo and drops the preview,
 * CalcularPrevisualizacion fills the preview, and EjecutarCierre needs both and reloads the
 * preview after a successful close. On initialization the page loads the preview for the current
 * month.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.ActivosFijos.Shared.DTOs;
using ZenvaRa.ActivosFijos.Shared.Ports;

namespace ZenvaRa.ActivosFijos.UI.Pages;

[Route("/activos-fijos/depreciaciones")]
public class DepreciacionesLotePage : ComponentBase
{
    /// <summary>
    /// The three injected properties are set by dependency injection before any lifecycle method
    /// runs; the null-forgiving initializer only silences the nullable warning.
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IActivosFijosService ActivosService { get; set; } = null!;

    /// <summary>
    /// The period is always kept as day 1 of a month at midnight, here the current month, which is
    /// what the first preview load on initialization uses; null means no month is chosen.
    /// </summary>
    private DateTime? _periodo = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    /// <summary>
    /// While true, the progress bar replaces the summary and table, even if a previous preview is
    /// still stored.
    /// </summary>
    private bool _cargando;
    /// <summary>
    /// True while a close request is in flight; it drives the Disabled state of the execute button.
    /// </summary>
    private bool _ejecutando;

    /// <summary>
    /// Null means there is nothing to show and no close can run; otherwise it holds the service's
    /// preview for _periodo.
    /// </summary>
    private PrevisualizacionCierreDepreciacionDto? _previsualizacion;

    /// <summary>
    /// Sequence numbers are hardcoded literals that stay the same between renders and are distinct
    /// across all the helper methods, so the renderer's diff can match frames from one render to
    /// the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Large);
        builder.AddComponentParameter(2, "Class", "mt-4 mb-8");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(contenido =>
        {
            RenderEncabezado(contenido);
            RenderFiltros(contenido);

            // Loading is checked first, so a reload hides a stale preview until the new one
            // arrives or the call fails.
            if (_cargando)
            {
                contenido.OpenComponent<MudProgressLinear>(78);
                contenido.AddComponentParameter(79, "Color", Color.Primary);
                contenido.AddComponentParameter(80, "Indeterminate", true);
                contenido.AddComponentParameter(81, "Class", "my-4");
                contenido.CloseComponent();
            }
            else if (_previsualizacion is not null)
            {
                // Both helpers are static and read only the preview passed in, which at this point
                // is known to be non-null.
                RenderResumen(contenido, _previsualizacion);
                RenderDetalle(contenido, _previsualizacion);
            }
        }));
        builder.CloseComponent();
    }

    private void RenderEncabezado(RenderTreeBuilder builder)
    {
        // A row stack with SpaceBetween pushes the title block to the left edge and the back
        // button to the right.
        builder.OpenComponent<MudStack>(4);
        builder.AddComponentParameter(5, "Row", true);
        builder.AddComponentParameter(6, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(7, "Justify", (Justify?)Justify.SpaceBetween);
        builder.AddComponentParameter(8, "Class", "mb-4");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(stack =>
        {
            // Wrapping both texts in one div makes the stack treat them as a single item, so the
            // title and subtitle stay stacked vertically instead of spreading across the row.
            stack.OpenElement(10, "div");

            stack.OpenComponent<MudText>(11);
            stack.AddComponentParameter(12, "Typo", Typo.h4);
            stack.AddComponentParameter(13, "Color", Color.Primary);
            stack.AddComponentParameter(14, "Class", "fw-bold");
            stack.AddAttribute(15, "ChildContent", (RenderFragment)(t => t.AddContent(16, "Cierre Mensual de Depreciación")));
            stack.CloseComponent();

            stack.OpenComponent<MudText>(18);
            stack.AddComponentParameter(19, "Typo", Typo.body2);
            stack.AddComponentParameter(20, "Color", Color.Secondary);
            stack.AddAttribute(21, "ChildContent", (RenderFragment)(t => t.AddContent(22, "Previsualización por lote y ejecución del asiento consolidado de gasto por depreciación")));
            stack.CloseComponent();

            stack.CloseElement();

            stack.OpenComponent<MudButton>(24);
            stack.AddComponentParameter(25, "Variant", Variant.Outlined);
            stack.AddComponentParameter(26, "Color", Color.Secondary);
            stack.AddComponentParameter(27, "StartIcon", Icons.Material.Filled.ArrowBack);
            // Navigating away does nothing to the loaded preview; it simply leaves the page.
            stack.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/activos-fijos")));
            stack.AddAttribute(29, "ChildContent", (RenderFragment)(t => t.AddContent(30, "Volver al Catálogo")));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out three equal columns on small screens and up (4 of 12 each), stacking to full width
    /// on extra-small: month picker, preview button, and the execute button.
    /// </summary>
    private void RenderFiltros(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(32);
        builder.AddComponentParameter(33, "Elevation", 2);
        builder.AddComponentParameter(34, "Class", "pa-4 mb-4");
        builder.AddAttribute(35, "ChildContent", (RenderFragment)(papel =>
        {
            papel.OpenComponent<MudGrid>(36);
            papel.AddComponentParameter(37, "Spacing", 2);
            papel.AddComponentParameter(38, "AlignItems", "Center");
            papel.AddAttribute(39, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(40);
                grid.AddComponentParameter(41, "xs", 12);
                grid.AddComponentParameter(42, "sm", 4);
                grid.AddAttribute(43, "ChildContent", (RenderFragment)(item =>
                {
                    // Opening at the month view, fixing the day to 1 and formatting as yyyy-MM
                    // make the picker act as a month selector; whatever day the calendar would
                    // give, the stored value is the first of that month.
                    item.OpenComponent<MudDatePicker>(44);
                    item.AddComponentParameter(45, "Label", "Período a Depreciar");
                    item.AddComponentParameter(46, "OpenTo", OpenTo.Month);
                    item.AddComponentParameter(47, "FixDay", (int?)1);
                    item.AddComponentParameter(48, "DateFormat", "yyyy-MM");
                    item.AddComponentParameter(49, "Variant", Variant.Outlined);
                    item.AddComponentParameter(50, "Date", _periodo);
                    // Changing the month stores the value and clears the preview on screen, so the
                    // user must click "Previsualizar Lote" again before executing.
                    item.AddComponentParameter(51, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => { _periodo = value; _previsualizacion = null; }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(53);
                grid.AddComponentParameter(54, "xs", 12);
                grid.AddComponentParameter(55, "sm", 4);
                grid.AddAttribute(56, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudButton>(57);
                    item.AddComponentParameter(58, "Variant", Variant.Filled);
                    item.AddComponentParameter(59, "Color", Color.Primary);
                    item.AddComponentParameter(60, "StartIcon", Icons.Material.Filled.Preview);
                    // The method group returns a Task that the callback awaits; because the
                    // receiver is this component, it re-renders when the handler first yields
                    // (showing the progress bar) and again when it finishes.
                    item.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CalcularPrevisualizacion));
                    item.AddAttribute(62, "ChildContent", (RenderFragment)(t => t.AddContent(63, "Previsualizar Lote")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(65);
                grid.AddComponentParameter(66, "xs", 12);
                grid.AddComponentParameter(67, "sm", 4);
                grid.AddComponentParameter(68, "Class", "text-right");
                grid.AddAttribute(69, "ChildContent", (RenderFragment)(item =>
                {
                    // The execute button appears only when a preview exists and it lists at least
                    // one asset; a preview with zero assets leaves this column empty.
                    if (_previsualizacion is not null && _previsualizacion.TotalActivosADepreciar > 0)
                    {
                        item.OpenComponent<MudButton>(70);
                        item.AddComponentParameter(71, "Variant", Variant.Filled);
                        item.AddComponentParameter(72, "Color", Color.Success);
                        item.AddComponentParameter(73, "StartIcon", Icons.Material.Filled.CheckCircle);
                        item.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EjecutarCierre));
                        // Because the callback's receiver is this component, the page re-renders
                        // once EjecutarCierre yields, so the button shows as disabled while the
                        // close request is pending.
                        item.AddComponentParameter(75, "Disabled", _ejecutando);
                        item.AddAttribute(76, "ChildContent", (RenderFragment)(t => t.AddContent(77, "Ejecutar Asiento de Cierre")));
                        item.CloseComponent();
                    }
                }));
                grid.CloseComponent();
            }));
            papel.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws two cards side by side from small screens up: the number of assets and the total
    /// expense; it reads the preview only and does no arithmetic.
    /// </summary>
    private static void RenderResumen(RenderTreeBuilder builder, PrevisualizacionCierreDepreciacionDto previsualizacion)
    {
        builder.OpenComponent<MudGrid>(82);
        builder.AddComponentParameter(83, "Spacing", 3);
        builder.AddComponentParameter(84, "Class", "mb-4");
        builder.AddAttribute(85, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(86);
            grid.AddComponentParameter(87, "xs", 12);
            grid.AddComponentParameter(88, "sm", 6);
            grid.AddAttribute(89, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(90);
                item.AddComponentParameter(91, "Elevation", 2);
                item.AddComponentParameter(92, "Class", "pa-4 border-l-4 border-primary");
                item.AddAttribute(93, "ChildContent", (RenderFragment)(papel =>
                {
                    papel.OpenComponent<MudText>(94);
                    papel.AddComponentParameter(95, "Typo", Typo.caption);
                    papel.AddComponentParameter(96, "Color", Color.Secondary);
                    papel.AddAttribute(97, "ChildContent", (RenderFragment)(t => t.AddContent(98, "Activos a Depreciar en el Período")));
                    papel.CloseComponent();

                    papel.OpenComponent<MudText>(100);
                    papel.AddComponentParameter(101, "Typo", Typo.h5);
                    papel.AddComponentParameter(102, "Class", "fw-bold");
                    papel.AddAttribute(103, "ChildContent", (RenderFragment)(t => t.AddContent(104, previsualizacion.TotalActivosADepreciar)));
                    papel.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(106);
            grid.AddComponentParameter(107, "xs", 12);
            grid.AddComponentParameter(108, "sm", 6);
            grid.AddAttribute(109, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(110);
                item.AddComponentParameter(111, "Elevation", 2);
                item.AddComponentParameter(112, "Class", "pa-4 border-l-4 border-warning");
                item.AddAttribute(113, "ChildContent", (RenderFragment)(papel =>
                {
                    papel.OpenComponent<MudText>(114);
                    papel.AddComponentParameter(115, "Typo", Typo.caption);
                    papel.AddComponentParameter(116, "Color", Color.Secondary);
                    papel.AddAttribute(117, "ChildContent", (RenderFragment)(t => t.AddContent(118, "Gasto Total de Depreciación a Contabilizar")));
                    papel.CloseComponent();

                    papel.OpenComponent<MudText>(120);
                    papel.AddComponentParameter(121, "Typo", Typo.h5);
                    papel.AddComponentParameter(122, "Class", "fw-bold");
                    papel.AddComponentParameter(123, "Color", Color.Warning);
                    papel.AddAttribute(124, "ChildContent", (RenderFragment)(t =>
                    {
                        t.AddContent(125, "USD ");
                        // N2 formats with the current culture and two decimals, so with comma
                        // grouping 1234.5 shows as 1,234.50 after the USD prefix.
                        t.AddContent(126, previsualizacion.TotalMontoDepreciacion.ToString("N2"));
                    }));
                    papel.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows one table row per entry in Lineas; every amount is displayed as the service returned
    /// it, and the page computes none of them.
    /// </summary>
    private static void RenderDetalle(RenderTreeBuilder builder, PrevisualizacionCierreDepreciacionDto previsualizacion)
    {
        builder.OpenComponent<MudPaper>(127);
        builder.AddComponentParameter(128, "Elevation", 2);
        builder.AddComponentParameter(129, "Class", "pa-4");
        builder.AddAttribute(130, "ChildContent", (RenderFragment)(papel =>
        {
            papel.OpenComponent<MudText>(131);
            papel.AddComponentParameter(132, "Typo", Typo.h6);
            papel.AddComponentParameter(133, "Class", "mb-3");
            papel.AddAttribute(134, "ChildContent", (RenderFragment)(t => t.AddContent(135, "Detalle de Activos del Lote")));
            papel.CloseComponent();

            // The table is typed to the line DTO so RowTemplate receives each line as a typed
            // value.
            papel.OpenComponent<MudTable<LineaDepreciacionLoteDto>>(137);
            papel.AddComponentParameter(138, "Items", previsualizacion.Lineas);
            papel.AddComponentParameter(139, "Hover", true);
            papel.AddComponentParameter(140, "Dense", true);
            papel.AddComponentParameter(141, "Elevation", 0);
            // The six header cells are in the same order as the six cells RowTemplate emits, so
            // adding or moving a column means changing both places.
            papel.AddComponentParameter(142, "HeaderContent", (RenderFragment)(encabezado =>
            {
                encabezado.OpenComponent<MudTh>(143);
                encabezado.AddAttribute(144, "ChildContent", (RenderFragment)(t => t.AddContent(145, "Placa / Serial")));
                encabezado.CloseComponent();

                encabezado.OpenComponent<MudTh>(147);
                encabezado.AddAttribute(148, "ChildContent", (RenderFragment)(t => t.AddContent(149, "Descripción / Categoría")));
                encabezado.CloseComponent();

                encabezado.OpenComponent<MudTh>(151);
                encabezado.AddComponentParameter(152, "Align", "Align.Right");
                encabezado.AddAttribute(153, "ChildContent", (RenderFragment)(t => t.AddContent(154, "Costo Original")));
                encabezado.CloseComponent();

                encabezado.OpenComponent<MudTh>(156);
                encabezado.AddComponentParameter(157, "Align", "Align.Right");
                encabezado.AddAttribute(158, "ChildContent", (RenderFragment)(t => t.AddContent(159, "Deprec. Previa")));
                encabezado.CloseComponent();

                encabezado.OpenComponent<MudTh>(161);
                encabezado.AddComponentParameter(162, "Align", "Align.Right");
                encabezado.AddAttribute(163, "ChildContent", (RenderFragment)(t => t.AddContent(164, "Cuota a Depreciar")));
                encabezado.CloseComponent();

                encabezado.OpenComponent<MudTh>(166);
                encabezado.AddComponentParameter(167, "Align", "Align.Right");
                encabezado.AddAttribute(168, "ChildContent", (RenderFragment)(t => t.AddContent(169, "Nuevo Valor Libros")));
                encabezado.CloseComponent();
            }));
            // RenderFragment<T> is a function from one line to a fragment, so linea is captured
            // per row when the table renders each item.
            papel.AddComponentParameter(170, "RowTemplate", (RenderFragment<LineaDepreciacionLoteDto>)(linea => fila =>
            {
                fila.OpenComponent<MudTd>(171);
                // DataLabel is the label MudBlazor shows next to the cell value when the table
                // switches to its stacked layout on narrow screens.
                fila.AddComponentParameter(172, "DataLabel", "Placa");
                fila.AddAttribute(173, "ChildContent", (RenderFragment)(celda =>
                {
                    // The chip is generic over its value type, so the type argument must be given
                    // even though only ChildContent is set.
                    celda.OpenComponent<MudChip<string>>(174);
                    celda.AddComponentParameter(175, "Size", (Size?)Size.Small);
                    celda.AddComponentParameter(176, "Color", (Color?)Color.Dark);
                    celda.AddAttribute(177, "ChildContent", (RenderFragment)(t => t.AddContent(178, linea.CodigoPlacaSerial)));
                    celda.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(180);
                fila.AddComponentParameter(181, "DataLabel", "Descripción");
                fila.AddAttribute(182, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.OpenComponent<MudText>(183);
                    celda.AddComponentParameter(184, "Typo", Typo.subtitle2);
                    celda.AddComponentParameter(185, "Class", "fw-bold");
                    celda.AddAttribute(186, "ChildContent", (RenderFragment)(t => t.AddContent(187, linea.Descripcion)));
                    celda.CloseComponent();

                    celda.OpenComponent<MudText>(189);
                    celda.AddComponentParameter(190, "Typo", Typo.caption);
                    celda.AddComponentParameter(191, "Color", Color.Secondary);
                    celda.AddAttribute(192, "ChildContent", (RenderFragment)(t => t.AddContent(193, linea.Categoria)));
                    celda.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(195);
                fila.AddComponentParameter(196, "DataLabel", "Costo");
                fila.AddComponentParameter(197, "Align", "Align.Right");
                fila.AddAttribute(198, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.AddContent(199, "USD ");
                    celda.AddContent(200, linea.CostoAdquisicion.ToString("N2"));
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(202);
                fila.AddComponentParameter(203, "DataLabel", "Previa");
                fila.AddComponentParameter(204, "Align", "Align.Right");
                fila.AddAttribute(205, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.AddContent(206, "USD ");
                    celda.AddContent(207, linea.DepreciacionPrevia.ToString("N2"));
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(209);
                fila.AddComponentParameter(210, "DataLabel", "Cuota");
                fila.AddComponentParameter(211, "Align", "Align.Right");
                fila.AddAttribute(212, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.OpenComponent<MudText>(213);
                    celda.AddComponentParameter(214, "Typo", Typo.body2);
                    celda.AddComponentParameter(215, "Class", "fw-bold");
                    celda.AddComponentParameter(216, "Color", Color.Warning);
                    celda.AddAttribute(217, "ChildContent", (RenderFragment)(t =>
                    {
                        t.AddContent(218, "USD ");
                        // The month's charge gets warning color and bold text to match the total
                        // card above, which uses the same styling.
                        t.AddContent(219, linea.CuotaDepreciacionMes.ToString("N2"));
                    }));
                    celda.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(221);
                fila.AddComponentParameter(222, "DataLabel", "Nuevo Valor");
                fila.AddComponentParameter(223, "Align", "Align.Right");
                fila.AddAttribute(224, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.OpenComponent<MudText>(225);
                    celda.AddComponentParameter(226, "Typo", Typo.body2);
                    celda.AddComponentParameter(227, "Class", "fw-bold");
                    celda.AddComponentParameter(228, "Color", Color.Success);
                    celda.AddAttribute(229, "ChildContent", (RenderFragment)(t =>
                    {
                        t.AddContent(230, "USD ");
                        t.AddContent(231, linea.NuevoValorEnLibros.ToString("N2"));
                    }));
                    celda.CloseComponent();
                }));
                fila.CloseComponent();
            }));
            papel.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once while this await is pending, so the progress bar appears during the
    /// first load; the month used is the initial value of _periodo.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CalcularPrevisualizacion();
    }

    private async Task CalcularPrevisualizacion()
    {
        // With no period chosen, this returns without loading anything; clearing the month has
        // already cleared the preview.
        if (!_periodo.HasValue) return;
        // The preview is not cleared here; BuildRenderTree hides it while this flag is set.
        _cargando = true;
        try
        {
            // If the call throws, _previsualizacion is not reassigned. The last preview of this
            // month, if any, stays visible next to the error message.
            _previsualizacion = await ActivosService.PrevisualizarCierreDepreciacionAsync(_periodo.Value);
        }
        catch (Exception ex)
        {
            // Only the exception message reaches the user; the error is caught here, so callers
            // such as EjecutarCierre never see it.
            Snackbar.Add($"Error: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Resetting in finally takes the progress bar down whether the load succeeded or
            // failed.
            _cargando = false;
        }
    }

    private async Task EjecutarCierre()
    {
        // A preview must exist before a close can run. Changing the picker's month clears the
        // preview, so the request uses the month that was previewed.
        if (!_periodo.HasValue || _previsualizacion is null) return;
        // The flag is set before the first await so the re-render that happens on yield already
        // shows the button disabled.
        _ejecutando = true;
        try
        {
            // The request carries only the month, as day 1 of that month; it uses the stored
            // period and does not send the displayed preview lines.
            var request = new EjecutarCierreDepreciacionRequest(_periodo.Value);
            var res = await ActivosService.EjecutarCierreDepreciacionPeriodoAsync(request);
            // The message reports the result's processed count, total amount formatted with two
            // decimals, and the identifier of the posted entry.
            Snackbar.Add($"Cierre de depreciación completado ({res.TotalActivosProcesados} activos, {res.MontoTotalDepreciado:N2} USD) con Asiento #{res.IdMovimientoFinanzasAsiento}", Severity.Success);
            // Reloads the preview so the page shows what the service reports for the month after
            // the close. A failure in this reload is caught inside CalcularPrevisualizacion, so it
            // appears as a plain error and not as a failed close.
            await CalcularPrevisualizacion();
        }
        catch (Exception ex)
        {
            // On a failed close the stored preview stays as it was, and the button becomes
            // clickable again once the flag resets below.
            Snackbar.Add($"Error al ejecutar cierre: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Runs on both success and failure; after a successful close it runs only once the
            // preview reload above has finished, so the button stays disabled through that reload.
            _ejecutando = false;
        }
    }
}
