/*
 * Shows a payroll period's receipts in a table built with hand-written render-tree code, with an
 * optional per-employee breakdown of concepts. On initialization it fetches all periods through
 * INominaService, picks the period from the route or else the one with the latest end date, and
 * loads that period's summary and receipts. A route change or a new choice in the period select
 * reloads only the period and its receipts. The loaded lists, the selected id and the set of
 * expanded receipt ids are fields read by every render helper, so each reload or toggle shows up
 * on the next render. The render helpers use separate sequence-number ranges, and the reusable
 * helpers wrap their frames in regions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;

namespace ZenvaRa.Nomina.UI.Pages;

/// <summary>
/// Página de consulta detallada de recibos de pago por períodos de nómina.
/// </summary>
[Route("/nomina/recibos")]
[Route("/nomina/recibos/{idPeriodo:long}")]
public class RecibosPage : ComponentBase
{
    /// <summary>
    /// Dependency injection fills these before any lifecycle method runs. The null-forgiving
    /// initializer only silences nullable warnings, so they cannot be read from a constructor.
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// Supplies the period list, a single period with its snapshot totals, and the receipts of a
    /// period. Every data load on this page goes through it.
    /// </summary>
    [Inject] private INominaService NominaService { get; set; } = null!;

    /// <summary>
    /// Parámetro opcional del ID de período proveniente de la ruta.
    /// </summary>
    [Parameter]
    public long? IdPeriodo { get; set; }

    /// <summary>
    /// Every period, fetched once on initialization. It feeds the select options and the choice of
    /// default period.
    /// </summary>
    private List<PeriodoNominaDto> _periodos = [];
    /// <summary>
    /// Receipts of the selected period, handed to the main table. Each reload replaces the list
    /// rather than merging into it.
    /// </summary>
    private List<ReciboNominaDto> _recibos = [];
    /// <summary>
    /// Id of the period in use. 0 means none has been chosen yet, which is why loads are skipped
    /// while it is not positive.
    /// </summary>
    private long _idPeriodoSeleccionado;
    /// <summary>
    /// Starts true so the table shows its loading state during the first fetch, before any data
    /// exists.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Null until a period loads. The summary cards and the title suffix only appear once it is
    /// set.
    /// </summary>
    private PeriodoNominaDto? _periodo;
    /// <summary>
    /// Ids of receipts whose breakdown row is open. It is emptied on every receipt reload, so a new
    /// period starts with all rows collapsed.
    /// </summary>
    private HashSet<long> _recibosExpandidos = [];

    /// <summary>
    /// Builds the page as one container whose content is the header, the optional summary cards and
    /// the receipt table, in that order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Medium);
        builder.AddComponentParameter(2, "Class", "mt-4 mb-8");
        // The header, summary and table helpers all write into this single child-content builder,
        // so their sequence numbers stay in separate rising ranges (4–38, 54–57, 149 and up). When
        // the summary is absent, its frames drop out between the other two without any
        // renumbering.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(contenido =>
        {
            RenderEncabezado(contenido);
            if (_periodo != null)
            {
                RenderResumen(contenido);
            }
            RenderTablaRecibos(contenido);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders two blocks inside one flex row that wraps on narrow widths. The left block holds the
    /// back button, the title with the period code and the subtitle; the right block holds the
    /// period select.
    /// </summary>
    private void RenderEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex justify-space-between align-center mb-4 flex-wrap gap-2");
        builder.OpenElement(6, "div");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center gap-2 mb-2");
        builder.OpenComponent<MudButton>(9);
        builder.AddComponentParameter(10, "Variant", Variant.Text);
        builder.AddComponentParameter(11, "StartIcon", Icons.Material.Filled.ArrowBack);
        // Created with this component as receiver, so the handler runs in the component's context
        // and a re-render follows the click.
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, VolverAPeriodos));
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(boton => boton.AddContent(14, "Volver a Períodos")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudText>(16);
        builder.AddComponentParameter(17, "Typo", Typo.h4);
        builder.AddComponentParameter(18, "Color", Color.Primary);
        builder.AddComponentParameter(19, "Class", "fw-bold");
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(titulo =>
        {
            titulo.AddContent(21, "Recibos de Nómina ");
            // With no period loaded the title ends in an empty string. Once a period is loaded,
            // its code is appended after a dash.
            titulo.AddContent(22, _periodo != null ? "— " + _periodo.CodigoPeriodo : "");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(24);
        builder.AddComponentParameter(25, "Typo", Typo.body2);
        builder.AddComponentParameter(26, "Color", Color.Secondary);
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(texto =>
            texto.AddContent(28, "Detalle tripartito de asignaciones (+), deducciones (-) y cargas patronales por colaborador.")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "style", "min-width: 280px;");
        builder.OpenComponent<MudSelect<long>>(32);
        // Binds one way to the field. Changes come back through ValueChanged into
        // OnPeriodoSeleccionadoChanged, which also reloads the receipts.
        builder.AddComponentParameter(33, "Value", _idPeriodoSeleccionado);
        builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<long>(this, OnPeriodoSeleccionadoChanged));
        builder.AddComponentParameter(35, "Label", "Seleccionar Período");
        builder.AddComponentParameter(36, "Variant", Variant.Outlined);
        builder.AddComponentParameter(37, "Dense", true);
        // The options come from a separate method so the empty-list case can render a placeholder
        // instead.
        builder.AddAttribute(38, "ChildContent", (RenderFragment)RenderOpcionesPeriodo);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds one select item per loaded period, or a single placeholder when the list is empty.
    /// </summary>
    private void RenderOpcionesPeriodo(RenderTreeBuilder builder)
    {
        if (_periodos.Count == 0)
        {
            // The placeholder uses value 0, the same as the unset selected id. It is disabled so
            // it cannot be picked and passed to the reload path.
            builder.OpenComponent<MudSelectItem<long>>(39);
            builder.AddComponentParameter(40, "Value", 0L);
            builder.AddComponentParameter(41, "Disabled", true);
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(opcion => opcion.AddContent(43, "No hay períodos registrados")));
            builder.CloseComponent();
            return;
        }

        // Each foreach iteration has its own p, so every option's fragment shows its own period
        // rather than the last one.
        foreach (var p in _periodos)
        {
            builder.OpenComponent<MudSelectItem<long>>(44);
            builder.AddComponentParameter(45, "Value", p.IdPeriodo);
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(opcion =>
            {
                opcion.AddContent(47, p.CodigoPeriodo);
                opcion.AddContent(48, " (");
                opcion.AddContent(49, p.Estado);
                opcion.AddContent(50, ") — ");
                // The start date shows only day and month while the end date adds the year, which
                // keeps the option text short.
                opcion.AddContent(51, p.FechaDesde.ToString("dd/MM"));
                opcion.AddContent(52, " al ");
                opcion.AddContent(53, p.FechaHasta.ToString("dd/MM/yyyy"));
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds four cards from the loaded period's stored snapshot totals, not from sums over the
    /// receipt list. It is only called once _periodo is set, which is what makes the null-forgiving
    /// accesses hold.
    /// </summary>
    private void RenderResumen(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(54);
        builder.AddComponentParameter(55, "Spacing", 2);
        builder.AddComponentParameter(56, "Class", "mb-4");
        builder.AddAttribute(57, "ChildContent", (RenderFragment)(grid =>
        {
            // The region starts 58, 81, 104 and 127 are distinct and rising. This gives each card
            // call its own slot in this builder, while numbering inside each region restarts at 0.
            AgregarTarjetaResumen(grid, 58, "Total Asignaciones (Bruto)", _periodo!.SnapshotTotalBruto.ToString("C2"), "#1976d2", Color.Primary);
            AgregarTarjetaResumen(grid, 81, "Total Deducciones", _periodo!.SnapshotTotalDeducciones.ToString("C2"), "#d32f2f", Color.Error);
            AgregarTarjetaResumen(grid, 104, "Carga Social Patronal", _periodo!.SnapshotTotalAportesPatronales.ToString("C2"), "#ed6c02", Color.Warning);
            AgregarTarjetaResumen(grid, 127, "Total Neto a Cobrar", _periodo!.SnapshotTotalNetoPagar.ToString("C2"), "#2e7d32", Color.Success);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one grid cell holding a card with a colored left border, a small caption and the
    /// amount. The region keeps the inner numbers 0–20 local, so this helper can be called several
    /// times in one builder without sequence clashes.
    /// </summary>
    private static void AgregarTarjetaResumen(RenderTreeBuilder builder, int secuencia, string titulo, string monto, string colorBorde, Color colorMonto)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudItem>(0);
        // The grid has 12 columns, so the card is full width on extra-small screens, two per row
        // from sm, and four per row from md.
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", 6);
        builder.AddComponentParameter(3, "md", 3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(5);
            item.AddComponentParameter(6, "Elevation", 2);
            // colorBorde is interpolated directly into inline CSS, so callers pass a CSS color
            // value.
            item.AddComponentParameter(7, "Style", $"border-left: 4px solid {colorBorde};");
            item.AddAttribute(8, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenComponent<MudCardContent>(9);
                tarjeta.AddAttribute(10, "ChildContent", (RenderFragment)(contenido =>
                {
                    contenido.OpenComponent<MudText>(11);
                    contenido.AddComponentParameter(12, "Typo", Typo.button);
                    contenido.AddComponentParameter(13, "Color", Color.Secondary);
                    contenido.AddAttribute(14, "ChildContent", (RenderFragment)(texto => texto.AddContent(15, titulo)));
                    contenido.CloseComponent();

                    contenido.OpenComponent<MudText>(16);
                    contenido.AddComponentParameter(17, "Typo", Typo.h6);
                    contenido.AddComponentParameter(18, "Color", colorMonto);
                    contenido.AddAttribute(19, "ChildContent", (RenderFragment)(texto => texto.AddContent(20, monto)));
                    contenido.CloseComponent();
                }));
                tarjeta.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The main receipts table. The header, row, child-row and empty-state fragments are each
    /// passed as attributes by name.
    /// </summary>
    private void RenderTablaRecibos(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<ReciboNominaDto>>(149);
        builder.AddComponentParameter(150, "Items", _recibos);
        builder.AddComponentParameter(151, "Dense", true);
        builder.AddComponentParameter(152, "Hover", true);
        builder.AddComponentParameter(153, "Striped", true);
        // Tied to the same flag the data loads set, so the table shows progress while periods or
        // receipts are being fetched.
        builder.AddComponentParameter(154, "Loading", _loading);
        builder.AddComponentParameter(155, "Elevation", 2);
        builder.AddAttribute(156, "HeaderContent", (RenderFragment)(encabezado =>
        {
            // An empty header cell above the expand-button column keeps the eight titled headers
            // aligned with their data cells.
            encabezado.OpenComponent<MudTh>(157);
            encabezado.CloseComponent();
            AgregarEncabezado(encabezado, 159, "Colaborador");
            AgregarEncabezado(encabezado, 163, "Documento");
            AgregarEncabezado(encabezado, 167, "Cargo");
            AgregarEncabezado(encabezado, 171, "Asignaciones (+)", "text-align: right;");
            AgregarEncabezado(encabezado, 176, "Deducciones (-)", "text-align: right;");
            AgregarEncabezado(encabezado, 181, "Aporte Patronal", "text-align: right;");
            AgregarEncabezado(encabezado, 186, "Neto a Cobrar", "text-align: right;");
            AgregarEncabezado(encabezado, 191, "Estado Pago");
        }));
        // MudTable calls this once per item. The curried lambda turns the item into a fragment
        // that renders that receipt's cells.
        builder.AddAttribute(194, "RowTemplate", (RenderFragment<ReciboNominaDto>)(recibo => fila => RenderFilaRecibo(fila, recibo)));
        // Also called for every row. RenderDetalleRecibo itself decides whether anything is
        // output.
        builder.AddAttribute(261, "ChildRowContent", (RenderFragment<ReciboNominaDto>)(recibo => fila => RenderDetalleRecibo(fila, recibo)));
        // Shown whenever Items is empty. This includes when no period is selected, or when the
        // first load failed before any receipts arrived.
        builder.AddAttribute(355, "NoRecordsContent", (RenderFragment)(vacio =>
        {
            vacio.OpenComponent<MudText>(356);
            vacio.AddComponentParameter(357, "Align", Align.Center);
            vacio.AddComponentParameter(358, "Class", "py-4");
            vacio.AddAttribute(359, "ChildContent", (RenderFragment)(texto => texto.AddContent(360, "No hay recibos calculados para este período.")));
            vacio.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds one header cell inside a region, so numbers 0–3 stay local to each call. With a null
    /// style, no Style parameter is passed at all and the cell keeps the table's default look.
    /// </summary>
    private static void AgregarEncabezado(RenderTreeBuilder builder, int secuencia, string texto, string? estilo = null)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudTh>(0);
        if (estilo != null)
        {
            builder.AddComponentParameter(1, "Style", estilo);
        }
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(celda => celda.AddContent(3, texto)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders the nine cells of a receipt row, starting with the toggle button.
    /// </summary>
    private void RenderFilaRecibo(RenderTreeBuilder builder, ReciboNominaDto recibo)
    {
        builder.OpenComponent<MudTd>(195);
        builder.AddAttribute(196, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenComponent<MudIconButton>(197);
            // The arrow reflects the current expanded set and points up while the breakdown is
            // shown.
            celda.AddComponentParameter(198, "Icon", _recibosExpandidos.Contains(recibo.IdRecibo) ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
            celda.AddComponentParameter(199, "Size", Size.Small);
            // The lambda captures this receipt's id, so each row's button toggles only its own
            // breakdown.
            celda.AddComponentParameter(200, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleExpandirRecibo(recibo.IdRecibo)));
            celda.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(202);
        builder.AddComponentParameter(203, "DataLabel", "Colaborador");
        builder.AddAttribute(204, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(205, "b");
            celda.AddContent(206, recibo.NombreEmpleado);
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(208);
        builder.AddComponentParameter(209, "DataLabel", "Documento");
        builder.AddAttribute(210, "ChildContent", (RenderFragment)(celda => celda.AddContent(211, recibo.DocumentoIdentidad)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(213);
        builder.AddComponentParameter(214, "DataLabel", "Cargo");
        builder.AddAttribute(215, "ChildContent", (RenderFragment)(celda => celda.AddContent(216, recibo.Cargo)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(218);
        builder.AddComponentParameter(219, "DataLabel", "Asignaciones");
        builder.AddComponentParameter(220, "Style", "text-align: right; color: #1976d2;");
        builder.AddAttribute(221, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(222, "b");
            celda.AddContent(223, "+");
            // The sign is added as separate text in front of the formatted currency string.
            celda.AddContent(224, recibo.TotalAsignaciones.ToString("C2"));
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(226);
        builder.AddComponentParameter(227, "DataLabel", "Deducciones");
        builder.AddComponentParameter(228, "Style", "text-align: right; color: #d32f2f;");
        builder.AddAttribute(229, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(230, "b");
            celda.AddContent(231, "-");
            celda.AddContent(232, recibo.TotalDeducciones.ToString("C2"));
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(234);
        builder.AddComponentParameter(235, "DataLabel", "Aporte Patronal");
        builder.AddComponentParameter(236, "Style", "text-align: right;");
        builder.AddAttribute(237, "ChildContent", (RenderFragment)(celda => celda.AddContent(238, recibo.TotalAportesPatronales.ToString("C2"))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(240);
        builder.AddComponentParameter(241, "DataLabel", "Neto a Cobrar");
        builder.AddComponentParameter(242, "Style", "text-align: right;");
        builder.AddAttribute(243, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(244, "b");
            celda.AddAttribute(245, "style", "color: #2e7d32; font-size: 1.05rem;");
            celda.AddContent(246, recibo.NetoCobrar.ToString("C2"));
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(248);
        builder.AddComponentParameter(249, "DataLabel", "Estado Pago");
        builder.AddAttribute(250, "ChildContent", (RenderFragment)(celda =>
        {
            // Only Pagado gets the green chip. Every other payment state is labelled Pendiente.
            if (recibo.EstadoPago == EstadoPagoRecibo.Pagado)
            {
                celda.OpenComponent<MudChip<string>>(251);
                celda.AddComponentParameter(252, "Size", (Size?)Size.Small);
                celda.AddComponentParameter(253, "Color", (Color?)Color.Success);
                celda.AddAttribute(254, "ChildContent", (RenderFragment)(chip => chip.AddContent(255, "Pagado")));
                celda.CloseComponent();
            }
            else
            {
                celda.OpenComponent<MudChip<string>>(256);
                celda.AddComponentParameter(257, "Size", (Size?)Size.Small);
                celda.AddComponentParameter(258, "Color", (Color?)Color.Warning);
                celda.AddAttribute(259, "ChildContent", (RenderFragment)(chip => chip.AddContent(260, "Pendiente")));
                celda.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns without output for collapsed receipts, so the child row exists only while the
    /// receipt's id is in the expanded set.
    /// </summary>
    private void RenderDetalleRecibo(RenderTreeBuilder builder, ReciboNominaDto recibo)
    {
        if (!_recibosExpandidos.Contains(recibo.IdRecibo))
        {
            return;
        }

        builder.OpenComponent<MudTr>(262);
        builder.AddAttribute(263, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenElement(264, "td");
            // Spans all nine columns of the outer table: the toggle column plus the eight titled
            // ones.
            fila.AddAttribute(265, "colspan", "9");
            fila.AddAttribute(266, "style", "background-color: #fafafa; padding: 12px 24px;");
            fila.OpenComponent<MudCard>(267);
            fila.AddComponentParameter(268, "Elevation", 0);
            fila.AddComponentParameter(269, "Outlined", true);
            fila.AddComponentParameter(270, "Class", "pa-3");
            fila.AddAttribute(271, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenComponent<MudText>(272);
                tarjeta.AddComponentParameter(273, "Typo", Typo.subtitle2);
                tarjeta.AddComponentParameter(274, "Class", "mb-2 fw-bold");
                tarjeta.AddComponentParameter(275, "Color", Color.Primary);
                tarjeta.AddAttribute(276, "ChildContent", (RenderFragment)(texto =>
                {
                    texto.AddContent(277, "Desglose de Conceptos del Recibo — ");
                    texto.AddContent(278, recibo.NombreEmpleado);
                }));
                tarjeta.CloseComponent();

                tarjeta.OpenComponent<MudTable<DetalleReciboNominaDto>>(280);
                // A nested table over the receipt's own detail lines, so expanding a row makes no
                // extra service call.
                tarjeta.AddComponentParameter(281, "Items", recibo.Detalles);
                tarjeta.AddComponentParameter(282, "Dense", true);
                tarjeta.AddComponentParameter(283, "Elevation", 0);
                tarjeta.AddAttribute(284, "HeaderContent", (RenderFragment)(encabezado =>
                {
                    AgregarEncabezado(encabezado, 285, "Tipo");
                    AgregarEncabezado(encabezado, 289, "Código");
                    AgregarEncabezado(encabezado, 293, "Descripción");
                    AgregarEncabezado(encabezado, 297, "Base / Horas", "text-align: right;");
                    AgregarEncabezado(encabezado, 302, "Monto", "text-align: right;");
                }));
                // Uses the same curried pattern as the outer table, rendering one detail line per
                // row.
                tarjeta.AddAttribute(306, "RowTemplate", (RenderFragment<DetalleReciboNominaDto>)(det => detalle => RenderFilaDetalle(detalle, det)));
                tarjeta.CloseComponent();
            }));
            fila.CloseComponent();
            fila.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the five cells of one concept line: type chip, code, description, base or hours, and
    /// the signed amount.
    /// </summary>
    private static void RenderFilaDetalle(RenderTreeBuilder builder, DetalleReciboNominaDto det)
    {
        builder.OpenComponent<MudTd>(307);
        builder.AddAttribute(308, "ChildContent", (RenderFragment)(celda =>
        {
            // Only the three listed concept types get a chip; any other value leaves this cell
            // empty.
            switch (det.TipoConcepto)
            {
                case TipoConceptoNomina.Asignacion:
                    celda.OpenComponent<MudChip<string>>(309);
                    celda.AddComponentParameter(310, "Size", (Size?)Size.Small);
                    celda.AddComponentParameter(311, "Color", (Color?)Color.Primary);
                    celda.AddComponentParameter(312, "Variant", (Variant?)Variant.Outlined);
                    celda.AddAttribute(313, "ChildContent", (RenderFragment)(chip => chip.AddContent(314, "Asignación (+)")));
                    celda.CloseComponent();
                    break;
                case TipoConceptoNomina.Deduccion:
                    celda.OpenComponent<MudChip<string>>(315);
                    celda.AddComponentParameter(316, "Size", (Size?)Size.Small);
                    celda.AddComponentParameter(317, "Color", (Color?)Color.Error);
                    celda.AddComponentParameter(318, "Variant", (Variant?)Variant.Outlined);
                    celda.AddAttribute(319, "ChildContent", (RenderFragment)(chip => chip.AddContent(320, "Deducción (-)")));
                    celda.CloseComponent();
                    break;
                case TipoConceptoNomina.AportePatronal:
                    celda.OpenComponent<MudChip<string>>(321);
                    celda.AddComponentParameter(322, "Size", (Size?)Size.Small);
                    celda.AddComponentParameter(323, "Color", (Color?)Color.Warning);
                    celda.AddComponentParameter(324, "Variant", (Variant?)Variant.Outlined);
                    celda.AddAttribute(325, "ChildContent", (RenderFragment)(chip => chip.AddContent(326, "Patronal")));
                    celda.CloseComponent();
                    break;
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(328);
        builder.AddAttribute(329, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(330, "code");
            celda.AddContent(331, det.CodigoConcepto);
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(333);
        builder.AddAttribute(334, "ChildContent", (RenderFragment)(celda => celda.AddContent(335, det.Descripcion)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(337);
        builder.AddComponentParameter(338, "Style", "text-align: right;");
        builder.AddAttribute(339, "ChildContent", (RenderFragment)(celda =>
            celda.AddContent(340, det.CantidadHoras > 0 ? $"{det.CantidadHoras:N2} hrs" : $"{det.BaseCalculo:C2}")));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(342);
        builder.AddComponentParameter(343, "Style", "text-align: right;");
        builder.AddAttribute(344, "ChildContent", (RenderFragment)(celda =>
        {
            // Deductions show in red with "-" and assignments in blue with "+". Employer
            // contributions, or any other type, show as a plain unsigned amount.
            if (det.TipoConcepto == TipoConceptoNomina.Deduccion)
            {
                celda.OpenElement(345, "b");
                celda.AddAttribute(346, "style", "color: #d32f2f;");
                celda.AddContent(347, "-");
                celda.AddContent(348, det.Monto.ToString("C2"));
                celda.CloseElement();
            }
            else if (det.TipoConcepto == TipoConceptoNomina.Asignacion)
            {
                celda.OpenElement(349, "b");
                celda.AddAttribute(350, "style", "color: #1976d2;");
                celda.AddContent(351, "+");
                celda.AddContent(352, det.Monto.ToString("C2"));
                celda.CloseElement();
            }
            else
            {
                celda.OpenElement(353, "span");
                celda.AddContent(354, det.Monto.ToString("C2"));
                celda.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once. It loads the periods and the chosen period's receipts before OnParametersSetAsync
    /// runs for the first time.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CargarPeriodosYDatosAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // On first load the initializer has already set this id, so the inequality check avoids
        // fetching the same receipts twice. A later route change on the same page instance, say
        // from period 5 to period 7, does reload, because 7 differs from 5.
        if (IdPeriodo.HasValue && IdPeriodo.Value > 0 && IdPeriodo.Value != _idPeriodoSeleccionado)
        {
            _idPeriodoSeleccionado = IdPeriodo.Value;
            await CargarRecibosAsync(_idPeriodoSeleccionado);
        }
    }

    /// <summary>
    /// Loads the period list, then chooses which period to show and loads its receipts. Any failure
    /// is reported in a snackbar instead of being thrown.
    /// </summary>
    private async Task CargarPeriodosYDatosAsync()
    {
        _loading = true;
        try
        {
            _periodos = await NominaService.ObtenerPeriodosAsync();

            // A positive route id wins, even if it is not among the loaded periods.
            if (IdPeriodo.HasValue && IdPeriodo.Value > 0)
            {
                _idPeriodoSeleccionado = IdPeriodo.Value;
            }
            else if (_periodos.Count > 0)
            {
                // Otherwise the period with the latest end date is used. For example, of two
                // periods ending on the 15th and the 30th of a month, the one ending on the 30th
                // is chosen.
                _idPeriodoSeleccionado = _periodos.OrderByDescending(p => p.FechaHasta).First().IdPeriodo;
            }

            // Stays 0 when there is no route id and no periods, so no receipts are requested.
            if (_idPeriodoSeleccionado > 0)
            {
                await CargarRecibosAsync(_idPeriodoSeleccionado);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error al cargar datos de nómina: " + ex.Message, Severity.Error);
        }
        finally
        {
            // Cleared here as well as in CargarRecibosAsync, so the flag ends false even when no
            // receipt load happens.
            _loading = false;
        }
    }

    /// <summary>
    /// Handles a new choice in the select. It reloads data without navigating, so the address keeps
    /// the id it already had.
    /// </summary>
    private async Task OnPeriodoSeleccionadoChanged(long nuevoIdPeriodo)
    {
        _idPeriodoSeleccionado = nuevoIdPeriodo;
        await CargarRecibosAsync(nuevoIdPeriodo);
    }

    /// <summary>
    /// Fetches the period and then its receipts, one after the other. It replaces both fields and
    /// collapses every breakdown.
    /// </summary>
    private async Task CargarRecibosAsync(long idPeriodo)
    {
        _loading = true;
        try
        {
            _periodo = await NominaService.ObtenerPeriodoPorIdAsync(idPeriodo);
            _recibos = await NominaService.ObtenerRecibosPorPeriodoAsync(idPeriodo);
            // Expanded ids belong to the previous receipt list, so clearing them leaves no stale
            // ids behind.
            _recibosExpandidos.Clear();
        }
        catch (Exception ex)
        {
            // The exception message is shown but not rethrown, so the page stays usable with the
            // data it already had.
            Snackbar.Add("Error al cargar recibos: " + ex.Message, Severity.Error);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Adds the id when it is absent and removes it when present. The re-render that follows the
    /// click's EventCallback then shows or hides the breakdown row, so no explicit StateHasChanged
    /// call is needed.
    /// </summary>
    private void ToggleExpandirRecibo(long idRecibo)
    {
        if (_recibosExpandidos.Contains(idRecibo))
        {
            _recibosExpandidos.Remove(idRecibo);
        }
        else
        {
            _recibosExpandidos.Add(idRecibo);
        }
    }

    private void VolverAPeriodos()
    {
        // Navigates to a fixed path regardless of which period is selected; the payroll hub's
        // monthly tab is where periods are opened and paid.
        NavigationManager.NavigateTo("/nomina");
    }
}
