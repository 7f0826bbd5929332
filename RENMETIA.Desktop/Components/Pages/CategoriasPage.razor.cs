/*
 * Runs the category management screen, with its whole markup built by hand in BuildRenderTree
 * instead of Razor markup. OnInitializedAsync calls CargarDatosAsync, which fills _categorias from
 * the catalog service and then calls Filtrar. Filtrar uses the state and search fields to produce
 * _categoriasFiltradas, which is the list the table renders. The KPI cards and the select counts
 * always read the full _categorias list, so they ignore the active filters. Create, edit and
 * delete go through MudBlazor dialogs, and after any change that succeeds the page reloads
 * everything through CargarDatosAsync.
 */
using RENMETIA.Logic.Entities.Catalogo;
using RENMETIA.Logic.Services.Catalogo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace RENMETIA.Desktop.Components.Pages;

[Route("/categorias")]
public class CategoriasPage : ComponentBase
{
    /// <summary>
    /// The injected properties are assigned by the container before any lifecycle method runs; the
    /// null! initializer only silences nullable warnings.
    /// </summary>
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ICatalogoCrudService CatalogoService { get; set; } = null!;

    /// <summary>
    /// Holds every category the service returned, active and inactive; it is replaced whole on each
    /// reload and never filtered in place.
    /// </summary>
    private List<Categoria> _categorias = [];
    /// <summary>
    /// Holds the rows the table shows. Only Filtrar writes it, so any change to _categorias,
    /// _filtroEstado or _busqueda must be followed by a Filtrar call to show up.
    /// </summary>
    private List<Categoria> _categoriasFiltradas = [];
    /// <summary>
    /// Updated on every keystroke through ValueChanged, but filtering runs only when the debounce
    /// callback calls Filtrar.
    /// </summary>
    private string _busqueda = string.Empty;
    /// <summary>
    /// null means no state filter ("Todas"); true or false keeps only categories whose Estado
    /// matches.
    /// </summary>
    private bool? _filtroEstado = null;

    /// <summary>
    /// Starts as true, so the first render before the load finishes shows the spinner rather than
    /// the "No se encontraron categorías" message.
    /// </summary>
    private bool _cargando = true;
    /// <summary>
    /// Drives both the MudCollapse around the KPI banner and the icon and tooltip of the toggle
    /// button.
    /// </summary>
    private bool _kpiExpandido = true;

    /// <summary>
    /// Sequence numbers must stay the same for a given call site across renders so the diff can
    /// match frames. Each RenderFragment lambda is rendered into its own builder and starts again
    /// from 0, and the local helpers open a region so their internal numbers can repeat for each
    /// call.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // These constants hold inline SVG markup that MudBlazor icon parameters take as content;
        // they are local constants so every lambda below can capture them.
        const string iconoCategoria = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2l-5.5 9h11z\"/><circle cx=\"17.5\" cy=\"17.5\" r=\"4.5\"/><path d=\"M3 13.5h8v8H3z\"/>";
        const string iconoActivo = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
        const string iconoProductos = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 2H4c-1 0-2 .9-2 2v3.01c0 .72.43 1.34 1 1.69V20c0 1.1 1.1 2 2 2h14c.9 0 2-.9 2-2V8.7c.57-.35 1-.97 1-1.69V4c0-1.1-1-2-2-2zm-5 12H9v-2h6v2zm5-7H4V4l16-.02V7z\"/>";
        const string iconoBuscar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
        const string iconoNuevo = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        const string iconoCatalogo = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20,2H4C3,2,2,2.9,2,4v3.01C2,7.73,2.43,8.35,3,8.7V20c0,1.1,1.1,2,2,2h14c0.9,0,2-0.9,2-2V8.7c0.57-0.35,1-0.97,1-1.69V4 C22,2.9,21,2,20,2z M15,14H9v-2h6V14z M20,7H4V4h16V7z\"/></g>";
        const string iconoRecargar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
        const string iconoContraer = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7.41 15.41 12 10.83l4.59 4.58L18 14l-6-6-6 6z\"/>";
        const string iconoExpandir = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7.41 8.59 12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/>";
        const string iconoCarpeta = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2h-8l-2-2z\"/>";
        const string iconoEditar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        const string iconoEliminar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        // The fixed height (viewport minus 75px) gives the table container a bounded box, so the
        // table's Height of 100% and its fixed header work inside it.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-2");
        builder.AddAttribute(2, "style", "height: calc(100vh - 75px);");

