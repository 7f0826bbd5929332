/*
 * Builds a purchases report page. On load it fetches purchases from the supply service, drops
 * those whose payment state is ANULADA, and turns each purchase's detail lines into one report row
 * apiece, held in _allReporte. ApplyFilter narrows that list by date range and search text into
 * _filteredReporte, and initialization, the reload button and both filter handlers all end by
 * calling it. BuildRenderTree draws everything from _filteredReporte: a collapsible banner of
 * three totals, the filter bar, and a paged table of detail lines. Because the totals and the
 * table read the same list, they stay consistent with each other.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.Desktop.Services.Abastecimiento;
using ZenvaRa.UI.Shared.Components.Common;
using OBBETIX.Desktop.Extensions;

namespace OBBETIX.Desktop.Components.Pages.Reportes
{
    /// <summary>
    /// The page is a plain class with no markup, so this attribute registers it with the router at
    /// this path, and BuildRenderTree supplies the whole UI.
    /// </summary>
    [Route("/reportes/compras")]
    public class ReporteCompras : ComponentBase
    {
        /// <summary>
        /// Record anidado de proyección para el reporte de compras.
        /// </summary>
        private record CompraReporteItem(DateTime FechaOriginal, string Fecha, string TipoDocumento, string NumeroDocumento, string Proveedor, string Producto, int Cantidad, decimal CostoUnitario, decimal Subtotal);

        /// <summary>
        /// Set by dependency injection before OnInitializedAsync runs; the default! initializer
        /// only silences the nullable warning.
        /// </summary>
        [Inject] private IAbastecimientoCrudService AbastecimientoCrudService { get; set; } = default!;

        // Single instance MudDateRangePicker is used above the grid
        private DateRange _rangoFechas = new DateRange(
            DateTime.Now.AddDays(-30),
            DateTime.Now);

        /// <summary>
        /// Both filters start permissive: empty text matches every row, and the range above is
        /// fixed once, when the component is created, to the 30 days ending at that moment, so
        /// neither a reload nor a page left open moves it.
        /// </summary>
        private string _filtroTexto = string.Empty;
        /// <summary>
        /// Starts true so the table shows its loading state during the first fetch, before any rows
        /// exist.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// One flag drives the MudCollapse around the KPI banner and the toggle button's icon and
        /// tooltip.
        /// </summary>
        private bool _kpiBannerExpandido = true;

        /// <summary>
        /// Full, unfiltered rows from the last load; only ReloadDataAsync replaces it, so changing
        /// filters never queries the service again. Each row keeps FechaOriginal as a DateTime
        /// beside the formatted Fecha text because filtering compares dates while the table only
        /// prints text.
        /// </summary>
        private List<CompraReporteItem> _allReporte = new();
        private List<CompraReporteItem> _filteredReporte = new();

        /// <summary>
        /// SVG markup strings given to MudIcon and the icon buttons as their icon content.
        /// </summary>
        private const string IconoCompras = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M18 6h-2c0-2.21-1.79-4-4-4S8 3.79 8 6H6c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2zm-8 4c0 .55-.45 1-1 1s-1-.45-1-1V8h2v2zm2-6c1.1 0 2 .9 2 2h-4c0-1.1.9-2 2-2zm4 6c0 .55-.45 1-1 1s-1-.45-1-1V8h2v2z\"/></g>";
        private const string IconoUnidades = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3H4.99c-1.11 0-1.98.9-1.98 2L3 19c0 1.1.88 2 1.99 2H19c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 12h-4c0 1.66-1.35 3-3 3s-3-1.34-3-3H4.99V5H19v10zm-3-5h-2V7h-4v3H8l4 4 4-4z\"/>";
        private const string IconoDocumentos = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 17H6v-2h12v2zm0-4H6v-2h12v2zm0-4H6V7h12v2zM3 22l1.5-1.5L6 22l1.5-1.5L9 22l1.5-1.5L12 22l1.5-1.5L15 22l1.5-1.5L18 22l1.5-1.5L21 22V2l-1.5 1.5L18 2l-1.5 1.5L15 2l-1.5 1.5L12 2l-1.5 1.5L9 2 7.5 3.5 6 2 4.5 3.5 3 2v20z\"/>";
        private const string IconoBuscar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.910 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
        private const string IconoRecargar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.990 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
        private const string IconoContraer = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7.41 15.41 12 10.83l4.59 4.58L18 14l-6-6-6 6z\"/>";
        private const string IconoExpandir = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7.41 8.59 12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/>";

        /// <summary>
        /// Runs once per instance; because the fetch is awaited, the framework renders once with
        /// _loading true and again when the task completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await ReloadDataAsync();
        }

        private async Task ReloadDataAsync()
        {
            // Set before the await so that, on a reload click, the render the framework does when
            // the handler first yields shows the table's loading state.
            _loading = true;
            // The comparison is exact and case-sensitive: only a payment state spelled exactly
            // ANULADA is removed, and any other value, null included, is kept.
            var comprasData = (await AbastecimientoCrudService.GetComprasAsync())
                .Where(c => c.EstadoPago != "ANULADA")
                .ToList();

            // SelectMany yields one row per detail line and repeats the purchase's header fields
            // on each, so a purchase with three lines gives three rows and one with no lines gives
            // none. The fallback labels keep Proveedor and Producto non-null for the text search.
            // Subtotal is unit cost times quantity, for example 12 units at 2.50 give 30.00. The /
            // and : in the date format are replaced by the current culture's separators.
            _allReporte = comprasData
                .SelectMany(c => c.Detalles, (c, d) => new CompraReporteItem(
                    c.FechaRegistro,
                    c.FechaRegistro.ToString("dd/MM/yy HH:mm"),
                    c.TipoDocumento,
                    c.NumeroDocumento,
                    c.Proveedor?.RazonSocial ?? "Proveedor",
                    d.Producto?.NombreProducto ?? "Producto",
                    d.Cantidad,
                    d.PrecioCompraFactura,
                    d.PrecioCompraFactura * d.Cantidad
                ))
                .ToList();

            // Filters are reapplied to the fresh data at once, so a reload keeps the current date
            // range and search text.
            ApplyFilter();
            _loading = false;
        }

        /// <summary>
        /// ApplyFilter takes no arguments and reads _rangoFechas, so the new range must be stored
        /// before the call.
        /// </summary>
        private void OnRangoFechasChanged(DateRange rango)
        {
            _rangoFechas = rango;
            ApplyFilter();
        }

        /// <summary>
        /// The search field is Immediate, so this runs as the user types and re-scans the whole
        /// list on each keystroke.
        /// </summary>
        private void OnFiltroChanged(string text)
        {
            _filtroTexto = text;
            ApplyFilter();
        }

        /// <summary>
        /// Chains up to three Where clauses onto a deferred query over _allReporte; nothing runs
        /// until ToList, so the result reflects the field values at the moment of the call.
        /// </summary>
        private void ApplyFilter()
        {
            var query = _allReporte.AsEnumerable();

            // The null-conditional covers both a cleared picker and a range with one open end; a
            // missing bound adds no condition, so a null range keeps every loaded row.
            if (_rangoFechas?.Start != null)
            {
                var desde = _rangoFechas.Start.Value;
                // Comparing .Date on both sides drops the time of day, so the start day counts
                // from its midnight.
                query = query.Where(r => r.FechaOriginal.Date >= desde.Date);
            }
            if (_rangoFechas?.End != null)
            {
                var hasta = _rangoFechas.End.Value;
                // The same truncation makes the end day inclusive: with an end of 10/03, a
                // purchase registered on 10/03 at 18:45 has Date 10/03 and is kept, whereas
                // comparing full values against midnight would drop it.
                query = query.Where(r => r.FechaOriginal.Date <= hasta.Date);
            }

            if (!string.IsNullOrWhiteSpace(_filtroTexto))
            {
                // A row matches when the text occurs anywhere, ignoring case, in the document
                // number, supplier or product. Since the fallback labels are real text, typing
                // part of Proveedor or Producto also matches rows whose supplier or product object
                // was missing.
                query = query.Where(r =>
                    r.NumeroDocumento.Contains(_filtroTexto, StringComparison.OrdinalIgnoreCase) ||
                    r.Proveedor.Contains(_filtroTexto, StringComparison.OrdinalIgnoreCase) ||
                    r.Producto.Contains(_filtroTexto, StringComparison.OrdinalIgnoreCase));
            }

            // Materializing gives the table and the three KPI sums one stable list, so the query
            // is not re-run on each enumeration during rendering.
            _filteredReporte = query.ToList();
        }

        /// <summary>
        /// Each Open call is paired with a Close at the same nesting level, and sequence numbers
        /// are fixed literals so the renderer can match frames between renders; computing or
        /// reordering them would hurt that matching. Each nested RenderFragment lambda gets its own
        /// builder, so its numbering is independent of the outer one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "app-screen-layout");

            // Banner de KPIs
            builder.OpenComponent<MudCollapse>(2);
            builder.AddComponentParameter(3, "Expanded", _kpiBannerExpandido);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(banner =>
            {
                banner.OpenElement(5, "div");
                banner.AddAttribute(6, "class", "v2-kpi-banner mb-1");

                // Total compras
                banner.OpenElement(7, "div");
                banner.AddAttribute(8, "class", "v2-kpi-card");
                banner.OpenElement(9, "div");
                banner.OpenComponent<MudText>(10);
                banner.AddComponentParameter(11, "Typo", Typo.button);
                banner.AddComponentParameter(12, "Class", "u-text-muted d-block");
                banner.AddAttribute(13, "ChildContent", (RenderFragment)(t => t.AddContent(14, "TOTAL COMPRAS PERÍODO")));
                banner.CloseComponent();
                banner.OpenComponent<MudText>(16);
                banner.AddComponentParameter(17, "Typo", Typo.h6);
                banner.AddComponentParameter(18, "Class", "app-text-bold color-primary");
                // Recomputed from _filteredReporte on every render, so the total follows the
                // current filters; an empty result sums to zero.
                banner.AddAttribute(19, "ChildContent", (RenderFragment)(t =>
                    t.AddContent(20, _filteredReporte.Sum(r => r.Subtotal).ToBaseCurrencyFormat())));
                banner.CloseComponent();
                banner.CloseElement();
                banner.OpenElement(22, "div");
                banner.AddAttribute(23, "class", "v2-kpi-icon");
                banner.OpenComponent<MudIcon>(24);
                banner.AddComponentParameter(25, "Icon", IconoCompras);
                banner.AddComponentParameter(26, "Size", Size.Small);
                banner.CloseComponent();
                banner.CloseElement();
                banner.CloseElement();

                // Unidades reabastecidas
                banner.OpenElement(28, "div");
                banner.AddAttribute(29, "class", "v2-kpi-card");
                banner.OpenElement(30, "div");
                banner.OpenComponent<MudText>(31);
                banner.AddComponentParameter(32, "Typo", Typo.button);
                banner.AddComponentParameter(33, "Class", "u-text-muted d-block");
                banner.AddAttribute(34, "ChildContent", (RenderFragment)(t => t.AddContent(35, "UNIDADES REABASTECIDAS")));
                banner.CloseComponent();
                banner.OpenComponent<MudText>(37);
                banner.AddComponentParameter(38, "Typo", Typo.h6);
                banner.AddComponentParameter(39, "Class", "app-text-bold color-success");
                banner.AddAttribute(40, "ChildContent", (RenderFragment)(t =>
                {
                    // Sums quantities over visible detail lines, so a product bought in two
                    // documents counts in both.
                    t.AddContent(41, _filteredReporte.Sum(r => r.Cantidad));
                    t.AddContent(42, " unidades");
                }));
                banner.CloseComponent();
                banner.CloseElement();
                banner.OpenElement(44, "div");
                banner.AddAttribute(45, "class", "v2-kpi-icon");
                banner.AddAttribute(46, "style", "color: #10b981; background: rgba(16, 185, 129, 0.12);");
                banner.OpenComponent<MudIcon>(47);
                banner.AddComponentParameter(48, "Icon", IconoUnidades);
                banner.AddComponentParameter(49, "Size", Size.Small);
                banner.CloseComponent();
                banner.CloseElement();
                banner.CloseElement();

                // Documentos
                banner.OpenElement(51, "div");
                banner.AddAttribute(52, "class", "v2-kpi-card");
                banner.OpenElement(53, "div");
                banner.OpenComponent<MudText>(54);
                banner.AddComponentParameter(55, "Typo", Typo.button);
                banner.AddComponentParameter(56, "Class", "u-text-muted d-block");
                banner.AddAttribute(57, "ChildContent", (RenderFragment)(t => t.AddContent(58, "ORDENES / FACTURAS")));
                banner.CloseComponent();
                banner.OpenComponent<MudText>(60);
                banner.AddComponentParameter(61, "Typo", Typo.h6);
                banner.AddComponentParameter(62, "Class", "app-text-bold color-info");
                banner.AddAttribute(63, "ChildContent", (RenderFragment)(t =>
                {
                    // Distinct document numbers among visible rows, so the several lines of one
                    // purchase count once; two purchases sharing a number, even from different
                    // suppliers, also count once because only the number is compared.
                    t.AddContent(64, _filteredReporte.Select(r => r.NumeroDocumento).Distinct().Count());
                    t.AddContent(65, " documentos");
                }));
                banner.CloseComponent();
                banner.CloseElement();
                banner.OpenElement(67, "div");
                banner.AddAttribute(68, "class", "v2-kpi-icon");
                banner.AddAttribute(69, "style", "color: #0284c7; background: rgba(2, 132, 199, 0.12);");
                banner.OpenComponent<MudIcon>(70);
                banner.AddComponentParameter(71, "Icon", IconoDocumentos);
                banner.AddComponentParameter(72, "Size", Size.Small);
                banner.CloseComponent();
                banner.CloseElement();
                banner.CloseElement();

                banner.CloseElement();
            }));
            builder.CloseComponent();

            // Barra de filtros
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "app-card-container pa-2 mb-1");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "app-filter-bar");

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "app-date-range-group");
            builder.OpenComponent<MudDateRangePicker>(80);
            builder.AddComponentParameter(81, "Margin", Margin.Dense);
            builder.AddComponentParameter(82, "Variant", Variant.Outlined);
            builder.AddComponentParameter(83, "DateFormat", "dd/MM/yyyy");
            // The range goes in as a value and comes back through DateRangeChanged, the manual
            // form of two-way binding; without the callback, a user's pick would never reach
            // _rangoFechas or the filter.
            builder.AddComponentParameter(84, "DateRange", _rangoFechas);
            builder.AddComponentParameter(85, "DateRangeChanged", EventCallback.Factory.Create<DateRange>(this, OnRangoFechasChanged));
            builder.AddComponentParameter(86, "Style", "width: 300px;");
            builder.AddComponentParameter(87, "PlaceholderStart", "Desde");
            builder.AddComponentParameter(88, "PlaceholderEnd", "Hasta");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "app-filter-bar-right");

            builder.OpenComponent<MudTextField<string>>(92);
            builder.AddComponentParameter(93, "Placeholder", "Buscar comprobante, proveedor, producto...");
            builder.AddComponentParameter(94, "Margin", Margin.Dense);
            builder.AddComponentParameter(95, "Variant", Variant.Outlined);
            builder.AddComponentParameter(96, "Value", _filtroTexto);
            builder.AddComponentParameter(97, "ValueChanged", EventCallback.Factory.Create<string>(this, OnFiltroChanged));
            builder.AddComponentParameter(98, "Immediate", true);
            builder.AddComponentParameter(99, "Adornment", Adornment.Start);
            builder.AddComponentParameter(100, "AdornmentIcon", IconoBuscar);
            builder.AddComponentParameter(101, "Class", "app-search-input");
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(103);
            builder.AddComponentParameter(104, "Icon", IconoRecargar);
            builder.AddComponentParameter(105, "Color", Color.Default);
            builder.AddComponentParameter(106, "Size", Size.Small);
            builder.AddComponentParameter(107, "Title", "Recargar informe");
            // Wrapped as an EventCallback with this page as receiver, so the page re-renders when
            // the handler yields and again when it completes; the click arguments are ignored.
            builder.AddComponentParameter(108, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadDataAsync));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(110);
            builder.AddComponentParameter(111, "Icon", _kpiBannerExpandido ? IconoContraer : IconoExpandir);
            builder.AddComponentParameter(112, "Color", Color.Primary);
            builder.AddComponentParameter(113, "Size", Size.Small);
            builder.AddComponentParameter(114, "Title", _kpiBannerExpandido ? "Contraer resumen KPI" : "Expandir resumen KPI");
            // Only the flag changes; the re-render after the callback updates the collapse, the
            // icon and the tooltip together.
            builder.AddComponentParameter(115, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _kpiBannerExpandido = !_kpiBannerExpandido; }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Tabla de compras
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "compra-table-container");
            builder.OpenComponent<MudTable<CompraReporteItem>>(119);
            // The table receives the already-filtered list, so its paging covers only what the
            // filters left.
            builder.AddComponentParameter(120, "Items", _filteredReporte);
            builder.AddComponentParameter(121, "Dense", true);
            builder.AddComponentParameter(122, "Hover", true);
            builder.AddComponentParameter(123, "Striped", true);
            builder.AddComponentParameter(124, "Elevation", 0);
            builder.AddComponentParameter(125, "FixedHeader", true);
            builder.AddComponentParameter(126, "Height", "100%");
            builder.AddComponentParameter(127, "Loading", _loading);
            builder.AddComponentParameter(128, "Class", "v2-table-header");
            // The seven column widths add up to 100 percent: 13 + 10 + 14 + 22 + 22 + 7 + 12.
            builder.AddAttribute(129, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(130);
                header.AddComponentParameter(131, "Style", "width: 13%;");
                header.AddAttribute(132, "ChildContent", (RenderFragment)(t => t.AddContent(133, "Fecha / Hora")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(135);
                header.AddComponentParameter(136, "Style", "width: 10%;");
                header.AddAttribute(137, "ChildContent", (RenderFragment)(t => t.AddContent(138, "Tipo Doc.")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(140);
                header.AddComponentParameter(141, "Style", "width: 14%;");
                header.AddAttribute(142, "ChildContent", (RenderFragment)(t => t.AddContent(143, "N° Comprobante")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(145);
                header.AddComponentParameter(146, "Style", "width: 22%;");
                header.AddAttribute(147, "ChildContent", (RenderFragment)(t => t.AddContent(148, "Proveedor")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(150);
                header.AddComponentParameter(151, "Style", "width: 22%;");
                header.AddAttribute(152, "ChildContent", (RenderFragment)(t => t.AddContent(153, "Producto")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(155);
                header.AddComponentParameter(156, "Style", "width: 7%;");
                header.AddAttribute(157, "ChildContent", (RenderFragment)(t => t.AddContent(158, "Cant.")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(160);
                header.AddComponentParameter(161, "Style", "width: 12%; text-align: right;");
                header.AddAttribute(162, "ChildContent", (RenderFragment)(t => t.AddContent(163, "Total Compra")));
                header.CloseComponent();
            }));
            // Called once per visible row with that row's item; the cells must stay in the
            // header's order so each value sits under its title, and DataLabel names the cell when
            // MudBlazor stacks rows on narrow screens.
            builder.AddAttribute(164, "RowTemplate", (RenderFragment<CompraReporteItem>)(item => row =>
            {
                row.OpenComponent<MudTd>(165);
                row.AddComponentParameter(166, "DataLabel", "Fecha");
                row.AddAttribute(167, "ChildContent", (RenderFragment)(t => t.AddContent(168, item.Fecha)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(170);
                row.AddComponentParameter(171, "DataLabel", "Tipo");
                row.AddAttribute(172, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenComponent<MudChip<string>>(173);
                    t.AddComponentParameter(174, "Size", (Size?)Size.Small);
                    t.AddComponentParameter(175, "Variant", (Variant?)Variant.Outlined);
                    t.AddComponentParameter(176, "Color", (Color?)Color.Info);
                    t.AddAttribute(177, "ChildContent", (RenderFragment)(c => c.AddContent(178, item.TipoDocumento)));
                    t.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(180);
                row.AddComponentParameter(181, "DataLabel", "Comprobante");
                row.AddAttribute(182, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenElement(183, "strong");
                    t.AddAttribute(184, "class", "color-primary");
                    t.AddContent(185, item.NumeroDocumento);
                    t.CloseElement();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(187);
                row.AddComponentParameter(188, "DataLabel", "Proveedor");
                row.AddAttribute(189, "ChildContent", (RenderFragment)(t => t.AddContent(190, item.Proveedor)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(192);
                row.AddComponentParameter(193, "DataLabel", "Producto");
                row.AddAttribute(194, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenElement(195, "span");
                    t.AddAttribute(196, "class", "font-weight-bold");
                    t.AddContent(197, item.Producto);
                    t.CloseElement();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(199);
                row.AddComponentParameter(200, "DataLabel", "Cant.");
                row.AddAttribute(201, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenComponent<MudChip<string>>(202);
                    t.AddComponentParameter(203, "Size", (Size?)Size.Small);
                    t.AddComponentParameter(204, "Variant", (Variant?)Variant.Outlined);
                    t.AddComponentParameter(205, "Color", (Color?)Color.Default);
                    t.AddAttribute(206, "ChildContent", (RenderFragment)(c =>
                    {
                        c.AddContent(207, item.Cantidad);
                        c.AddContent(208, " un.");
                    }));
                    t.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(210);
                row.AddComponentParameter(211, "DataLabel", "Subtotal");
                // Right alignment matches the Total Compra header, so amounts line up beneath it.
                row.AddComponentParameter(212, "Class", "text-right");
                row.AddAttribute(213, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenComponent<MudText>(214);
                    t.AddComponentParameter(215, "Typo", Typo.body2);
                    t.AddComponentParameter(216, "Class", "app-text-bold color-primary");
                    // Subtotal here is cost times quantity for this one detail line, not the whole
                    // document's total.
                    t.AddAttribute(217, "ChildContent", (RenderFragment)(c => c.AddContent(218, item.Subtotal.ToBaseCurrencyFormat())));
                    t.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.AddAttribute(219, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<AppTablePager>(220);
                pager.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
