/*
 * Shows the cash movements of one cash session as a Blazor page. It loads the active session's
 * movements, or those of the most recently opened session when none is active. It renders a
 * collapsible banner of income, expense and net totals above a filter bar and a table. One list
 * holds every loaded movement and feeds the totals and the option counts. A second list, rebuilt
 * by ApplyFilter whenever the type choice, the search text or the loaded data changes, feeds the
 * table, and BuildRenderTree writes the markup by hand with small static helpers for cards,
 * options, headers and cells.
 */
using OBBETIX.Desktop.Services.Finanzas;
using OBBETIX.Desktop.Extensions;
using OBBETIX.StoreLogic.Entities.Finanzas;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.UI.Shared.Components.Common;

namespace OBBETIX.Desktop.Components.Pages.Finanzas;

/// <summary>
/// Página de Mayor Auxiliar de Ingresos y Egresos (Libro Diario / Caja General).
/// </summary>
[Route("/caja/movimientos")]
public class MovimientosCaja : ComponentBase
{
    /// <summary>
    /// Inline SVG markup strings, passed as the Icon value of MudIcon, MudIconButton and the search
    /// field adornment.
    /// </summary>
    private const string IconTendenciaAlza = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 6l2.29 2.29-4.88 4.88-4-4L2 16.59 3.41 18l6-6 4 4 6.3-6.29L22 12V6z\"/>";
    private const string IconTendenciaBaja = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 18l2.29-2.29-4.88-4.88-4 4L2 7.41 3.41 6l6 6 4-4 6.3 6.29L22 12v6z\"/>";
    private const string IconBalance = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"7\" width=\"3\" x=\"4\" y=\"10\"/><rect height=\"7\" width=\"3\" x=\"10.5\" y=\"10\"/><rect height=\"3\" width=\"20\" x=\"2\" y=\"19\"/><rect height=\"7\" width=\"3\" x=\"17\" y=\"10\"/><polygon points=\"12,1 2,6 2,8 22,8 22,6\"/></g></g>";
    private const string IconBuscar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    private const string IconRecargar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
    private const string IconContraer = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7.41 15.41 12 10.83l4.59 4.58L18 14l-6-6-6 6z\"/>";
    private const string IconExpandir = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7.41 8.59 12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/>";

    /// <summary>
    /// Every movement of the loaded session; the KPI totals and the dropdown counts read this list,
    /// so they ignore both the type filter and the search text.
    /// </summary>
    private List<MovimientoFinanciero> MovimientosListado = new();
    /// <summary>
    /// What the table shows: MovimientosListado narrowed by ApplyFilter. It is replaced rather than
    /// edited, so it must be rebuilt after any change to the source list or to the filter fields.
    /// </summary>
    private List<MovimientoFinanciero> FilteredMovimientos = new();
    private string _searchString = string.Empty;
    private string _filtroTipo = "TODOS";
    /// <summary>
    /// Starts true so the very first render, made while OnInitializedAsync is still awaiting,
    /// already shows the table in its loading state.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Bound to the MudCollapse around the KPI banner and flipped by the toggle button in the
    /// filter bar.
    /// </summary>
    private bool _kpiBannerExpandido = true;

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private ICajaRepository CajaRepository { get; set; } = default!;
    [Inject] private IFinanzasCrudService FinanzasCrudService { get; set; } = default!;

    /// <summary>
    /// The first load goes through the same method as the reload button.
    /// </summary>
    protected override async Task OnInitializedAsync() => await ReloadDataAsync();

