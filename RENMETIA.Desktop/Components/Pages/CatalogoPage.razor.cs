/*
 * Renders the product catalog page at /catalogo as a hand-built render tree with three parts: a
 * filter bar, a product table and an inline cost-audit dialog. CargarDatosAsync loads the base
 * currency, the categories and the active products into fields. Filtrar then narrows the full
 * product list by the selected category and the search text, producing the list the table renders.
 * Each row's action buttons either open MudBlazor dialogs for editing, label printing and delete
 * confirmation, or load that product's cost history into fields the inline dialog reads. Creating,
 * editing, importing or deleting a product reloads everything through CargarDatosAsync instead of
 * patching the lists in place.
 */
using RENMETIA.Desktop.Components.Modals;
using RENMETIA.Logic.Entities.Catalogo;
using RENMETIA.Logic.Services.Catalogo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;
namespace RENMETIA.Desktop.Components.Pages;

/// <summary>
/// Página del catálogo de productos.
/// </summary>
[Microsoft.AspNetCore.Components.RouteAttribute("/catalogo")]
public class CatalogoPage : Microsoft.AspNetCore.Components.ComponentBase
{
    #region Dependency Injection
    /// <summary>
    /// The framework assigns the injected services before OnInitializedAsync runs; the default!
    /// initializers only silence nullable warnings.
    /// </summary>
    [Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager Navigation { get; set; } = default!;
    [Microsoft.AspNetCore.Components.InjectAttribute] private ISnackbar Snackbar { get; set; } = default!;
    [Microsoft.AspNetCore.Components.InjectAttribute] private IDialogService DialogService { get; set; } = default!;
    /// <summary>
    /// Supplies the base currency whose code and symbol label the costs on this page and on printed
    /// labels.
    /// </summary>
    [Microsoft.AspNetCore.Components.InjectAttribute] private IConversorMoneda ConversorMoneda { get; set; } = default!;
    [Microsoft.AspNetCore.Components.InjectAttribute] private ICatalogoCrudService CatalogoService { get; set; } = default!;
    #endregion
    #region Campos Privados
    /// <summary>
    /// Starts true so the first render, which happens before OnInitializedAsync finishes loading,
    /// shows the spinner instead of the empty-catalog message.
    /// </summary>
    private bool _cargando = true;
    /// <summary>
    /// Current search text, kept in step by the text field's ValueChanged handler; Filtrar reads
    /// this field rather than the value passed to the debounce callback.
    /// </summary>
    private string _busqueda = string.Empty;
    /// <summary>
    /// Zero means no category filter, matching the "Todas las Categorías" option whose value is 0;
    /// any positive value is compared with Producto.IdCategoria.
    /// </summary>
    private int _categoriaFiltro;

    /// <summary>
    /// Unfiltered result of the last successful load; Filtrar starts from this list, so clearing
    /// the search restores rows without another service call.
    /// </summary>
    private List<Producto> _todosLosProductos = new();
    /// <summary>
    /// The list the table renders; each Filtrar call replaces it as a whole.
    /// </summary>
    private List<Producto> _productosFiltrados = new();
    /// <summary>
    /// Source of the category filter options, rebuilt into the select on every render.
    /// </summary>
    private List<Categoria> _categorias = new();

    // Estado para el modal de auditoría/historial
    private Divisa? _monedaBase;
    /// <summary>
    /// Bound two-way to the MudDialog's Visible parameter; VerHistorialCostos sets it true, and the
    /// close button or VisibleChanged sets it false.
    /// </summary>
    private bool _mostrarHistorialModal;
    /// <summary>
    /// Product whose name heads the audit dialog; it stays null until a history is first opened,
    /// which leaves the heading empty.
    /// </summary>
    private Producto? _productoHistorialSeleccionado;
    /// <summary>
    /// History rows for the selected product, replaced on each open; an empty list makes
    /// RenderHistorial show the no-changes message instead of a table.
    /// </summary>
    private List<HistoricoCostoProducto> _historialCostos = new();
    #endregion
    #region Íconos
    /// <summary>
    /// Raw SVG fragments passed to MudBlazor icon parameters, which accept inline SVG content in
    /// place of icon names.
    /// </summary>
    private const string IconoBuscar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    private const string IconoAgregar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string IconoImportar = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm4 18H6V4h7v5h5v11zM8 15.01l1.41 1.41L11 14.84V19h2v-4.16l1.59 1.59L16 15.01 12.01 11z\"/>";
    private const string IconoCategorias = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2l-5.5 9h11z\"/><circle cx=\"17.5\" cy=\"17.5\" r=\"4.5\"/><path d=\"M3 13.5h8v8H3z\"/>";
    private const string IconoRecargar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
    private const string IconoVacio = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20,2H4C3,2,2,2.9,2,4v3.01C2,7.73,2.43,8.35,3,8.7V20c0,1.1,1.1,2,2,2h14c0.9,0,2-0.9,2-2V8.7c0.57-0.35,1-0.97,1-1.69V4 C22,2.9,21,2,20,2z M15,14H9v-2h6V14z M20,7H4V4h16V7z\"/></g>";
    private const string IconoEditar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string IconoImprimir = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";
    private const string IconoHistorial = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.510 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.28 2.54.72-1.21-3.5-2.08V8H12z\"/>";
    private const string IconoEliminar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    #endregion
    #region Renderizado
    /// <summary>
    /// Builds the whole page by hand. The numeric sequence arguments are fixed constants, not
    /// counters, so Blazor's diffing can match each node across renders. The layout is a
    /// full-height column holding the filter bar, then a table area whose content depends on the
    /// load state, then the audit dialog. The dialog is always in the tree and is only shown or
    /// hidden through its Visible parameter.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-2");
        // Fills the viewport height minus a fixed 75px so the table's fixed header and 100% height
        // have a bounded container to scroll in.
        builder.AddAttribute(2, "style", "height: calc(100vh - 75px);");

        // Barra de filtros y acciones
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "app-card-container pa-2 mb-1");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "app-filter-bar");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "app-filter-bar-left");
        // Category picker. ValueChanged stores the choice in _categoriaFiltro, and
        // SelectedValuesChanged runs Filtrar, which reads that field and not the collection
        // argument.
        builder.OpenComponent<MudSelect<int>>(9);
        builder.AddComponentParameter(10, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<int>>(this, Filtrar));
        builder.AddComponentParameter(11, "Variant", Variant.Outlined);
        builder.AddComponentParameter(12, "Margin", Margin.Dense);
        builder.AddComponentParameter(13, "Dense", true);
        builder.AddComponentParameter(14, "Style", "min-width: 250px;");
        builder.AddComponentParameter(15, "Class", "app-filter-input");
        builder.AddComponentParameter(16, "Value", _categoriaFiltro);
        builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _categoriaFiltro = value; }));
        // The options are a fixed 0 entry followed by one entry per category, valued by
        // IdCategoria; because Filtrar only filters on values above 0, a category id of 0 or less
        // could not be told apart from the all-categories entry.
        builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(select =>
        {
            select.OpenComponent<MudSelectItem<int>>(19);
            select.AddComponentParameter(20, "Value", 0);
            select.AddComponentParameter(21, "ChildContent", (RenderFragment)(item => item.AddContent(22, "Todas las Categorías")));
            select.CloseComponent();

            // Sequence numbers 23 to 26 repeat for every category; Blazor allows this inside loops
            // and matches the items by position.
            foreach (var c in _categorias)
            {
                select.OpenComponent<MudSelectItem<int>>(23);
                select.AddComponentParameter(24, "Value", c.IdCategoria);
                select.AddComponentParameter(25, "ChildContent", (RenderFragment)(item => item.AddContent(26, c.Nombre)));
                select.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "app-filter-bar-right");

        // Search box. Immediate updates the value while the user types, and the 200 ms debounce
        // fires OnDebounceIntervalElapsed, which runs Filtrar once typing pauses. Filtrar ignores
        // the string argument because it reads _busqueda.
        builder.OpenComponent<MudTextField<string>>(29);
        builder.AddComponentParameter(30, "Placeholder", "Buscar por nombre o código...");
        builder.AddComponentParameter(31, "Immediate", true);
        builder.AddComponentParameter(32, "DebounceInterval", 200d);
        builder.AddComponentParameter(33, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, Filtrar));
        builder.AddComponentParameter(34, "Adornment", Adornment.Start);
        builder.AddComponentParameter(35, "AdornmentIcon", IconoBuscar);
        builder.AddComponentParameter(36, "Variant", Variant.Outlined);
        builder.AddComponentParameter(37, "Margin", Margin.Dense);
        // When _busqueda is empty or only whitespace, Filtrar skips the text condition entirely.
        builder.AddComponentParameter(38, "Clearable", true);
        builder.AddComponentParameter(39, "Class", "app-search-input");
        builder.AddComponentParameter(40, "Value", _busqueda);
        builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _busqueda = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(42);
        builder.AddComponentParameter(43, "Variant", Variant.Filled);
        builder.AddComponentParameter(44, "Color", Color.Primary);
        builder.AddComponentParameter(45, "StartIcon", IconoAgregar);
        builder.AddComponentParameter(46, "Size", Size.Small);
        // Opens the blank product form; see NuevoProducto for when the page reloads.
        builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NuevoProducto));
        builder.AddComponentParameter(48, "ChildContent", (RenderFragment)(b => b.AddContent(49, "Nuevo Producto")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(50);
        builder.AddComponentParameter(51, "Variant", Variant.Outlined);
        builder.AddComponentParameter(52, "Color", Color.Success);
        builder.AddComponentParameter(53, "StartIcon", IconoImportar);
        builder.AddComponentParameter(54, "Size", Size.Small);
        builder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirImportarExcel));
        builder.AddComponentParameter(56, "ChildContent", (RenderFragment)(b => b.AddContent(57, "Importar Excel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(58);
        builder.AddComponentParameter(59, "Variant", Variant.Outlined);
        builder.AddComponentParameter(60, "Color", Color.Info);
        builder.AddComponentParameter(61, "StartIcon", IconoCategorias);
        builder.AddComponentParameter(62, "Size", Size.Small);
        // Navigates to the categories route rather than opening a dialog.
        builder.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/categorias")));
        builder.AddComponentParameter(64, "ChildContent", (RenderFragment)(b => b.AddContent(65, "Categorías")));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(66);
        builder.AddComponentParameter(67, "Icon", IconoRecargar);
        builder.AddComponentParameter(68, "Color", Color.Default);
        builder.AddComponentParameter(69, "Size", Size.Small);
        builder.AddComponentParameter(70, "Title", "Recargar datos");
        // Uses the same path as the initial load, so the spinner shows and the current category
        // and search filters are reapplied to the fresh data.
        builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CargarDatosAsync));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Tabla de productos
        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "app-table-container");
        // The loading spinner takes priority over both the empty message and the table.
        if (_cargando)
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "pa-8 d-flex justify-center align-center gap-3");
            builder.OpenComponent<MudProgressCircular>(76);
            builder.AddComponentParameter(77, "Color", Color.Primary);
            builder.AddComponentParameter(78, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(79);
            builder.AddComponentParameter(80, "Typo", Typo.body1);
            builder.AddComponentParameter(81, "Class", "u-text-muted");
            builder.AddComponentParameter(82, "ChildContent", (RenderFragment)(b => b.AddContent(83, "Cargando catálogo de productos...")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!_productosFiltrados.Any())
        {
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "pa-12 text-center");
            builder.OpenComponent<MudIcon>(86);
            builder.AddComponentParameter(87, "Icon", IconoVacio);
            builder.AddComponentParameter(88, "Class", "bradanex-empty-icon");
            builder.CloseComponent();
            builder.OpenComponent<MudText>(89);
            builder.AddComponentParameter(90, "Typo", Typo.h6);
            builder.AddComponentParameter(91, "Class", "mt-2 u-text-muted");
            builder.AddComponentParameter(92, "ChildContent", (RenderFragment)(b => b.AddContent(93, "No hay productos registrados")));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(94);
            builder.AddComponentParameter(95, "Typo", Typo.body2);
            builder.AddComponentParameter(96, "Class", "u-text-muted");
            builder.AddComponentParameter(97, "ChildContent", (RenderFragment)(b => b.AddContent(98, "Cree un nuevo producto manualmente o importe su catálogo desde Excel.")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // MudTable receives the filtered list directly; the header cells come from
            // RenderEncabezados and each row comes from RenderFila with that row's Producto.
            builder.OpenComponent<MudTable<Producto>>(99);
            builder.AddComponentParameter(100, "Items", _productosFiltrados);
            builder.AddComponentParameter(101, "Hover", true);
            builder.AddComponentParameter(102, "Dense", true);
            builder.AddComponentParameter(103, "Striped", true);
            builder.AddComponentParameter(104, "Elevation", 0);
            builder.AddComponentParameter(105, "FixedHeader", true);
            builder.AddComponentParameter(106, "Height", "100%");
            builder.AddComponentParameter(107, "Class", "v2-table-header w-100");
            builder.AddComponentParameter(108, "HeaderContent", (RenderFragment)RenderEncabezados);
            // RowTemplate is a RenderFragment<Producto>: given a row item it returns a fragment,
            // which here hands off to RenderFila with that item captured.
            builder.AddComponentParameter(109, "RowTemplate", (RenderFragment<Producto>)(context => fila => RenderFila(fila, context)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Modal de auditoría de costos
        builder.OpenComponent<MudDialog>(110);
        builder.AddComponentParameter(111, "Visible", _mostrarHistorialModal);
        // Keeps _mostrarHistorialModal in sync when the dialog closes itself, so the next open
        // changes the value again and the dialog reappears.
        builder.AddComponentParameter(112, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _mostrarHistorialModal = value; }));
        builder.AddComponentParameter(113, "TitleContent", (RenderFragment)(titulo =>
        {
            titulo.OpenElement(114, "div");
            titulo.AddAttribute(115, "class", "d-flex align-center gap-2");
            titulo.OpenComponent<MudIcon>(116);
            titulo.AddComponentParameter(117, "Icon", IconoHistorial);
            titulo.AddComponentParameter(118, "Color", Color.Info);
            titulo.CloseComponent();
            titulo.OpenComponent<MudText>(119);
            titulo.AddComponentParameter(120, "Typo", Typo.h6);
            titulo.AddComponentParameter(121, "Class", "font-weight-bold");
            titulo.AddComponentParameter(122, "ChildContent", (RenderFragment)(b => b.AddContent(123, "Auditoría de Costos")));
            titulo.CloseComponent();
            titulo.CloseElement();
        }));
        // The content is drawn from _productoHistorialSeleccionado and _historialCostos, which
        // VerHistorialCostos fills before it makes the dialog visible.
        builder.AddComponentParameter(124, "DialogContent", (RenderFragment)RenderHistorial);
        builder.AddComponentParameter(125, "DialogActions", (RenderFragment)(acciones =>
        {
            acciones.OpenComponent<MudButton>(126);
            acciones.AddComponentParameter(127, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _mostrarHistorialModal = false; }));
            acciones.AddComponentParameter(128, "Variant", Variant.Text);
            acciones.AddComponentParameter(129, "ChildContent", (RenderFragment)(b => b.AddContent(130, "Cerrar")));
            acciones.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Seven header cells, each wrapped in its own region by index 0 to 6; their order must match
    /// the seven MudTd cells that RenderFila emits.
    /// </summary>
    private void RenderEncabezados(RenderTreeBuilder builder)
    {
        RenderEncabezado(builder, 0, "bradanex-w-130", "Código");
        RenderEncabezado(builder, 1, null, "Producto");
        RenderEncabezado(builder, 2, null, "Categoría");
        // The header shows the base currency code, for example "Costo Base (USD)"; if no currency
        // was loaded the parentheses are empty.
        RenderEncabezado(builder, 3, "text-right", $"Costo Base ({_monedaBase?.Codigo})");
        RenderEncabezado(builder, 4, "text-center bradanex-w-90", "Margen");
        RenderEncabezado(builder, 5, "bradanex-w-80 text-center", "Estado");
        RenderEncabezado(builder, 6, "bradanex-w-130 text-center", "Acciones");
    }

    /// <summary>
    /// Each region gives its call its own sequence-number scope, so every header can reuse the
    /// fixed numbers 0 to 3 without clashing; indice only has to differ among sibling calls. A null
    /// clase leaves the Class parameter unset instead of passing null.
    /// </summary>
    private static void RenderEncabezado(RenderTreeBuilder builder, int indice, string? clase, string texto)
    {
        builder.OpenRegion(indice);
        builder.OpenComponent<MudTh>(0);
        if (clase != null)
        {
            builder.AddComponentParameter(1, "Class", clase);
        }
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(b => b.AddContent(3, texto)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits seven cells for one product in header order: code badge, name with optional
    /// description, category chip, cost, margin, status chip and action buttons.
    /// </summary>
    private void RenderFila(RenderTreeBuilder builder, Producto context)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "bradanex-badge-code");
            b.AddContent(4, context.Codigo);
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(5);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(7, "div");
            b.AddAttribute(8, "class", "font-weight-bold bradanex-text-body");
            b.AddContent(9, context.Nombre);
            b.CloseElement();
            // The description line is left out when the text is null, empty or only whitespace.
            if (!string.IsNullOrWhiteSpace(context.Descripcion))
            {
                b.OpenElement(10, "div");
                b.AddAttribute(11, "class", "bradanex-desc");
                b.AddContent(12, context.Descripcion);
                b.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(13);
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudChip<string>>(15);
            b.AddComponentParameter(16, "Size", (Size?)Size.Small);
            b.AddComponentParameter(17, "Variant", (Variant?)Variant.Text);
            b.AddComponentParameter(18, "Color", (Color?)Color.Default);
            // The category name comes from the Categoria navigation property; if Categoria is null
            // the chip renders empty.
            b.AddComponentParameter(19, "ChildContent", (RenderFragment)(chip => chip.AddContent(20, context.Categoria?.Nombre)));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(21);
        builder.AddComponentParameter(22, "Class", "text-right bradanex-mono");
        builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(b =>
        {
            // Cost cell: the symbol "$" with PrecioCompra 1234.5 gives "$ 1,234.50" under a
            // culture with comma grouping. N2 always shows two decimals in the current culture's
            // format.
            b.AddContent(24, _monedaBase?.Simbolo);
            b.AddContent(25, " ");
            b.AddContent(26, context.PrecioCompra.ToString("N2"));
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(27);
        builder.AddComponentParameter(28, "Class", "text-center");
        builder.AddComponentParameter(29, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(30, "span");
            b.AddAttribute(31, "class", "bradanex-badge-margin");
            // Margen is stored as a fraction, so 0.35 renders as "35%"; N0 rounds to a whole
            // percent.
            b.AddContent(32, (context.Margen * 100m).ToString("N0"));
            b.AddContent(33, "%");
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(34);
        builder.AddComponentParameter(35, "Class", "text-center");
        builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudChip<string>>(37);
            b.AddComponentParameter(38, "Size", (Size?)Size.Small);
            // An Estado of true gives a green "Activo" chip; false gives a neutral "Inactivo" one.
            b.AddComponentParameter(39, "Color", (Color?)(context.Estado ? Color.Success : Color.Default));
            b.AddComponentParameter(40, "Variant", (Variant?)Variant.Text);
            b.AddComponentParameter(41, "ChildContent", (RenderFragment)(chip => chip.AddContent(42, context.Estado ? "Activo" : "Inactivo")));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(43);
        builder.AddComponentParameter(44, "Class", "text-center");
        builder.AddComponentParameter(45, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(46, "div");
            b.AddAttribute(47, "class", "d-flex justify-center align-center gap-1");
            // Each lambda captures this row's Producto, so a click acts on the product of the row
            // it belongs to. Region indices 0 to 3 keep the four buttons' inner sequence numbers
            // apart.
            RenderAccion(b, 0, "Editar", IconoEditar, Color.Primary, () => EditarProducto(context));
            RenderAccion(b, 1, "Imprimir Etiqueta", IconoImprimir, Color.Default, () => ImprimirEtiqueta(context));
            RenderAccion(b, 2, "Historial de Costos", IconoHistorial, Color.Info, () => VerHistorialCostos(context));
            RenderAccion(b, 3, "Eliminar", IconoEliminar, Color.Error, () => EliminarProductoAsync(context));
            b.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps an icon button in a tooltip inside its own region, so the fixed numbers 0 to 7 can
    /// repeat for every action. The EventCallback is created with this as receiver, so Blazor
    /// re-renders the page after the handler's task completes. That re-render is what displays
    /// state the handlers set, such as the audit dialog opened by VerHistorialCostos.
    /// </summary>
    private void RenderAccion(RenderTreeBuilder builder, int indice, string texto, string icono, Color color, Func<Task> accion)
    {
        builder.OpenRegion(indice);
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", texto);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIconButton>(3);
            b.AddComponentParameter(4, "Icon", icono);
            b.AddComponentParameter(5, "Size", Size.Small);
            b.AddComponentParameter(6, "Color", color);
            b.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, accion));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Dialog body: the product name, then either a no-changes message or a table with one row per
    /// history entry.
    /// </summary>
    private void RenderHistorial(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(2, "Class", "font-weight-bold mb-2");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(b => b.AddContent(4, _productoHistorialSeleccionado?.Nombre)));
        builder.CloseComponent();

        if (!_historialCostos.Any())
        {
            builder.OpenComponent<MudText>(5);
            builder.AddComponentParameter(6, "Typo", Typo.body2);
            builder.AddComponentParameter(7, "Class", "bradanex-text-muted");
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(b => b.AddContent(9, "No hay cambios registrados para este producto.")));
            builder.CloseComponent();
            // The early return skips the table entirely; the product-name heading above is still
            // shown.
            return;
        }

        builder.OpenComponent<MudSimpleTable>(10);
        builder.AddComponentParameter(11, "Dense", true);
        builder.AddComponentParameter(12, "Hover", true);
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(tabla =>
        {
            // The header row is added as raw markup since it never changes; its column order must
            // match the five cells written for each row below.
            tabla.AddMarkupContent(14, "<thead><tr><th>Fecha</th><th>Costo Anterior</th><th>Costo Nuevo</th><th>Margen Anterior</th><th>Margen Nuevo</th></tr></thead>");
            tabla.OpenElement(15, "tbody");
            foreach (var m in _historialCostos)
            {
                tabla.OpenElement(16, "tr");

                tabla.OpenElement(17, "td");
                // Shows the date day-first with a 24-hour time, so afternoon entries show hours 12
                // to 23.
                tabla.AddContent(18, m.FechaCambio.ToString("dd/MM/yyyy HH:mm"));
                tabla.CloseElement();

                tabla.OpenElement(19, "td");
                tabla.AddContent(20, _monedaBase?.Simbolo);
                tabla.AddContent(21, " ");
                // Both cost columns use the current base currency symbol, not one stored with the
                // history row.
                tabla.AddContent(22, m.PrecioCompraAnterior.ToString("N2"));
                tabla.CloseElement();

                tabla.OpenElement(23, "td");
                tabla.AddAttribute(24, "class", "font-weight-bold color-primary");
                tabla.AddContent(25, _monedaBase?.Simbolo);
                tabla.AddContent(26, " ");
                tabla.AddContent(27, m.PrecioCompraNuevo.ToString("N2"));
                tabla.CloseElement();

                tabla.OpenElement(28, "td");
                // These margins are fractions like the product's own Margen, so 0.3 before and 0.4
                // after render as 30% and 40%.
                tabla.AddContent(29, (m.MargenAnterior * 100m).ToString("N0"));
                tabla.AddContent(30, "%");
                tabla.CloseElement();

                tabla.OpenElement(31, "td");
                tabla.AddAttribute(32, "class", "font-weight-bold");
                tabla.AddContent(33, (m.MargenNuevo * 100m).ToString("N0"));
                tabla.AddContent(34, "%");
                tabla.CloseElement();

                tabla.CloseElement();
            }
            tabla.CloseElement();
        }));
        builder.CloseComponent();
    }
    #endregion
    #region Ciclo de Vida
    /// <summary>
    /// The initial load; the first render has already shown the spinner because _cargando starts
    /// true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CargarDatosAsync();
    }
    #endregion
    #region Carga de Datos y Filtrado
    /// <summary>
    /// Shared loader, used at start-up, by the reload button, after a non-canceled create, edit or
    /// import, and after a completed delete. Setting _cargando and calling StateHasChanged before
    /// the first await makes the spinner appear while the service calls run. The three loads run
    /// one after another, then Filtrar reapplies the current filters. On an exception a snackbar
    /// shows the message and Filtrar is skipped, so the table keeps its earlier rows, while fields
    /// assigned before the failure hold new values. The finally block clears the spinner either
    /// way.
    /// </summary>
    private async Task CargarDatosAsync()
    {
        _cargando = true;
        StateHasChanged();

        try
        {
            _monedaBase = await ConversorMoneda.ObtenerMonedaBaseAsync();
            // soloActivas: false loads inactive categories too, so they are still offered as
            // filter options.
            _categorias = await CatalogoService.ObtenerCategoriasAsync(soloActivas: false);
            // soloActivos: true asks the service for active products only.
            _todosLosProductos = await CatalogoService.ObtenerProductosAsync(soloActivos: true);
            Filtrar();
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error al cargar productos: " + ex.Message, Severity.Error);
        }
        finally
        {
            _cargando = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Rebuilds _productosFiltrados from _todosLosProductos, and a product must pass both
    /// conditions to stay. A category filter of 0 keeps every product; a positive one keeps exact
    /// IdCategoria matches. The search text is trimmed and lower-cased with the invariant culture,
    /// then matched as a substring of the lower-cased Nombre or Codigo. For example, " ab " matches
    /// the code "AB-12".
    /// </summary>
    private void Filtrar()
    {
        var query = _todosLosProductos.AsEnumerable();

        if (_categoriaFiltro > 0)
        {
            query = query.Where(p => p.IdCategoria == _categoriaFiltro);
        }

        if (!string.IsNullOrWhiteSpace(_busqueda))
        {
            var lower = _busqueda.Trim().ToLowerInvariant();
            query = query.Where(p =>
                p.Nombre.ToLowerInvariant().Contains(lower) ||
                p.Codigo.ToLowerInvariant().Contains(lower));
        }

        // ToList runs the deferred query now; the Where lambdas read the filter field only when
        // enumerated, so a lazy query would follow later field changes without Filtrar running.
        _productosFiltrados = query.ToList();
        // Filtrar is called both from event callbacks and from CargarDatosAsync, so it requests a
        // render itself instead of relying on the caller.
        StateHasChanged();
    }
    #endregion
    #region Eventos de Interfaz
    /// <summary>
    /// Opens the product form with a blank Producto and reloads only when the dialog returns a
    /// result that is not canceled; a null result or a cancel leaves the page as it was.
    /// </summary>
    private async Task NuevoProducto()
    {
        var parameters = new DialogParameters<ProductoFormModal>
        {
            { x => x.Producto, new Producto() }
        };

        var dialog = await DialogService.ShowAsync<ProductoFormModal>("Nuevo Producto", parameters);
        var result = await dialog.Result;

        if (result != null && !result.Canceled)
        {
            await CargarDatosAsync();
        }
    }

    private async Task EditarProducto(Producto prod)
    {
        // The form edits a copy, so changes made in the dialog never touch the row instance in
        // _todosLosProductos. A cancel leaves the table unchanged, and a confirmed save shows up
        // through the reload. Only the listed properties are copied; the Categoria navigation
        // object is not.
        var copia = new Producto
        {
            IdProducto = prod.IdProducto,
            Codigo = prod.Codigo,
            Nombre = prod.Nombre,
            Descripcion = prod.Descripcion,
            IdCategoria = prod.IdCategoria,
            PrecioCompra = prod.PrecioCompra,
            Margen = prod.Margen,
            Estado = prod.Estado
        };

        var parameters = new DialogParameters<ProductoFormModal>
        {
            { x => x.Producto, copia }
        };

        var dialog = await DialogService.ShowAsync<ProductoFormModal>("Editar Producto", parameters);
        var result = await dialog.Result;

        if (result != null && !result.Canceled)
        {
            await CargarDatosAsync();
        }
    }

    private async Task ImprimirEtiqueta(Producto prod)
    {
        // The sale price is cost plus margin: a PrecioCompra of 80 with a Margen of 0.25 gives 80
        // × 1.25 = 100.
        var precio = prod.PrecioCompra * (1.0m + prod.Margen);

        // A missing category becomes an empty subtitle, and "$" is used as the symbol when no base
        // currency was loaded.
        var parameters = new DialogParameters<ImprimirEtiquetaDialog>
        {
            { x => x.Titulo, prod.Nombre },
            { x => x.Subtitulo, prod.Categoria?.Nombre ?? "" },
            { x => x.Codigo, prod.Codigo },
            { x => x.Precio, precio },
            { x => x.Simbolo, _monedaBase?.Simbolo ?? "$" }
        };

        // Only shows the dialog; its result is not read and nothing is reloaded afterwards.
        await DialogService.ShowAsync<ImprimirEtiquetaDialog>("Imprimir Etiqueta", parameters);
    }

    /// <summary>
    /// Stores the product and its fetched history in the fields the inline audit dialog reads, then
    /// sets it visible. The render that shows it comes from the EventCallback completing, as set up
    /// in RenderAccion.
    /// </summary>
    private async Task VerHistorialCostos(Producto prod)
    {
        _productoHistorialSeleccionado = prod;
        _historialCostos = await CatalogoService.ObtenerHistorialCostosAsync(prod.IdProducto);
        _mostrarHistorialModal = true;
    }

    private async Task EliminarProductoAsync(Producto prod)
    {
        // ShowMessageBoxAsync returns a bool?; the == true test treats both null and false as not
        // confirmed.
        var confirm = await DialogService.ShowMessageBoxAsync(
            "Confirmar Eliminación",
            $"¿Está seguro de eliminar '{prod.Nombre}'? Esta acción no se puede deshacer.",
            yesText: "Sí, Eliminar", cancelText: "Cancelar");

        if (confirm == true)
        {
            try
            {
                // The reload runs only after the delete succeeds; on a failure the error appears
                // in a snackbar and the list stays as loaded.
                await CatalogoService.EliminarProductoAsync(prod.IdProducto);
                Snackbar.Add("Producto eliminado.", Severity.Success);
                await CargarDatosAsync();
            }
            catch (Exception ex)
            {
                Snackbar.Add("Error al eliminar: " + ex.Message, Severity.Error);
            }
        }
    }

    /// <summary>
    /// Opens the bulk import dialog without parameters and, like NuevoProducto, reloads only on a
    /// result that is neither null nor canceled.
    /// </summary>
    private async Task AbrirImportarExcel()
    {
        var dialog = await DialogService.ShowAsync<ProductoImportDialog>("Importación Masiva");
        var result = await dialog.Result;

        if (result != null && !result.Canceled)
        {
            await CargarDatosAsync();
        }
    }
    #endregion
}