        // ===== RESUMEN =====
        builder.OpenComponent<MudCollapse>(3);
        // Passed one way; only the toggle button's handler changes _kpiExpandido.
        builder.AddComponentParameter(4, "Expanded", _kpiExpandido);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(kpi =>
        {
            kpi.OpenElement(0, "div");
            kpi.AddAttribute(1, "class", "v2-kpi-banner mb-1");
            // Regions 2, 3 and 4 give each card its own sequence space, because RenderKpiCard
            // reuses the same internal numbers.
            RenderKpiCard(kpi, 2, "TOTAL CATEGORÍAS", _categorias.Count, "app-text-bold", iconoCategoria, null);
            RenderKpiCard(kpi, 3, "CATEGORÍAS ACTIVAS", _categorias.Count(c => c.Estado), "app-text-bold color-success", iconoActivo,
                "color: #10b981; background: rgba(16, 185, 129, 0.12);");
            // A category whose Productos is null counts as 0, so counts of 3, null and 2 give 5.
            // The total covers only what the service loaded into Productos.
            RenderKpiCard(kpi, 4, "PRODUCTOS VINCULADOS", _categorias.Sum(c => c.Productos?.Count ?? 0), "app-text-bold color-primary", iconoProductos,
                "color: #6366f1; background: rgba(99, 102, 241, 0.12);");
            kpi.CloseElement();
        }));
        builder.CloseComponent();

        // ===== FILTROS =====
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "app-card-container pa-2 mb-1");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "app-filter-bar");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "app-filter-bar-left");
        builder.OpenComponent<MudSelect<bool?>>(12);
        // Value is passed one way; the ValueChanged callback below stores the new value and
        // refilters, and because the callback has this as receiver the page re-renders afterwards.
        builder.AddComponentParameter(13, "Value", _filtroEstado);
        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<bool?>(this, OnFiltroEstadoChanged));
        builder.AddComponentParameter(15, "Variant", Variant.Outlined);
        builder.AddComponentParameter(16, "Margin", Margin.Dense);
        builder.AddComponentParameter(17, "Dense", true);
        builder.AddComponentParameter(18, "Class", "app-filter-input");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(opciones =>
        {
            opciones.OpenComponent<MudSelectItem<bool?>>(0);
            // The null value stands for "all". The counts in these labels come from _categorias,
            // so typing a search does not change them.
            opciones.AddComponentParameter(1, "Value", null);
            opciones.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, $"Todas ({_categorias.Count})")));
            opciones.CloseComponent();

            opciones.OpenComponent<MudSelectItem<bool?>>(3);
            opciones.AddComponentParameter(4, "Value", (bool?)true);
            opciones.AddAttribute(5, "ChildContent", (RenderFragment)(t => t.AddContent(0, $"Activas ({_categorias.Count(c => c.Estado)})")));
            opciones.CloseComponent();

            opciones.OpenComponent<MudSelectItem<bool?>>(6);
            opciones.AddComponentParameter(7, "Value", (bool?)false);
            opciones.AddAttribute(8, "ChildContent", (RenderFragment)(t => t.AddContent(0, $"Inactivas ({_categorias.Count(c => !c.Estado)})")));
            opciones.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "app-filter-bar-right");

        builder.OpenComponent<MudTextField<string>>(22);
        builder.AddComponentParameter(23, "Placeholder", "Buscar por nombre o descripción...");
        // Immediate pushes every keystroke to ValueChanged, which only stores _busqueda. After 200
        // ms without typing, OnDebounceIntervalElapsed calls Filtrar, which ignores the string
        // argument and reads _busqueda, so it depends on ValueChanged having already run.
        builder.AddComponentParameter(24, "Immediate", true);
        builder.AddComponentParameter(25, "DebounceInterval", 200d);
        builder.AddComponentParameter(26, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, Filtrar));
        builder.AddComponentParameter(27, "Adornment", Adornment.Start);
        builder.AddComponentParameter(28, "AdornmentIcon", iconoBuscar);
        builder.AddComponentParameter(29, "Variant", Variant.Outlined);
        builder.AddComponentParameter(30, "Margin", Margin.Dense);
        builder.AddComponentParameter(31, "Clearable", true);
        builder.AddComponentParameter(32, "Class", "app-search-input");
        builder.AddComponentParameter(33, "Value", _busqueda);
        // Only stores the text; filtering here would run on every key and skip the debounce.
        builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _busqueda = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(35);
        builder.AddComponentParameter(36, "Variant", Variant.Filled);
        builder.AddComponentParameter(37, "Color", Color.Primary);
        builder.AddComponentParameter(38, "StartIcon", iconoNuevo);
        builder.AddComponentParameter(39, "Size", Size.Small);
        builder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NuevaCategoria));
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Nueva Categoría")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(42);
        builder.AddComponentParameter(43, "Variant", Variant.Outlined);
        builder.AddComponentParameter(44, "Color", Color.Secondary);
        builder.AddComponentParameter(45, "StartIcon", iconoCatalogo);
        builder.AddComponentParameter(46, "Size", Size.Small);
        // A plain lambda; navigation leaves this page, so no data is reloaded.
        builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/catalogo")));
        builder.AddAttribute(48, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Ver Catálogo")));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(49);
        builder.AddComponentParameter(50, "Icon", iconoRecargar);
        builder.AddComponentParameter(51, "Color", Color.Default);
        builder.AddComponentParameter(52, "Size", Size.Small);
        builder.AddComponentParameter(53, "Title", "Recargar datos");
        // Uses the same loader as the first load, so a manual refresh also reapplies the current
        // state filter and search.
        builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CargarDatosAsync));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(55);
        builder.AddComponentParameter(56, "Icon", _kpiExpandido ? iconoContraer : iconoExpandir);
        builder.AddComponentParameter(57, "Color", Color.Primary);
        builder.AddComponentParameter(58, "Size", Size.Small);
        builder.AddComponentParameter(59, "Title", _kpiExpandido ? "Contraer resumen" : "Expandir resumen");
        // Flipping the flag is enough: the EventCallback re-renders the page, which updates the
        // collapse, the icon and the title together.
        builder.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _kpiExpandido = !_kpiExpandido; }));
        builder.CloseComponent();

        // Closes, in order, the right-hand bar, the filter bar and the card container opened
        // above.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // ===== TABLA =====
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "app-table-container");

        // Three exclusive states: spinner while loading, an empty message when no rows pass the
        // filters (or nothing exists), otherwise the table.
        if (_cargando)
        {
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "pa-8 d-flex justify-center align-center gap-3");
            builder.OpenComponent<MudProgressCircular>(65);
            builder.AddComponentParameter(66, "Color", Color.Primary);
            builder.AddComponentParameter(67, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(68);
            builder.AddComponentParameter(69, "Typo", Typo.body1);
            builder.AddComponentParameter(70, "Class", "u-text-muted");
            builder.AddAttribute(71, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Cargando categorías...")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!_categoriasFiltradas.Any())
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "pa-12 text-center");
            builder.OpenComponent<MudIcon>(74);
            builder.AddComponentParameter(75, "Icon", iconoCategoria);
            builder.AddComponentParameter(76, "Class", "bradanex-empty-icon");
            builder.CloseComponent();
            builder.OpenComponent<MudText>(77);
            builder.AddComponentParameter(78, "Typo", Typo.h6);
            builder.AddComponentParameter(79, "Class", "mt-2 u-text-muted");
            builder.AddAttribute(80, "ChildContent", (RenderFragment)(t => t.AddContent(0, "No se encontraron categorías")));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(81);
            builder.AddComponentParameter(82, "Typo", Typo.body2);
            builder.AddComponentParameter(83, "Class", "u-text-muted");
            builder.AddAttribute(84, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Cree una nueva categoría para organizar y calcular márgenes en sus productos.")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<MudTable<Categoria>>(85);
            // MudTable receives the already filtered and sorted list and does its own paging over
            // it, so page counts follow the filters.
            builder.AddComponentParameter(86, "Items", _categoriasFiltradas);
            builder.AddComponentParameter(87, "Hover", true);
            builder.AddComponentParameter(88, "Dense", true);
            builder.AddComponentParameter(89, "Striped", true);
            builder.AddComponentParameter(90, "Elevation", 0);
            builder.AddComponentParameter(91, "FixedHeader", true);
            // A height of 100% with FixedHeader keeps the header visible while rows scroll inside
            // the container.
            builder.AddComponentParameter(92, "Height", "100%");
            builder.AddComponentParameter(93, "Class", "v2-table-header w-100");
            builder.AddComponentParameter(94, "HeaderContent", (RenderFragment)(cabecera =>
            {
                // Each header gets its own region index so RenderEncabezado can reuse sequence
                // numbers. A null class means the MudTh gets no Class parameter at all.
                RenderEncabezado(cabecera, 0, "Nombre de Categoría", null);
                RenderEncabezado(cabecera, 1, "Margen Sugerido", "text-center bradanex-w-130");
                RenderEncabezado(cabecera, 2, "Descripción", null);
                RenderEncabezado(cabecera, 3, "Productos", "text-center bradanex-w-130");
                RenderEncabezado(cabecera, 4, "Estado", "bradanex-w-90 text-center");
                RenderEncabezado(cabecera, 5, "Fecha", "bradanex-w-110 text-center");
                RenderEncabezado(cabecera, 6, "Acciones", "bradanex-w-110 text-center");
            }));
            // Invoked once per row with that row's Categoria; every closure below captures cat, so
            // each row's buttons act on their own entity.
            builder.AddComponentParameter(95, "RowTemplate", (RenderFragment<Categoria>)(cat => fila =>
            {
                // Nombre
                fila.OpenComponent<MudTd>(0);
                fila.AddComponentParameter(1, "DataLabel", "Nombre");
                fila.AddAttribute(2, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.OpenElement(0, "div");
                    celda.AddAttribute(1, "class", "d-flex align-center gap-2");
                    celda.OpenComponent<MudIcon>(2);
                    celda.AddComponentParameter(3, "Icon", iconoCarpeta);
                    celda.AddComponentParameter(4, "Size", Size.Small);
                    celda.AddComponentParameter(5, "Color", Color.Primary);
                    celda.CloseComponent();
                    celda.OpenElement(6, "span");
                    celda.AddAttribute(7, "class", "app-text-bold");
                    celda.AddContent(8, cat.Nombre);
                    celda.CloseElement();
                    celda.CloseElement();
                }));
                fila.CloseComponent();

                // Margen sugerido
                fila.OpenComponent<MudTd>(3);
                fila.AddComponentParameter(4, "DataLabel", "Margen Sugerido");
                fila.AddComponentParameter(5, "Class", "text-center");
                fila.AddAttribute(6, "ChildContent", (RenderFragment)(celda =>
                {
                    // MargenSugerido is treated as a fraction: 0.255 becomes 25.5 and shows as
                    // "25.5%". N1 follows the current culture, so the decimal and group separators
                    // can differ, for example "25,5%".
                    if (cat.MargenSugerido.HasValue)
                    {
                        celda.OpenComponent<MudChip<string>>(0);
                        celda.AddComponentParameter(1, "Size", Size.Small);
                        celda.AddComponentParameter(2, "Color", Color.Primary);
                        celda.AddComponentParameter(3, "Variant", Variant.Outlined);
                        celda.AddComponentParameter(4, "Class", "ma-0");
                        celda.AddAttribute(5, "ChildContent", (RenderFragment)(t =>
                            t.AddContent(0, (cat.MargenSugerido.Value * 100m).ToString("N1") + "%")));
                        celda.CloseComponent();
                    }
                    else
                    {
                        // Static markup with no user data, so it is added as raw markup instead of
                        // an element.
                        celda.AddMarkupContent(6, "<span class=\"u-text-muted\">—</span>");
                    }
                }));
                fila.CloseComponent();

                // Descripción
                fila.OpenComponent<MudTd>(7);
                fila.AddComponentParameter(8, "DataLabel", "Descripción");
                fila.AddAttribute(9, "ChildContent", (RenderFragment)(celda =>
                {
                    // A null, empty or whitespace-only description gets the italic placeholder.
                    if (!string.IsNullOrWhiteSpace(cat.Descripcion))
                    {
                        celda.OpenElement(0, "span");
                        celda.AddContent(1, cat.Descripcion);
                        celda.CloseElement();
                    }
                    else
                    {
                        celda.AddMarkupContent(2, "<span class=\"u-text-muted fst-italic\">Sin descripción</span>");
                    }
                }));
                fila.CloseComponent();

                // Productos
                fila.OpenComponent<MudTd>(10);
                fila.AddComponentParameter(11, "DataLabel", "Productos");
                fila.AddComponentParameter(12, "Class", "text-center");
                fila.AddAttribute(13, "ChildContent", (RenderFragment)(celda =>
                {
                    // Null Productos counts as 0. The label is singular only for exactly 1 ("1
                    // producto"); 0 and 2 give "0 productos" and "2 productos", and the chip uses
                    // the Info color only when the count is above zero.
                    int totalProds = cat.Productos?.Count ?? 0;
                    celda.OpenComponent<MudChip<string>>(0);
                    celda.AddComponentParameter(1, "Size", Size.Small);
                    celda.AddComponentParameter(2, "Color", totalProds > 0 ? Color.Info : Color.Default);
                    celda.AddComponentParameter(3, "Variant", Variant.Text);
                    celda.AddComponentParameter(4, "Class", "ma-0");
                    celda.AddAttribute(5, "ChildContent", (RenderFragment)(t =>
                        t.AddContent(0, $"{totalProds} {(totalProds == 1 ? "producto" : "productos")}")));
                    celda.CloseComponent();
                }));
                fila.CloseComponent();

                // Estado
                fila.OpenComponent<MudTd>(14);
                fila.AddComponentParameter(15, "DataLabel", "Estado");
                fila.AddComponentParameter(16, "Class", "text-center");
                fila.AddAttribute(17, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.OpenComponent<MudChip<string>>(0);
                    celda.AddComponentParameter(1, "Size", Size.Small);
                    celda.AddComponentParameter(2, "Color", cat.Estado ? Color.Success : Color.Default);
                    celda.AddComponentParameter(3, "Variant", Variant.Filled);
                    celda.AddComponentParameter(4, "Class", "ma-0");
                    celda.AddAttribute(5, "ChildContent", (RenderFragment)(t => t.AddContent(0, cat.Estado ? "Activa" : "Inactiva")));
                    celda.CloseComponent();
                }));
                fila.CloseComponent();

                // Fecha
                fila.OpenComponent<MudTd>(18);
                fila.AddComponentParameter(19, "DataLabel", "Fecha");
                fila.AddComponentParameter(20, "Class", "text-center");
                fila.AddAttribute(21, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.OpenElement(0, "span");
                    celda.AddAttribute(1, "class", "bradanex-caption");
                    // In a custom format the "/" is replaced by the current culture's date
                    // separator, so the output may not use slashes under every culture.
                    celda.AddContent(2, cat.FechaRegistro.ToString("dd/MM/yyyy"));
                    celda.CloseElement();
                }));
                fila.CloseComponent();

                // Acciones
                fila.OpenComponent<MudTd>(22);
                fila.AddComponentParameter(23, "DataLabel", "Acciones");
                fila.AddComponentParameter(24, "Class", "text-center");
                fila.AddAttribute(25, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.OpenComponent<MudStack>(0);
                    celda.AddComponentParameter(1, "Row", true);
                    celda.AddComponentParameter(2, "Justify", Justify.Center);
                    celda.AddComponentParameter(3, "Spacing", 1);
                    celda.AddAttribute(4, "ChildContent", (RenderFragment)(acciones =>
                    {
                        acciones.OpenComponent<MudIconButton>(0);
                        acciones.AddComponentParameter(1, "Icon", iconoEditar);
                        acciones.AddComponentParameter(2, "Color", Color.Primary);
                        acciones.AddComponentParameter(3, "Size", Size.Small);
                        acciones.AddComponentParameter(4, "Title", "Editar nombre o margen");
                        // Passes the row entity; EditarCategoria copies it before opening the
                        // form.
                        acciones.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditarCategoria(cat)));
                        acciones.CloseComponent();

                        acciones.OpenComponent<MudIconButton>(6);
                        acciones.AddComponentParameter(7, "Icon", iconoEliminar);
                        acciones.AddComponentParameter(8, "Color", Color.Error);
                        acciones.AddComponentParameter(9, "Size", Size.Small);
                        acciones.AddComponentParameter(10, "Title", "Eliminar categoría");
                        // The handler itself checks for assigned products and asks for
                        // confirmation, so the button is always enabled.
                        acciones.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EliminarCategoriaAsync(cat)));
                        acciones.CloseComponent();
                    }));
                    celda.CloseComponent();
                }));
                fila.CloseComponent();
            }));
            builder.AddComponentParameter(96, "PagerContent", (RenderFragment)(pie =>
            {
                pie.OpenComponent<MudTablePager>(0);
                // MudTablePager fills the {first_item}, {last_item} and {all_items} placeholders;
                // the page sizes offered are 25, 50 and 100.
                pie.AddComponentParameter(1, "PageSizeOptions", new[] { 25, 50, 100 });
                pie.AddComponentParameter(2, "RowsPerPageString", "Filas:");
                pie.AddComponentParameter(3, "InfoFormat", "{first_item}-{last_item} de {all_items}");
                pie.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // Closes the table container and then the outer page div.
        builder.CloseElement();
        builder.CloseElement();

        // Static local function, so it captures nothing and gets every value through its
        // parameters. The region lets its fixed sequence numbers 0–16 repeat for each card. A null
        // estiloIcono leaves the icon box with its stylesheet look, which is what the total card
        // uses.
        static void RenderKpiCard(RenderTreeBuilder b, int region, string titulo, int valor, string claseValor, string icono, string? estiloIcono)
        {
            b.OpenRegion(region);
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "v2-kpi-card");
            b.OpenElement(2, "div");
            b.OpenComponent<MudText>(3);
            b.AddComponentParameter(4, "Typo", Typo.caption);
            b.AddComponentParameter(5, "Class", "u-text-muted d-block");
            b.AddAttribute(6, "ChildContent", (RenderFragment)(t => t.AddContent(0, titulo)));
            b.CloseComponent();
            b.OpenComponent<MudText>(7);
            b.AddComponentParameter(8, "Typo", Typo.h6);
            b.AddComponentParameter(9, "Class", claseValor);
            b.AddAttribute(10, "ChildContent", (RenderFragment)(t => t.AddContent(0, valor)));
            b.CloseComponent();
            b.CloseElement();
            b.OpenElement(11, "div");
            b.AddAttribute(12, "class", "v2-kpi-icon");
            // Leaving out sequence 13 when there is no style is allowed, because numbers only need
            // to stay stable and ascending, not contiguous.
            if (estiloIcono is not null)
            {
                b.AddAttribute(13, "style", estiloIcono);
            }
            b.OpenComponent<MudIcon>(14);
            b.AddComponentParameter(15, "Icon", icono);
            b.AddComponentParameter(16, "Size", Size.Small);
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();
            b.CloseRegion();
        }

        // Renders one MudTh inside its own region so the seven header calls can share the same
        // internal sequence numbers.
        static void RenderEncabezado(RenderTreeBuilder b, int region, string texto, string? clase)
        {
            b.OpenRegion(region);
            b.OpenComponent<MudTh>(0);
            if (clase is not null)
            {
                b.AddComponentParameter(1, "Class", clase);
            }
            b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, texto)));
            b.CloseComponent();
            b.CloseRegion();
        }
    }

    /// <summary>
    /// Loads once when the component is first initialized; later reloads come from the refresh
    /// button and from successful create, edit or delete.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CargarDatosAsync();
    }

    /// <summary>
    /// Sets the loading flag and calls StateHasChanged before the await so the spinner appears at
    /// once. Filtrar renders again while _cargando is still true, and the table appears on the
    /// render that Blazor runs after the calling lifecycle method or event handler finishes. On
    /// failure the old lists stay in place, a snackbar shows the message, and finally always clears
    /// the flag.
    /// </summary>
    private async Task CargarDatosAsync()
    {
        _cargando = true;
        StateHasChanged();

        try
        {
            // soloActivas: false is needed because the state filter and the "Inactivas" option
            // rely on inactive categories being present.
            _categorias = await CatalogoService.ObtenerCategoriasAsync(soloActivas: false);
            Filtrar();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar categorías: {ex.Message}", Severity.Error);
        }
        finally
        {
            _cargando = false;
        }
    }

    /// <summary>
    /// Stores the selection and refilters right away; unlike the search there is no debounce.
    /// </summary>
    private void OnFiltroEstadoChanged(bool? nuevoEstado)
    {
        _filtroEstado = nuevoEstado;
        Filtrar();
    }

    /// <summary>
    /// Applies the state filter first, then a trimmed, case-insensitive substring match on Nombre
    /// or Descripcion, where a null description never matches. For example " Lim " becomes "lim"
    /// and matches "Limpieza". A blank or whitespace-only search skips the text filter entirely.
    /// </summary>
    private void Filtrar()
    {
        IEnumerable<Categoria> query = _categorias.AsEnumerable();

        if (_filtroEstado.HasValue)
        {
            query = query.Where(c => c.Estado == _filtroEstado.Value);
        }

        if (!string.IsNullOrWhiteSpace(_busqueda))
        {
            string term = _busqueda.Trim().ToLowerInvariant();
            query = query.Where(c =>
                c.Nombre.ToLowerInvariant().Contains(term) ||
                (c.Descripcion?.ToLowerInvariant().Contains(term) ?? false)
            );
        }

        // ToList materializes the deferred query once, so the table does not re-run the filters
        // over _categorias each time it enumerates. The sort uses the default string comparer,
        // which follows the current culture.
        _categoriasFiltradas = query.OrderBy(c => c.Nombre).ToList();
        StateHasChanged();
    }

    // ===== ACCIONES =====

    private async Task NuevaCategoria()
    {
        // New categories start active with the current local time; IdCategoria keeps its default
        // value.
        var model = new Categoria
        {
            Estado = true,
            FechaRegistro = DateTime.Now
        };

        await AbrirModalCategoriaAsync(model, "Nueva Categoría");
    }

    private async Task EditarCategoria(Categoria cat)
    {
        // The form works on a copy, so edits made in the modal do not alter the row on screen;
        // cancelling leaves the table unchanged, and saved changes appear only after the reload.
        // Productos is not copied.
        var model = new Categoria
        {
            IdCategoria = cat.IdCategoria,
            Nombre = cat.Nombre,
            Descripcion = cat.Descripcion,
            MargenSugerido = cat.MargenSugerido,
            Estado = cat.Estado,
            FechaRegistro = cat.FechaRegistro
        };

        await AbrirModalCategoriaAsync(model, "Editar Categoría");
    }

    /// <summary>
    /// Opens CategoriaFormModal with the given model and waits for it to close. BackdropClick is
    /// false so a click outside cannot close it by accident. The page reloads only when the result
    /// is not cancelled and its Data is a Categoria.
    /// </summary>
    private async Task AbrirModalCategoriaAsync(Categoria model, string titulo)
    {
        // The fully qualified type names the modal component without a using directive for its
        // namespace.
        var parameters = new DialogParameters<RENMETIA.Desktop.Components.Modals.CategoriaFormModal>
        {
            { x => x.Model, model }
        };

        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
            BackdropClick = false
        };

        var dialog = await DialogService.ShowAsync<RENMETIA.Desktop.Components.Modals.CategoriaFormModal>(titulo, parameters, options);
        var result = await dialog.Result;

        if (result is not null && !result.Canceled && result.Data is Categoria)
        {
            await CargarDatosAsync();
        }
    }

    private async Task EliminarCategoriaAsync(Categoria cat)
    {
        // Validación de negocio: No eliminar categoría si tiene productos asignados
        int productosAsignados = cat.Productos?.Count ?? 0;

        // The check uses the Productos collection loaded with the list, so it reflects the data as
        // of the last reload. Any positive count shows an explanation and returns before the
        // confirmation prompt.
        if (productosAsignados > 0)
        {
            await DialogService.ShowMessageBoxAsync(
                "Categoría con Productos",
                $"La categoría '{cat.Nombre}' tiene {productosAsignados} producto(s) asignado(s).\n\n" +
                "Por seguridad contable no puede eliminarse. Puede cambiar su nombre o desactivarla cambiando su estado a 'Inactiva'.",
                yesText: "Entendido");
            return;
        }

        // Only an explicit true from the message box goes on to deletion; false or null leaves
        // everything unchanged.
        bool? confirm = await DialogService.ShowMessageBoxAsync(
            "Confirmar Eliminación",
            $"¿Está seguro de que desea eliminar la categoría '{cat.Nombre}'? Esta acción no se puede deshacer.",
            yesText: "Sí, Eliminar",
            cancelText: "Cancelar");

        if (confirm == true)
        {
            try
            {
                // A false result is reported as "not found" and no reload happens. Exceptions from
                // the service are caught and shown in a snackbar, so they never reach the UI
                // thread.
                bool eliminado = await CatalogoService.EliminarCategoriaAsync(cat.IdCategoria);
                if (eliminado)
                {
                    Snackbar.Add($"Categoría '{cat.Nombre}' eliminada.", Severity.Success);
                    // Reloads so the table, the KPIs and the select counts all drop the deleted
                    // category.
                    await CargarDatosAsync();
                }
                else
                {
                    Snackbar.Add("No se encontró la categoría a eliminar.", Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add($"No se pudo eliminar la categoría: {ex.Message}", Severity.Error);
            }
        }
    }
}