    /// <summary>
    /// Loads movements for the active session or, failing that, for the latest session by
    /// FechaApertura, then rebuilds the filtered list. When neither session exists,
    /// MovimientosListado keeps whatever it held before, which on first load is the empty initial
    /// list. If a repository or service call throws, the method leaves before ApplyFilter runs and
    /// before _loading is reset.
    /// </summary>
    private async Task ReloadDataAsync()
    {
        // Set before the awaits so the render Blazor makes while a handler or OnInitializedAsync
        // is still pending shows the loading indicator.
        _loading = true;
        
        // 1. Intentar obtener la sesión de caja activa actual
        var sesionActual = await CajaRepository.ObtenerSesionActivaAsync();
        if (sesionActual != null)
        {
            MovimientosListado = await FinanzasCrudService.GetMovimientosBySesionAsync(sesionActual.IdSesion);
        }
        else
        {
            // 2. Si no hay sesión activa, consultar la última sesión abierta
            var ultimaSesion = (await CajaRepository.ObtenerSesionesAsync(new ZenvaRa.Caja.Shared.DTOs.FiltroCajaDto()))
                                .OrderByDescending(s => s.FechaApertura)
                                .FirstOrDefault();

            // Sessions are ordered on the client and the newest FechaApertura wins; an empty
            // result leaves the list unchanged.
            if (ultimaSesion != null)
            {
                MovimientosListado = await FinanzasCrudService.GetMovimientosBySesionAsync(ultimaSesion.IdSesion);
            }
        }
        
        // The filtered list must be rebuilt here, otherwise the table keeps showing rows from the
        // previous load.
        ApplyFilter();
        _loading = false;
    }

    /// <summary>
    /// Handler for the dropdown's ValueChanged; it stores the choice and reapplies the filter at
    /// once, and the EventCallback then re-renders the page.
    /// </summary>
    private void SetFiltroTipo(string tipo)
    {
        _filtroTipo = tipo;
        ApplyFilter();
    }

    /// <summary>
    /// Handler for the search field's ValueChanged; with Immediate set it fires as the user types,
    /// so the filter reruns on each change.
    /// </summary>
    private void OnSearchChanged(string text)
    {
        _searchString = text;
        ApplyFilter();
    }

    /// <summary>
    /// Builds FilteredMovimientos from MovimientosListado in two optional steps, type first and
    /// text second, and materialises it with ToList so the table receives a fixed list.
    /// </summary>
    private void ApplyFilter()
    {
        var query = MovimientosListado.AsEnumerable();
        
        if (_filtroTipo != "TODOS")
        {
            query = query.Where(m => m.TipoMovimiento == _filtroTipo);
        }

        // Empty or whitespace-only text skips the text step, so "   " shows every row of the
        // chosen type.
        if (!string.IsNullOrWhiteSpace(_searchString))
        {
            // A row matches when the text occurs in Descripcion or ModuloOrigen ignoring case, or
            // in the ToString() of ReferenciaId; null descriptions are skipped rather than
            // matched. Example: "12" matches a ReferenciaId of 1204 or 312, but not 102.
            query = query.Where(m => (m.Descripcion != null && m.Descripcion.Contains(_searchString, StringComparison.OrdinalIgnoreCase)) ||
                                     m.ModuloOrigen.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ||
                                     m.ReferenciaId.ToString().Contains(_searchString));
        }
        
        FilteredMovimientos = query.ToList();
    }

    /// <summary>
    /// Renders the whole page on every render, so the totals below are recomputed each time from
    /// the full list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var totalIngresos = MovimientosListado.Where(m => m.TipoMovimiento == "INGRESO").Sum(m => m.MontoTotal);
        var totalEgresos = MovimientosListado.Where(m => m.TipoMovimiento == "EGRESO").Sum(m => m.MontoTotal);
        var balance = totalIngresos - totalEgresos;

        // Sequence numbers are literals rising through the method so Blazor's diff can match
        // frames between renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-screen-layout");

        // Banner de indicadores
        builder.OpenComponent<MudCollapse>(2);
        // Collapsing only hides the banner; its three totals are still computed above.
        builder.AddComponentParameter(3, "Expanded", _kpiBannerExpandido);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(banner =>
        {
            banner.OpenElement(5, "div");
            banner.AddAttribute(6, "class", "v2-kpi-banner mb-1");

            // Each helper call sits in its own region so the helpers can restart their numbering
            // at 0 without clashing with these frames.
            banner.OpenRegion(7);
            BuildKpiCard(banner, "TOTAL INGRESOS (LIBRO MAYOR)", totalIngresos.ToBaseCurrencyFormat(), "app-text-bold color-success",
                IconTendenciaAlza, "color: #10b981; background: rgba(16, 185, 129, 0.12);");
            banner.CloseRegion();

            banner.OpenRegion(8);
            BuildKpiCard(banner, "TOTAL EGRESOS (LIBRO MAYOR)", totalEgresos.ToBaseCurrencyFormat(), "app-text-bold color-error",
                IconTendenciaBaja, "color: #ef4444; background: rgba(239, 68, 68, 0.12);");
            banner.CloseRegion();

            banner.OpenRegion(9);
            // A null style leaves the balance card's icon without the inline colours the other two
            // cards use.
            BuildKpiCard(banner, "BALANCE / FLUJO NETO", balance.ToBaseCurrencyFormat(), "app-text-bold color-primary",
                IconBalance, null);
            banner.CloseRegion();

            banner.CloseElement();
        }));
        builder.CloseComponent();

        // Barra de filtros
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "app-card-container pa-2 mb-1");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "app-filter-bar");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "app-filter-bar-left");
        builder.OpenComponent<AppDropdownFilter<string>>(16);
        builder.AddComponentParameter(17, "FilterLabel", "Listar:");
        builder.AddComponentParameter(18, "Value", _filtroTipo);
        // ValueChanged routes the dropdown choice through SetFiltroTipo, which reapplies the
        // filter.
        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, SetFiltroTipo));
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(opciones =>
        {
            opciones.OpenRegion(21);
            BuildFiltroOpcion(opciones, "TODOS", "Todos", MovimientosListado.Count);
            opciones.CloseRegion();

            opciones.OpenRegion(22);
            BuildFiltroOpcion(opciones, "INGRESO", "Ingresos", MovimientosListado.Count(m => m.TipoMovimiento == "INGRESO"));
            opciones.CloseRegion();

            opciones.OpenRegion(23);
            BuildFiltroOpcion(opciones, "EGRESO", "Egresos", MovimientosListado.Count(m => m.TipoMovimiento == "EGRESO"));
            opciones.CloseRegion();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "app-filter-bar-right");

        builder.OpenComponent<MudTextField<string>>(26);
        builder.AddComponentParameter(27, "Placeholder", "Buscar por descripción o módulo...");
        builder.AddComponentParameter(28, "Margin", Margin.Dense);
        builder.AddComponentParameter(29, "Variant", Variant.Outlined);
        builder.AddComponentParameter(30, "Value", _searchString);
        builder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearchChanged));
        // Immediate makes MudTextField raise ValueChanged as the user types rather than when the
        // field loses focus.
        builder.AddComponentParameter(32, "Immediate", true);
        builder.AddComponentParameter(33, "Adornment", Adornment.Start);
        builder.AddComponentParameter(34, "AdornmentIcon", IconBuscar);
        builder.AddComponentParameter(35, "Class", "app-search-input");
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(36);
        builder.AddComponentParameter(37, "Icon", IconRecargar);
        builder.AddComponentParameter(38, "Color", Color.Default);
        builder.AddComponentParameter(39, "Size", Size.Small);
        builder.AddComponentParameter(40, "Title", "Recargar lista");
        // Reloading resets neither the search text nor the type choice; ReloadDataAsync reapplies
        // both to the new rows, and Blazor re-renders when the returned task completes.
        builder.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadDataAsync));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(42);
        builder.AddComponentParameter(43, "Icon", _kpiBannerExpandido ? IconContraer : IconExpandir);
        builder.AddComponentParameter(44, "Color", Color.Primary);
        builder.AddComponentParameter(45, "Size", Size.Small);
        builder.AddComponentParameter(46, "Title", _kpiBannerExpandido ? "Contraer resumen KPI" : "Expandir resumen KPI");
        // Only flips the flag; the EventCallback's re-render then passes the new value to
        // MudCollapse and swaps this button's icon and title.
        builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            _kpiBannerExpandido = !_kpiBannerExpandido;
        }));
        builder.CloseComponent();

        // Closes, in order, the right-hand div, the filter bar and the card container opened
        // above.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Tabla de movimientos
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "compra-table-container flex-grow-1");
        builder.OpenComponent<MudTable<MovimientoFinanciero>>(50);
        // The table reads the filtered list, so its empty message appears when the filter matches
        // nothing as well as when nothing was loaded.
        builder.AddComponentParameter(51, "Items", FilteredMovimientos);
        builder.AddComponentParameter(52, "Dense", true);
        builder.AddComponentParameter(53, "Hover", true);
        builder.AddComponentParameter(54, "Striped", true);
        builder.AddComponentParameter(55, "Elevation", 0);
        builder.AddComponentParameter(56, "FixedHeader", true);
        builder.AddComponentParameter(57, "Height", "100%");
        // Shows MudTable's loading state while ReloadDataAsync is running.
        builder.AddComponentParameter(58, "Loading", _loading);
        builder.AddComponentParameter(59, "Class", "v2-table-header");

        builder.AddAttribute(60, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenRegion(61);
            // The seven widths add up to 100%: 14+10+14+28+12+10+12.
            BuildEncabezado(header, "width: 14%;", "Fecha / Hora");
            header.CloseRegion();

            header.OpenRegion(62);
            BuildEncabezado(header, "width: 10%;", "Tipo");
            header.CloseRegion();

            header.OpenRegion(63);
            BuildEncabezado(header, "width: 14%;", "Módulo Ref.");
            header.CloseRegion();

            header.OpenRegion(64);
            BuildEncabezado(header, "width: 28%;", "Descripción");
            header.CloseRegion();

            header.OpenRegion(65);
            BuildEncabezado(header, "width: 12%;", "Monto Total");
            header.CloseRegion();

            header.OpenRegion(66);
            BuildEncabezado(header, "width: 10%;", "Recibido");
            header.CloseRegion();

            header.OpenRegion(67);
            BuildEncabezado(header, "width: 12%;", "Forma de Pago");
            header.CloseRegion();
        }));

        // Called once per row with its movement; each cell lambda builds the MudTd's child content
        // in a separate builder, so its numbering starts again at 0.
        builder.AddAttribute(68, "RowTemplate", (RenderFragment<MovimientoFinanciero>)(movimiento => row =>
        {
            row.OpenRegion(69);
            // The custom format uses the current culture's date and time separators for "/" and
            // ":".
            BuildCelda(row, "Fecha", cell => cell.AddContent(0, movimiento.Fecha.ToString("dd/MM/yy HH:mm:ss")));
            row.CloseRegion();

            row.OpenRegion(70);
            BuildCelda(row, "Tipo", cell =>
            {
                cell.OpenComponent<MudChip<string>>(0);
                cell.AddComponentParameter(1, "Size", (Size?)Size.Small);
                // Only "INGRESO" gets the success colour; every other tag, not just "EGRESO", is
                // shown in the error colour, and the amount cell below follows the same rule.
                cell.AddComponentParameter(2, "Color", (Color?)(movimiento.TipoMovimiento == "INGRESO" ? Color.Success : Color.Error));
                cell.AddAttribute(3, "ChildContent", (RenderFragment)(chip => chip.AddContent(4, movimiento.TipoMovimiento)));
                cell.CloseComponent();
            });
            row.CloseRegion();

            row.OpenRegion(71);
            BuildCelda(row, "Módulo", cell =>
            {
                cell.OpenElement(0, "strong");
                cell.AddAttribute(1, "class", "color-primary");
                cell.AddContent(2, movimiento.ModuloOrigen);
                cell.AddContent(3, " #");
                // Module and reference render as one label, e.g. ModuloOrigen "Ventas" with
                // ReferenciaId 42 gives "Ventas #42".
                cell.AddContent(4, movimiento.ReferenciaId);
                cell.CloseElement();
            });
            row.CloseRegion();

            row.OpenRegion(72);
            BuildCelda(row, "Descripción", cell =>
            {
                cell.OpenElement(0, "span");
                cell.AddContent(1, movimiento.Descripcion ?? "-");
                cell.CloseElement();
            });
            row.CloseRegion();

            row.OpenRegion(73);
            BuildCelda(row, "Monto", cell =>
            {
                cell.OpenComponent<MudText>(0);
                cell.AddComponentParameter(1, "Typo", Typo.body2);
                cell.AddComponentParameter(2, "Class", "app-text-bold " + (movimiento.TipoMovimiento == "INGRESO" ? "color-success" : "color-error"));
                cell.AddAttribute(3, "ChildContent", (RenderFragment)(monto => monto.AddContent(4, movimiento.MontoTotal.ToBaseCurrencyFormat())));
                cell.CloseComponent();
            });
            row.CloseRegion();

            row.OpenRegion(74);
            BuildCelda(row, "Recibido", cell => cell.AddContent(0, movimiento.MontoRecibido.ToBaseCurrencyFormat()));
            row.CloseRegion();

            row.OpenRegion(75);
            BuildCelda(row, "Forma Pago", cell =>
            {
                // With details, each payment form's Nombre is listed, and a detail without
                // FormaPago counts as "Efectivo"; e.g. one null and one named "Tarjeta" give
                // "Efectivo, Tarjeta". Without details the cell shows a muted "Efectivo".
                if (movimiento.Detalles.Any())
                {
                    cell.AddContent(0, string.Join(", ", movimiento.Detalles.Select(d => d.FormaPago?.Nombre ?? "Efectivo")));
                    return;
                }
                // A sequence number distinct from the text branch lets the diff tell the two kinds
                // of content apart when a row switches branch.
                cell.AddMarkupContent(1, "<span class=\"u-text-muted\">Efectivo</span>");
            });
            row.CloseRegion();
        }));

        // Shown by MudTable when FilteredMovimientos is empty, whether from no loaded data or from
        // a filter that matches nothing.
        builder.AddAttribute(76, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenComponent<MudText>(77);
            empty.AddComponentParameter(78, "Typo", Typo.body2);
            empty.AddComponentParameter(79, "Align", Align.Center);
            empty.AddComponentParameter(80, "Class", "pa-6 u-text-muted");
            empty.AddAttribute(81, "ChildContent", (RenderFragment)(text => text.AddContent(82, "No se encontraron movimientos financieros registrados.")));
            empty.CloseComponent();
        }));

        builder.AddAttribute(83, "PagerContent", (RenderFragment)(pager =>
        {
            pager.OpenComponent<AppTablePager>(84);
            pager.CloseComponent();
        }));

        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Emits one KPI card: a muted caption over the value styled by valorClass, beside an icon box.
    /// The style attribute is added only when iconStyle is given.
    /// </summary>
    private static void BuildKpiCard(RenderTreeBuilder builder, string titulo, string valor, string valorClass, string icon, string? iconStyle)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "v2-kpi-card");

        builder.OpenElement(2, "div");
        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, "Typo", Typo.caption);
        builder.AddComponentParameter(5, "Class", "u-text-muted d-block");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, titulo)));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(8);
        builder.AddComponentParameter(9, "Typo", Typo.h6);
        builder.AddComponentParameter(10, "Class", valorClass);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, valor)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "v2-kpi-icon");
        if (iconStyle != null)
        {
            builder.AddAttribute(15, "style", iconStyle);
        }
        builder.OpenComponent<MudIcon>(16);
        builder.AddComponentParameter(17, "Icon", icon);
        builder.AddComponentParameter(18, "Size", Size.Small);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Emits one dropdown option whose value is valor and whose text reads like "Ingresos (5)".
    /// </summary>
    private static void BuildFiltroOpcion(RenderTreeBuilder builder, string valor, string etiqueta, int cantidad)
    {
        builder.OpenComponent<MudSelectItem<string>>(0);
        builder.AddComponentParameter(1, "Value", valor);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
        {
            text.AddContent(3, etiqueta + " (");
            text.AddContent(4, cantidad);
            text.AddContent(5, ")");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one MudTh header whose inline style is used here for the column width.
    /// </summary>
    private static void BuildEncabezado(RenderTreeBuilder builder, string style, string texto)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddComponentParameter(1, "Style", style);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(3, texto)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps a cell's content in a MudTd and passes dataLabel as its DataLabel, one call per column
    /// in the row template.
    /// </summary>
    private static void BuildCelda(RenderTreeBuilder builder, string dataLabel, RenderFragment contenido)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", dataLabel);
        builder.AddAttribute(2, "ChildContent", contenido);
        builder.CloseComponent();
    }
}
