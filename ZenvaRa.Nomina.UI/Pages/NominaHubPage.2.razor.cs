/*
 * Renders a payroll hub page with two tabs. The first lists employees with summary cards, a text
 * filter, an active-only switch and per-row actions. The second shows the chosen month's payroll
 * period with its receipts, row actions and totals. All markup is built in C# through
 * BuildRenderTree and small region-based helpers that read the page's private fields on each
 * render. Data comes only from INominaService: employees and the selected month's period and
 * receipts are loaded at initialization, and each action or dialog that changes data reloads the
 * affected lists afterwards, with failures shown as error snackbars.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Nomina.UI.Components;
using ZenvaRa.UI.Shared.Components.Common;

namespace ZenvaRa.Nomina.UI.Pages;

/// <summary>
/// Routable at /nomina. The component derives directly from ComponentBase and overrides
/// BuildRenderTree, so every element below is emitted from code rather than from a .razor template.
/// </summary>
[Route("/nomina")]
public class NominaHubPage : ComponentBase
{
    /// <summary>
    /// Set by Blazor's injector before initialization runs; the null! initializer only silences
    /// nullable warnings. Every success, info and error message on the page goes through it.
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    /// <summary>
    /// Opens the employee, salary, payment and discount dialogs. Each caller awaits the dialog
    /// result and reloads data only when the dialog was not canceled.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = null!;
    /// <summary>
    /// The page's single data source: every load, toggle and period opening goes through it, and
    /// callers catch its exceptions and show them as snackbars.
    /// </summary>
    [Inject] private INominaService NominaService { get; set; } = null!;

    // Estado principal y navegación
    private int _tabActiva = 0;

    // Colección de empleados
    private List<EmpleadoDto> _empleados = new();
    /// <summary>
    /// Starts true so the employee table shows its loading state on the first render, before
    /// CargarEmpleadosAsync returns. _empleados holds every employee, active or not, from the last
    /// successful load.
    /// </summary>
    private bool _loadingEmpleados = true;
    /// <summary>
    /// Free text read by EmpleadosFiltrados. The search box writes it on each keystroke because
    /// that field is Immediate.
    /// </summary>
    private string _filtroEmpleado = string.Empty;
    /// <summary>
    /// When true, EmpleadosFiltrados drops inactive employees. The summary cards and the tab badge
    /// ignore this switch and always count the full list.
    /// </summary>
    private bool _soloActivos = true;

    // Colección de información del periodo de nómina seleccionado
    private PeriodoNominaDto? _periodoActual;
    /// <summary>
    /// Receipts of the selected month. Replaced by an empty list whenever no period exists, so the
    /// totals never sum receipts from another month. _periodoActual being null while _loadingNomina
    /// is false is the condition that swaps the table for the open-payroll card.
    /// </summary>
    private List<NominaEmpleadoMesDto> _recibosMes = new();
    /// <summary>
    /// True only while CargarNominaMesAsync runs. It drives the receipts table spinner and disables
    /// the refresh button.
    /// </summary>
    private bool _loadingNomina = false;
    /// <summary>
    /// True while AbrirNominaMesAsync waits on the service. It disables the open-payroll button and
    /// adds a spinner to it.
    /// </summary>
    private bool _isOpeningPeriod = false;

    // Campos de selección de mes y año
    private int _mesSeleccionado = DateTime.Today.Month;
    /// <summary>
    /// Month (1 to 12) and year used by the payroll panel. Both default to today's date when the
    /// component is created, and every payroll load and period opening reads these two fields.
    /// </summary>
    private int _anioSeleccionado = DateTime.Today.Year;

    /// <summary>
    /// Inline SVG markup strings, passed below as Icon, StartIcon or AdornmentIcon values of
    /// MudBlazor components.
    /// </summary>
    private const string IconoNuevoEmpleado = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
    private const string IconoColaboradores = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><g><path d=\"M16.67,13.13C18.04,14.06,19,15.32,19,17v3h4v-3 C23,14.82,19.43,13.53,16.67,13.13z\" fill-rule=\"evenodd\"/></g><g><circle cx=\"9\" cy=\"8\" fill-rule=\"evenodd\" r=\"4\"/></g><g><path d=\"M15,12c2.21,0,4-1.79,4-4c0-2.21-1.79-4-4-4c-0.47,0-0.91,0.1-1.33,0.24 C14.5,5.27,15,6.58,15,8s-0.5,2.73-1.33,3.76C14.09,11.9,14.53,12,15,12z\" fill-rule=\"evenodd\"/></g><g><path d=\"M9,13c-2.67,0-8,1.34-8,4v3h16v-3C17,14.34,11.67,13,9,13z\" fill-rule=\"evenodd\"/></g></g></g>";
    private const string IconoBuscar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    private const string IconoPago = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>";
    private const string IconoActualizar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
    private const string IconoCalendario = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18h-2v-2h2V18z\"/></g>";
    private const string IconoAbrir = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 16.5l6-4.5-6-4.5v9zM12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>";
    private const string IconoPagado = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
    private const string IconoDescuento = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 11v2h10v-2H7zm5-9C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>";
    private const string IconoEditar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string IconoAjustarSueldo = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><path d=\"M20,4H4C2.89,4,2.01,4.89,2.01,6L2,18c0,1.11,0.89,2,2,2h16c1.11,0,2-0.89,2-2V6C22,4.89,21.11,4,20,4z M12,10H8v1h3 c0.55,0,1,0.45,1,1v3c0,0.55-0.45,1-1,1h-1v1H8v-1H6v-2h4v-1H7c-0.55,0-1-0.45-1-1V9c0-0.55,0.45-1,1-1h1V7h2v1h2V10z M16,16.25 l-2-2h4L16,16.25z M14,10l2-2l2,2H14z\"/></g>";
    /// <summary>
    /// IconoInhabilitar and IconoHabilitar are chosen per row by EstadoActivo in the employee
    /// actions cell.
    /// </summary>
    private const string IconoInhabilitar = "<rect fill=\"none\" height=\"24\" width=\"24\"/><g><path d=\"M8.65,5.82C9.36,4.72,10.6,4,12,4c2.21,0,4,1.79,4,4c0,1.4-0.72,2.64-1.82,3.35L8.65,5.82z M20,17.17 c-0.02-1.1-0.63-2.11-1.61-2.62c-0.54-0.28-1.130-0.54-1.77-0.76L20,17.17z M21.19,21.19L2.81,2.81L1.39,4.22l8.89,8.89 c-1.81,0.23-3.39,0.79-4.67,1.45C4.61,15.07,4,16.1,4,17.22V20h13.17l2.61,2.61L21.19,21.19z\"/></g>";
    private const string IconoHabilitar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    /// <summary>
    /// Month names indexed from zero. The month select pairs entry mes - 1 with option value mes,
    /// so index 0 belongs to value 1.
    /// </summary>
    private static readonly string[] NombresMeses =
    {
        "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio",
        "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre"
    };

    // Cálculos sumarios del mes
    private decimal MasaSalarialTotal => _empleados
        .Where(e => e.EstadoActivo && e.Contrato != null)
        .Sum(e => e.Contrato!.SalarioBaseActual);

    /// <summary>
    /// Rows shown in the employee table. An employee passes when the active-only switch is off or
    /// the employee is active, and when the filter is blank or appears, ignoring case, in the full
    /// name, identity document or job title. Example: filter "conta" with the switch on keeps an
    /// active employee whose Cargo is "Contador" and drops an inactive one with the same title. It
    /// is a deferred query, so it is re-evaluated whenever the table enumerates it.
    /// </summary>
    private IEnumerable<EmpleadoDto> EmpleadosFiltrados => _empleados
        .Where(e => (!_soloActivos || e.EstadoActivo) &&
               (string.IsNullOrWhiteSpace(_filtroEmpleado) ||
                e.NombreCompleto.Contains(_filtroEmpleado, StringComparison.OrdinalIgnoreCase) ||
                e.DocumentoIdentidad.Contains(_filtroEmpleado, StringComparison.OrdinalIgnoreCase) ||
                e.Cargo.Contains(_filtroEmpleado, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Display name of the selected month, used by the open-payroll card and the success snackbar.
    /// Any value outside 1 to 12 falls back to "Mes " plus the number, so 13 gives "Mes 13".
    /// </summary>
    private string NombreMesSeleccionado => _mesSeleccionado switch
    {
        1 => "Enero",
        2 => "Febrero",
        3 => "Marzo",
        4 => "Abril",
        5 => "Mayo",
        6 => "Junio",
        7 => "Julio",
        8 => "Agosto",
        9 => "Septiembre",
        10 => "Octubre",
        11 => "Noviembre",
        12 => "Diciembre",
        _ => $"Mes {_mesSeleccionado}"
    };

    /// <summary>
    /// Loads employees, then the selected month's payroll, one after the other. Blazor renders once
    /// when this task first yields and again when it completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The order comes only from the awaits: the payroll load uses the month and year fields,
        // not the employee list.
        await CargarEmpleadosAsync();
        await CargarNominaMesAsync();
    }

    // ==========================================
    // INTERFAZ
    // ==========================================

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The outer container wraps the header and the tabs. Sequence numbers are fixed literals
        // per call site so Blazor's diff can match frames across renders. Helpers called more than
        // once wrap their output in regions so their inner numbers can restart at zero.
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Large);
        builder.AddComponentParameter(2, "Class", "mt-4 mb-8");
        // ChildContent is a lambda run with the container's child builder whenever the container
        // renders its content, so page fields read inside it reflect current state.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(contenido =>
        {
            // Header first, so it sits above the tabs. It reads _tabActiva to decide whether the
            // new-employee button appears.
            RenderEncabezado(contenido);

            // MudTabs takes sequence 30, after the header's range of 4 to 28, so every call site
            // in this fragment keeps its own number.
            contenido.OpenComponent<MudTabs>(30);
            contenido.AddComponentParameter(31, "Elevation", 2);
            contenido.AddComponentParameter(32, "Rounded", true);
            contenido.AddComponentParameter(33, "ApplyEffectsToContainer", true);
            contenido.AddComponentParameter(34, "PanelClass", "pa-4");
            // ActivePanelIndex and the callback below form a two-way binding to _tabActiva. The
            // callback's receiver is this page, so Blazor re-renders the page after the
            // assignment, and the header can show or hide its tab-specific button.
            contenido.AddComponentParameter(35, "ActivePanelIndex", _tabActiva);
            contenido.AddComponentParameter(36, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, value => _tabActiva = value));
            contenido.AddAttribute(37, "ChildContent", (RenderFragment)(pestanas =>
            {
                pestanas.OpenComponent<MudTabPanel>(38);
                pestanas.AddComponentParameter(39, "Text", "Colaboradores y Empleados");
                pestanas.AddComponentParameter(40, "Icon", IconoColaboradores);
                // The badge counts active employees over the full list, regardless of the text
                // filter or the active-only switch.
                pestanas.AddComponentParameter(41, "BadgeData", _empleados.Count(e => e.EstadoActivo));
                pestanas.AddComponentParameter(42, "BadgeColor", Color.Success);
                // Method group cast to RenderFragment. The panel invokes it with its own builder,
                // so RenderPanelColaboradores emits straight into the tab panel.
                pestanas.AddAttribute(43, "ChildContent", (RenderFragment)RenderPanelColaboradores);
                pestanas.CloseComponent();

                pestanas.OpenComponent<MudTabPanel>(323);
                pestanas.AddComponentParameter(324, "Text", "Nómina Mensual / Sueldos");
                pestanas.AddComponentParameter(325, "Icon", IconoPago);
                // RenderPanelNomina decides between the receipts table and the open-payroll card
                // for this panel.
                pestanas.AddAttribute(326, "ChildContent", (RenderFragment)RenderPanelNomina);
                pestanas.CloseComponent();
            }));
            contenido.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the title row: a title and subtitle block on the left and an action area on the
    /// right. It writes into the container's child builder, sharing number space with the MudTabs
    /// that follows.
    /// </summary>
    private void RenderEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex justify-space-between align-center mb-4");

        builder.OpenElement(6, "div");
        builder.OpenComponent<MudText>(7);
        builder.AddComponentParameter(8, "Typo", Typo.h4);
        builder.AddComponentParameter(9, "Color", Color.Primary);
        builder.AddComponentParameter(10, "Class", "fw-bold");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(12, "Centro de Nómina & Sueldos")));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(14);
        builder.AddComponentParameter(15, "Typo", Typo.body2);
        builder.AddComponentParameter(16, "Color", Color.Secondary);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(18, "Gestión integral y simplificada de colaboradores, sueldos mensuales y pagos.")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex gap-2");
        // The new-employee button exists only on the employees tab (index 0). On the payroll tab
        // the right-hand div is still emitted but stays empty, so the row keeps its two flex
        // children.
        if (_tabActiva == 0)
        {
            builder.OpenComponent<MudButton>(22);
            builder.AddComponentParameter(23, "Variant", Variant.Filled);
            builder.AddComponentParameter(24, "Color", Color.Primary);
            builder.AddComponentParameter(25, "StartIcon", IconoNuevoEmpleado);
            // Opens the employee form with no Empleado parameter, which is the create case, and
            // reloads data when the dialog closes without canceling.
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirModalNuevoEmpleadoAsync));
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(28, "Nuevo Empleado")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the employees tab: four summary cards, a filter card with a search box and an
    /// active-only checkbox, and the paged employee table fed by EmpleadosFiltrados.
    /// </summary>
    private void RenderPanelColaboradores(RenderTreeBuilder builder)
    {
        // Tarjetas de resumen de la plantilla
        builder.OpenComponent<MudGrid>(44);
        builder.AddComponentParameter(45, "Spacing", 3);
        builder.AddComponentParameter(46, "Class", "mb-4");
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(grid =>
        {
            // Each card gets its own region sequence (48, 70, 92, 114) because
            // RenderTarjetaResumen restarts its inner numbers at zero. Distinct region numbers
            // keep the four cards' frames apart during diffing.
            RenderTarjetaResumen(grid, 48, "Total Plantilla", "primary", "fw-bold",
                b => b.AddContent(0, _empleados.Count));
            // The active and inactive counts partition the full list, so these two cards add up to
            // the total card.
            RenderTarjetaResumen(grid, 70, "Colaboradores Activos", "success", "fw-bold text-success",
                b => b.AddContent(0, _empleados.Count(e => e.EstadoActivo)));
            RenderTarjetaResumen(grid, 92, "Inactivos / Bajas", "error", "fw-bold text-danger",
                b => b.AddContent(0, _empleados.Count(e => !e.EstadoActivo)));
            RenderTarjetaResumen(grid, 114, "Masa Salarial Base (Mes)", "info", "fw-bold", b =>
            {
                // MasaSalarialTotal sums SalarioBaseActual over employees that are active and have
                // a contract; employees without a contract add nothing. Example: active employees
                // at 1000 and 1500 plus an inactive one at 800 give 2500. "C2" formats with the
                // current culture's currency symbol and two decimals, and " USD" is appended as a
                // separate text node.
                b.AddContent(0, MasaSalarialTotal.ToString("C2"));
                b.AddContent(1, " USD");
            });
        }));
        builder.CloseComponent();

        // Filtros
        builder.OpenComponent<MudCard>(137);
        // The filter card's two inputs write _filtroEmpleado and _soloActivos, which
        // EmpleadosFiltrados reads on the next render.
        builder.AddComponentParameter(138, "Elevation", 1);
        builder.AddComponentParameter(139, "Class", "mb-4");
        builder.AddAttribute(140, "ChildContent", (RenderFragment)(tarjeta =>
        {
            tarjeta.OpenComponent<MudCardContent>(141);
            tarjeta.AddComponentParameter(142, "Class", "py-2");
            tarjeta.AddAttribute(143, "ChildContent", (RenderFragment)(contenido =>
            {
                contenido.OpenComponent<MudGrid>(144);
                contenido.AddComponentParameter(145, "Spacing", 2);
                contenido.AddComponentParameter(146, "Class", "align-center");
                contenido.AddAttribute(147, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(148);
                    grid.AddComponentParameter(149, "xs", 12);
                    grid.AddComponentParameter(150, "sm", 7);
                    grid.AddComponentParameter(151, "md", 5);
                    grid.AddAttribute(152, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(153);
                        item.AddComponentParameter(154, "Placeholder", "Buscar por nombre, documento o cargo...");
                        item.AddComponentParameter(155, "Adornment", Adornment.Start);
                        item.AddComponentParameter(156, "AdornmentIcon", IconoBuscar);
                        // Immediate makes the text field raise ValueChanged while typing rather
                        // than on blur, so the table narrows as the user types.
                        item.AddComponentParameter(157, "Immediate", true);
                        item.AddComponentParameter(158, "Clearable", true);
                        item.AddComponentParameter(159, "Variant", Variant.Outlined);
                        item.AddComponentParameter(160, "Margin", Margin.Dense);
                        item.AddComponentParameter(161, "Value", _filtroEmpleado);
                        // Manual two-way binding: Value shows the current filter and ValueChanged
                        // writes it back. Because the receiver is this page, the write triggers a
                        // re-render that re-runs the filter.
                        item.AddComponentParameter(162, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _filtroEmpleado = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(164);
                    grid.AddComponentParameter(165, "xs", 12);
                    grid.AddComponentParameter(166, "sm", 5);
                    grid.AddComponentParameter(167, "md", 4);
                    grid.AddAttribute(168, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudCheckBox<bool>>(169);
                        item.AddComponentParameter(170, "Label", "Solo Colaboradores Activos");
                        item.AddComponentParameter(171, "Color", Color.Primary);
                        item.AddComponentParameter(172, "Value", _soloActivos);
                        // Same manual binding for the active-only switch. Unchecking it brings
                        // inactive employees back into the table on the next render.
                        item.AddComponentParameter(173, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _soloActivos = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                contenido.CloseComponent();
            }));
            tarjeta.CloseComponent();
        }));
        builder.CloseComponent();

        // Tabla de colaboradores
        builder.OpenElement(175, "div");
        // Wrapper for the table. Height 100% together with FixedHeader keeps the header row in
        // place while rows scroll inside this container.
        builder.AddAttribute(176, "class", "jv-table-container app-table-container");
        builder.OpenComponent<MudTable<EmpleadoDto>>(177);
        // EmpleadosFiltrados is handed to the table anew on each render, so filter changes need no
        // extra state or refresh call.
        builder.AddComponentParameter(178, "Items", EmpleadosFiltrados);
        builder.AddComponentParameter(179, "Dense", true);
        builder.AddComponentParameter(180, "Hover", true);
        builder.AddComponentParameter(181, "Striped", true);
        builder.AddComponentParameter(182, "FixedHeader", true);
        builder.AddComponentParameter(183, "Height", "100%");
        builder.AddComponentParameter(184, "Elevation", 0);
        builder.AddComponentParameter(185, "Class", "v2-table-header w-100");
        // Follows _loadingEmpleados, so the table shows its progress state during
        // CargarEmpleadosAsync.
        builder.AddComponentParameter(186, "Loading", _loadingEmpleados);
        builder.AddAttribute(187, "HeaderContent", (RenderFragment)(cabecera =>
        {
            // Each header cell gets a spaced-out region sequence because RenderColumna numbers its
            // MudTh from zero inside the region.
            RenderColumna(cabecera, 188, "DNI / Documento");
            RenderColumna(cabecera, 192, "Colaborador");
            RenderColumna(cabecera, 196, "Cargo / Departamento");
            // Right alignment here matches the style of the salary cells in RenderFilaEmpleado, so
            // header and values line up.
            RenderColumna(cabecera, 200, "Sueldo Base Actual", "text-align: right;");
            RenderColumna(cabecera, 205, "Frecuencia");
            RenderColumna(cabecera, 209, "Estado");
            RenderColumna(cabecera, 213, "Acciones", "text-align: center;");
        }));
        // RowTemplate maps each EmpleadoDto to a fragment. The inner lambda defers building until
        // the table renders the row, and emp is captured per row, so each row's buttons act on
        // their own employee.
        builder.AddAttribute(217, "RowTemplate", (RenderFragment<EmpleadoDto>)(emp => fila => RenderFilaEmpleado(fila, emp)));
        // Shown when the filtered sequence is empty, whether no employees were loaded or the
        // filter excludes all of them.
        builder.AddAttribute(314, "NoRecordsContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudText>(315);
            b.AddComponentParameter(316, "Align", Align.Center);
            b.AddComponentParameter(317, "Class", "py-4");
            b.AddAttribute(318, "ChildContent", (RenderFragment)(t => t.AddContent(319, "No se encontraron colaboradores registrados.")));
            b.CloseComponent();
        }));
        builder.AddAttribute(320, "PagerContent", (RenderFragment)(b =>
        {
            // The shared AppTablePager is added with no parameters as the table's pager.
            b.OpenComponent<AppTablePager>(321);
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits the seven cells of one employee row, in the same order as the header columns. The
    /// action buttons close over emp.
    /// </summary>
    private void RenderFilaEmpleado(RenderTreeBuilder builder, EmpleadoDto emp)
    {
        builder.OpenComponent<MudTd>(218);
        builder.AddComponentParameter(219, "DataLabel", "DNI");
        builder.AddAttribute(220, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenComponent<MudChip<string>>(221);
            celda.AddComponentParameter(222, "Size", Size.Small);
            celda.AddComponentParameter(223, "Variant", Variant.Outlined);
            celda.AddComponentParameter(224, "Color", Color.Dark);
            celda.AddAttribute(225, "ChildContent", (RenderFragment)(b => b.AddContent(226, emp.DocumentoIdentidad)));
            celda.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(228);
        builder.AddComponentParameter(229, "DataLabel", "Colaborador");
        builder.AddAttribute(230, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(231, "div");
            celda.OpenElement(232, "b");
            celda.AddContent(233, emp.NombreCompleto);
            celda.CloseElement();
            // The phone line appears only when Telefono has text. Null or empty leaves just the
            // bold name.
            if (!string.IsNullOrEmpty(emp.Telefono))
            {
                celda.OpenElement(234, "div");
                celda.AddAttribute(235, "style", "font-size: 0.78rem; color: gray;");
                celda.AddContent(236, "Tel: ");
                celda.AddContent(237, emp.Telefono);
                celda.CloseElement();
            }
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(239);
        builder.AddComponentParameter(240, "DataLabel", "Cargo");
        builder.AddAttribute(241, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(242, "div");
            celda.AddContent(243, emp.Cargo);
            celda.CloseElement();
            celda.OpenElement(245, "div");
            celda.AddAttribute(246, "style", "font-size: 0.78rem; color: gray;");
            celda.AddContent(247, emp.Departamento);
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(249);
        builder.AddComponentParameter(250, "DataLabel", "Sueldo Base");
        builder.AddComponentParameter(251, "Style", "text-align: right;");
        builder.AddAttribute(252, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(253, "b");
            celda.AddAttribute(254, "class", "text-primary");
            // With no contract the cell falls back to the literal "$0.00" instead of a
            // culture-formatted zero; either way " USD" follows. Example: SalarioBaseActual 1250
            // under an en-US culture formats as "$1,250.00".
            celda.AddContent(255, emp.Contrato?.SalarioBaseActual.ToString("C2") ?? "$0.00");
            celda.AddContent(256, " USD");
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(258);
        builder.AddComponentParameter(259, "DataLabel", "Frecuencia");
        builder.AddAttribute(260, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenComponent<MudChip<string>>(261);
            celda.AddComponentParameter(262, "Size", Size.Small);
            celda.AddComponentParameter(263, "Variant", Variant.Text);
            celda.AddComponentParameter(264, "Color", Color.Info);
            // Shows FrecuenciaPago as text. Without a contract the chip falls back to "Mensual".
            celda.AddAttribute(265, "ChildContent", (RenderFragment)(b => b.AddContent(266, emp.Contrato?.FrecuenciaPago.ToString() ?? "Mensual")));
            celda.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(268);
        builder.AddComponentParameter(269, "DataLabel", "Estado");
        builder.AddAttribute(270, "ChildContent", (RenderFragment)(celda =>
        {
            // The two chips use different sequence numbers, so when an employee's state flips the
            // diff replaces the chip instead of patching its parameters.
            if (emp.EstadoActivo)
            {
                celda.OpenComponent<MudChip<string>>(271);
                celda.AddComponentParameter(272, "Size", Size.Small);
                celda.AddComponentParameter(273, "Color", Color.Success);
                celda.AddAttribute(274, "ChildContent", (RenderFragment)(b => b.AddContent(275, "Activo")));
                celda.CloseComponent();
            }
            else
            {
                celda.OpenComponent<MudChip<string>>(276);
                celda.AddComponentParameter(277, "Size", Size.Small);
                celda.AddComponentParameter(278, "Color", Color.Default);
                celda.AddAttribute(279, "ChildContent", (RenderFragment)(b => b.AddContent(280, "Inactivo")));
                celda.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(282);
        builder.AddComponentParameter(283, "DataLabel", "Acciones");
        builder.AddComponentParameter(284, "Style", "text-align: center;");
        builder.AddAttribute(285, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(286, "div");
            celda.AddAttribute(287, "class", "d-flex justify-center gap-1");

            celda.OpenComponent<MudTooltip>(288);
            celda.AddComponentParameter(289, "Text", "Editar Datos");
            celda.AddAttribute(290, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudIconButton>(291);
                b.AddComponentParameter(292, "Icon", IconoEditar);
                b.AddComponentParameter(293, "Size", Size.Small);
                b.AddComponentParameter(294, "Color", Color.Primary);
                // The lambda captures this row's emp, so the edit dialog receives the clicked
                // employee as its Empleado parameter.
                b.AddComponentParameter(295, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbrirModalEditarEmpleadoAsync(emp)));
                b.CloseComponent();
            }));
            celda.CloseComponent();

            celda.OpenComponent<MudTooltip>(297);
            celda.AddComponentParameter(298, "Text", "Ajustar Sueldo Base");
            celda.AddAttribute(299, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudIconButton>(300);
                b.AddComponentParameter(301, "Icon", IconoAjustarSueldo);
                b.AddComponentParameter(302, "Size", Size.Small);
                b.AddComponentParameter(303, "Color", Color.Secondary);
                b.AddComponentParameter(304, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbrirModalAjustarSalarioAsync(emp)));
                b.CloseComponent();
            }));
            celda.CloseComponent();

            celda.OpenComponent<MudTooltip>(306);
            // Tooltip text, icon and color all depend on EstadoActivo. Active rows offer an
            // error-colored disable action and inactive rows a success-colored enable action; both
            // call the same toggle.
            celda.AddComponentParameter(307, "Text", emp.EstadoActivo ? "Inhabilitar Colaborador" : "Habilitar Colaborador");
            celda.AddAttribute(308, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudIconButton>(309);
                b.AddComponentParameter(310, "Icon", emp.EstadoActivo ? IconoInhabilitar : IconoHabilitar);
                b.AddComponentParameter(311, "Size", Size.Small);
                b.AddComponentParameter(312, "Color", emp.EstadoActivo ? Color.Error : Color.Success);
                // No confirmation step: one click calls the service and then reloads the
                // employees.
                b.AddComponentParameter(313, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleEstadoEmpleadoAsync(emp)));
                b.CloseComponent();
            }));
            celda.CloseComponent();

            celda.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the payroll tab: the period selector card always, then either the open-payroll card
    /// or the receipts table followed by the totals card.
    /// </summary>
    private void RenderPanelNomina(RenderTreeBuilder builder)
    {
        // Selección del periodo
        builder.OpenComponent<MudCard>(327);
        builder.AddComponentParameter(328, "Elevation", 1);
        builder.AddComponentParameter(329, "Class", "mb-4");
        builder.AddAttribute(330, "ChildContent", (RenderFragment)(tarjeta =>
        {
            tarjeta.OpenComponent<MudCardContent>(331);
            tarjeta.AddComponentParameter(332, "Class", "py-3");
            tarjeta.AddAttribute(333, "ChildContent", (RenderFragment)RenderSelectorPeriodo);
            tarjeta.CloseComponent();
        }));
        builder.CloseComponent();

        // With loading finished and no period for the selected month, the open-payroll card
        // replaces the table and totals and the method returns early. While loading, the table
        // branch runs even if _periodoActual is still null, so the table's spinner is what shows.
        if (!_loadingNomina && _periodoActual == null)
        {
            RenderNominaSinAbrir(builder);
            return;
        }

        // Tabla de recibos del mes
        builder.OpenElement(489, "div");
        builder.AddAttribute(490, "class", "jv-table-container app-table-container");
        builder.OpenComponent<MudTable<NominaEmpleadoMesDto>>(491);
        // _recibosMes is passed as the list itself. Each load assigns a new list, which the next
        // render hands to the table.
        builder.AddComponentParameter(492, "Items", _recibosMes);
        builder.AddComponentParameter(493, "Dense", true);
        builder.AddComponentParameter(494, "Hover", true);
        builder.AddComponentParameter(495, "Striped", true);
        builder.AddComponentParameter(496, "FixedHeader", true);
        builder.AddComponentParameter(497, "Height", "100%");
        builder.AddComponentParameter(498, "Elevation", 0);
        builder.AddComponentParameter(499, "Class", "v2-table-header w-100 mb-4");
        builder.AddComponentParameter(500, "Loading", _loadingNomina);
        builder.AddAttribute(501, "HeaderContent", (RenderFragment)(cabecera =>
        {
            RenderColumna(cabecera, 502, "DNI");
            RenderColumna(cabecera, 506, "Colaborador");
            RenderColumna(cabecera, 510, "Cargo");
            RenderColumna(cabecera, 514, "Sueldo Base", "text-align: right;");
            RenderColumna(cabecera, 519, "Descontado", "text-align: right;");
            RenderColumna(cabecera, 524, "Pagado", "text-align: right;");
            RenderColumna(cabecera, 529, "Pendiente", "text-align: right;");
            RenderColumna(cabecera, 534, "Acciones", "text-align: center;");
        }));
        // Same row-template pattern as the employee table: each receipt is captured for its own
        // pay and discount buttons.
        builder.AddAttribute(538, "RowTemplate", (RenderFragment<NominaEmpleadoMesDto>)(recibo => fila => RenderFilaRecibo(fila, recibo)));
        builder.AddAttribute(635, "NoRecordsContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudText>(636);
            b.AddComponentParameter(637, "Align", Align.Center);
            b.AddComponentParameter(638, "Class", "py-4");
            b.AddAttribute(639, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(640, "No hay recibos generados en este período.")));
            b.CloseComponent();
        }));
        builder.AddAttribute(641, "PagerContent", (RenderFragment)(b =>
        {
            b.OpenComponent<AppTablePager>(642);
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Totales del mes
        builder.OpenComponent<MudCard>(643);
        // Totals card. Each figure sums one field over every receipt in _recibosMes, not only the
        // rows on the current table page.
        builder.AddComponentParameter(644, "Elevation", 3);
        builder.AddComponentParameter(645, "Class", "pa-4 border-t-4");
        builder.AddComponentParameter(646, "Style", "border-top-color: var(--mud-palette-primary) !important;");
        builder.AddAttribute(647, "ChildContent", (RenderFragment)(tarjeta =>
        {
            tarjeta.OpenElement(648, "div");
            tarjeta.AddAttribute(649, "class", "d-flex flex-wrap justify-space-between align-center gap-4 text-center");
            RenderTotal(tarjeta, 650, "Total Sueldos Base", Typo.h6, "fw-bold",
                _recibosMes.Sum(r => r.SueldoBase).ToString("C2") + " USD");
            // The discount total is prefixed with "-" to show it as a deduction. With discounts of
            // 100 and 50 it reads "-" plus the formatted 150, then " USD".
            RenderTotal(tarjeta, 664, "Total Descontado", Typo.h6, "fw-bold text-danger",
                "-" + _recibosMes.Sum(r => r.TotalDescontado).ToString("C2") + " USD");
            RenderTotal(tarjeta, 679, "Total Pagado", Typo.h6, "fw-bold text-success",
                _recibosMes.Sum(r => r.MontoPagado).ToString("C2") + " USD");
            // The pending total uses the larger h5 style and the error color, setting it apart
            // from the other three figures.
            RenderTotal(tarjeta, 693, "Total Saldo Pendiente", Typo.h5, "fw-bold text-error",
                _recibosMes.Sum(r => r.MontoPendiente).ToString("C2") + " USD");
            tarjeta.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the month and year selects and the refresh button on the left and, once a period is
    /// loaded, its code and state chips on the right.
    /// </summary>
    private void RenderSelectorPeriodo(RenderTreeBuilder builder)
    {
        builder.OpenElement(334, "div");
        builder.AddAttribute(335, "class", "d-flex flex-wrap justify-space-between align-center gap-3");

        builder.OpenElement(336, "div");
        builder.AddAttribute(337, "class", "d-flex flex-wrap align-center gap-3");

        builder.OpenElement(338, "div");
        builder.AddAttribute(339, "style", "min-width: 150px;");
        builder.OpenComponent<MudSelect<int>>(340);
        builder.AddComponentParameter(341, "Label", "Mes");
        builder.AddComponentParameter(342, "Variant", Variant.Outlined);
        builder.AddComponentParameter(343, "Margin", Margin.Dense);
        // The same select carries two callbacks: ValueChanged stores the month, and
        // SelectedValuesChanged runs OnMesAnoChanged, which reloads the payroll from the stored
        // month and year.
        builder.AddComponentParameter(344, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<int>>(this, OnMesAnoChanged));
        builder.AddComponentParameter(345, "Value", _mesSeleccionado);
        builder.AddComponentParameter(346, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _mesSeleccionado = value));
        builder.AddAttribute(347, "ChildContent", (RenderFragment)(opciones =>
        {
            // One option per entry of NombresMeses, with values 1 to 12.
            for (var mes = 1; mes <= NombresMeses.Length; mes++)
            {
                // Copied into a loop-local variable because a for loop's mes is one variable
                // shared by every iteration. The content lambda runs after the loop, so capturing
                // mes would see its final value. Value can take mes directly because it is read
                // immediately.
                var nombreMes = NombresMeses[mes - 1];
                // Every option reuses sequence 348 across iterations. Repeating a number inside a
                // loop is the usual Blazor pattern, and without keys the items are matched by
                // position.
                opciones.OpenComponent<MudSelectItem<int>>(348);
                opciones.AddComponentParameter(349, "Value", mes);
                opciones.AddAttribute(350, "ChildContent", (RenderFragment)(b => b.AddContent(351, nombreMes)));
                opciones.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(408, "div");
        builder.AddAttribute(409, "style", "min-width: 120px;");
        builder.OpenComponent<MudSelect<int>>(410);
        builder.AddComponentParameter(411, "Label", "Año");
        builder.AddComponentParameter(412, "Variant", Variant.Outlined);
        builder.AddComponentParameter(413, "Margin", Margin.Dense);
        builder.AddComponentParameter(414, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<int>>(this, OnMesAnoChanged));
        builder.AddComponentParameter(415, "Value", _anioSeleccionado);
        builder.AddComponentParameter(416, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _anioSeleccionado = value));
        builder.AddAttribute(417, "ChildContent", (RenderFragment)(opciones =>
        {
            // Offers five years: two before the current one, the current one and two after. The
            // default _anioSeleccionado is the current year, so it is among the options at
            // startup.
            for (var anio = DateTime.Today.Year - 2; anio <= DateTime.Today.Year + 2; anio++)
            {
                // anioItem exists for the same reason as nombreMes: the content lambda runs after
                // the loop has moved on.
                var anioItem = anio;
                opciones.OpenComponent<MudSelectItem<int>>(418);
                opciones.AddComponentParameter(419, "Value", anioItem);
                opciones.AddAttribute(420, "ChildContent", (RenderFragment)(b => b.AddContent(421, anioItem)));
                opciones.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudButton>(423);
        builder.AddComponentParameter(424, "Variant", Variant.Outlined);
        builder.AddComponentParameter(425, "StartIcon", IconoActualizar);
        // Refresh reloads only the selected month's period and receipts, not the employees.
        // Disabling the button during a load keeps it from starting a second overlapping load.
        builder.AddComponentParameter(426, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CargarNominaMesAsync));
        builder.AddComponentParameter(427, "Disabled", _loadingNomina);
        builder.AddAttribute(428, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(429, "Actualizar")));
        builder.CloseComponent();

        builder.CloseElement();

        // Copied to a local so the null check and the chip lambdas, which run later, use the same
        // non-null reference.
        var periodo = _periodoActual;
        if (periodo != null)
        {
            builder.OpenElement(430, "div");
            builder.AddAttribute(431, "class", "d-flex align-center gap-2");
            builder.OpenComponent<MudChip<string>>(432);
            builder.AddComponentParameter(433, "Color", Color.Info);
            builder.AddComponentParameter(434, "Variant", Variant.Filled);
            builder.AddAttribute(435, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(436, "Período ");
                // CodigoPeriodo is added as content and is therefore HTML-encoded, unlike the
                // fixed "Período " markup before it.
                b.AddContent(437, periodo.CodigoPeriodo);
            }));
            builder.CloseComponent();
            builder.OpenComponent<MudChip<string>>(439);
            // Chip color comes from ObtenerColorEstadoPeriodo, and the chip text is the state
            // value itself.
            builder.AddComponentParameter(440, "Color", ObtenerColorEstadoPeriodo(periodo.Estado));
            builder.AddComponentParameter(441, "Variant", Variant.Outlined);
            builder.AddAttribute(442, "ChildContent", (RenderFragment)(b => b.AddContent(443, periodo.Estado)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shown when the selected month has no period: an explanatory card and a button that opens the
    /// payroll for the selected month and year through AbrirNominaMesAsync.
    /// </summary>
    private void RenderNominaSinAbrir(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(444);
        builder.AddComponentParameter(445, "Elevation", 2);
        builder.AddComponentParameter(446, "Class", "pa-6 text-center my-6");
        builder.AddComponentParameter(447, "Style", "border: 2px dashed var(--mud-palette-primary);");
        builder.AddAttribute(448, "ChildContent", (RenderFragment)(tarjeta =>
        {
            tarjeta.OpenComponent<MudIcon>(449);
            tarjeta.AddComponentParameter(450, "Icon", IconoCalendario);
            tarjeta.AddComponentParameter(451, "Color", Color.Primary);
            tarjeta.AddComponentParameter(452, "Style", "font-size: 4rem;");
            tarjeta.AddComponentParameter(453, "Class", "mb-2");
            tarjeta.CloseComponent();

            tarjeta.OpenComponent<MudText>(455);
            tarjeta.AddComponentParameter(456, "Typo", Typo.h5);
            tarjeta.AddComponentParameter(457, "Class", "fw-bold mb-2");
            tarjeta.AddAttribute(458, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(459, "La nómina de ");
                // Month name and year are read at render time, so the heading follows the selects.
                // For example, month 3 reads "La nómina de Marzo" followed by the chosen year.
                b.AddContent(460, NombreMesSeleccionado);
                b.AddContent(461, " ");
                b.AddContent(462, _anioSeleccionado);
                b.AddMarkupContent(463, " aún no está abierta");
            }));
            tarjeta.CloseComponent();

            tarjeta.OpenComponent<MudText>(465);
            tarjeta.AddComponentParameter(466, "Typo", Typo.body1);
            tarjeta.AddComponentParameter(467, "Color", Color.Secondary);
            tarjeta.AddComponentParameter(468, "Class", "mb-4");
            tarjeta.AddComponentParameter(469, "Style", "max-width: 600px; margin: 0 auto;");
            tarjeta.AddAttribute(470, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(471,
                "Al abrir la nómina mensual, se generará la plantilla con todos tus colaboradores activos y sus sueldos base para que puedas gestionar descuentos y registrar pagos parciales o totales.")));
            tarjeta.CloseComponent();

            tarjeta.OpenComponent<MudButton>(473);
            tarjeta.AddComponentParameter(474, "Variant", Variant.Filled);
            tarjeta.AddComponentParameter(475, "Color", Color.Primary);
            tarjeta.AddComponentParameter(476, "Size", Size.Large);
            tarjeta.AddComponentParameter(477, "StartIcon", IconoAbrir);
            tarjeta.AddComponentParameter(478, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirNominaMesAsync));
            // Disabled while opening, so a second click can't start another open request for the
            // same month.
            tarjeta.AddComponentParameter(479, "Disabled", _isOpeningPeriod);
            tarjeta.AddAttribute(480, "ChildContent", (RenderFragment)(b =>
            {
                // The spinner is prepended only while _isOpeningPeriod is true. The button label
                // stays the same during the call.
                if (_isOpeningPeriod)
                {
                    b.OpenComponent<MudProgressCircular>(481);
                    b.AddComponentParameter(482, "Size", Size.Small);
                    b.AddComponentParameter(483, "Indeterminate", true);
                    b.AddComponentParameter(484, "Class", "mr-2");
                    b.CloseComponent();
                }
                b.AddMarkupContent(485, "Abrir Nómina de ");
                b.AddContent(486, NombreMesSeleccionado);
                b.AddContent(487, " ");
                b.AddContent(488, _anioSeleccionado);
            }));
            tarjeta.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits the eight cells of one receipt row, matching the payroll header. recibo is the row
    /// item used by the pay and discount buttons.
    /// </summary>
    private void RenderFilaRecibo(RenderTreeBuilder builder, NominaEmpleadoMesDto recibo)
    {
        builder.OpenComponent<MudTd>(539);
        builder.AddComponentParameter(540, "DataLabel", "DNI");
        builder.AddAttribute(541, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenComponent<MudChip<string>>(542);
            celda.AddComponentParameter(543, "Size", Size.Small);
            celda.AddComponentParameter(544, "Variant", Variant.Outlined);
            celda.AddAttribute(545, "ChildContent", (RenderFragment)(b => b.AddContent(546, recibo.DocumentoIdentidad)));
            celda.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(548);
        builder.AddComponentParameter(549, "DataLabel", "Colaborador");
        builder.AddAttribute(550, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(551, "b");
            celda.AddContent(552, recibo.NombreEmpleado);
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(554);
        builder.AddComponentParameter(555, "DataLabel", "Cargo");
        builder.AddAttribute(556, "ChildContent", (RenderFragment)(celda => celda.AddContent(557, recibo.Cargo)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(559);
        builder.AddComponentParameter(560, "DataLabel", "Sueldo Base");
        builder.AddComponentParameter(561, "Style", "text-align: right;");
        builder.AddAttribute(562, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(563, "b");
            celda.AddContent(564, recibo.SueldoBase.ToString("C2"));
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(566);
        builder.AddComponentParameter(567, "DataLabel", "Descontado");
        builder.AddComponentParameter(568, "Style", "text-align: right;");
        builder.AddAttribute(569, "ChildContent", (RenderFragment)(celda =>
        {
            // Only a positive discount gets the red "-" amount. Zero or less shows a fixed grey
            // "$0.00" markup string, which is not culture-formatted.
            if (recibo.TotalDescontado > 0)
            {
                celda.OpenElement(570, "span");
                celda.AddAttribute(571, "class", "text-danger fw-bold");
                celda.AddContent(572, "-");
                celda.AddContent(573, recibo.TotalDescontado.ToString("C2"));
                celda.CloseElement();
                return;
            }
            // Fixed HTML inserted as raw markup. It holds no data, so nothing needs encoding.
            celda.AddMarkupContent(574, "<span class=\"text-secondary\">$0.00</span>");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(576);
        builder.AddComponentParameter(577, "DataLabel", "Pagado");
        builder.AddComponentParameter(578, "Style", "text-align: right;");
        builder.AddAttribute(579, "ChildContent", (RenderFragment)(celda =>
        {
            // Same rule for paid amounts: positive in green, otherwise the fixed grey "$0.00".
            if (recibo.MontoPagado > 0)
            {
                celda.OpenElement(580, "b");
                celda.AddAttribute(581, "class", "text-success");
                celda.AddContent(582, recibo.MontoPagado.ToString("C2"));
                celda.CloseElement();
                return;
            }
            celda.AddMarkupContent(583, "<span class=\"text-secondary\">$0.00</span>");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(585);
        builder.AddComponentParameter(586, "DataLabel", "Pendiente");
        builder.AddComponentParameter(587, "Style", "text-align: right;");
        builder.AddAttribute(588, "ChildContent", (RenderFragment)(celda =>
        {
            // Three outcomes, checked in order. Nothing pending with something paid shows
            // "Cubierto". Pending with part paid shows the pending amount in warning color with a
            // "Pago Parcial" note: a sueldo of 1000 with 400 paid and 600 pending lands here.
            // Anything else, including nothing paid or both zero, shows the pending amount in red.
            if (recibo.MontoPendiente == 0 && recibo.MontoPagado > 0)
            {
                celda.OpenComponent<MudChip<string>>(589);
                celda.AddComponentParameter(590, "Color", Color.Success);
                celda.AddComponentParameter(591, "Size", Size.Small);
                celda.AddComponentParameter(592, "Variant", Variant.Filled);
                celda.AddAttribute(593, "ChildContent", (RenderFragment)(b => b.AddContent(594, "Cubierto")));
                celda.CloseComponent();
                return;
            }
            if (recibo.MontoPendiente > 0 && recibo.MontoPagado > 0)
            {
                celda.OpenElement(595, "div");
                celda.OpenElement(596, "b");
                celda.AddAttribute(597, "class", "text-warning");
                celda.AddContent(598, recibo.MontoPendiente.ToString("C2"));
                celda.CloseElement();
                celda.AddMarkupContent(600, "<div style=\"font-size: 0.72rem; color: var(--mud-palette-warning);\">Pago Parcial</div>");
                celda.CloseElement();
                return;
            }
            celda.OpenElement(601, "b");
            celda.AddAttribute(602, "class", "text-danger");
            celda.AddContent(603, recibo.MontoPendiente.ToString("C2"));
            celda.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(605);
        builder.AddComponentParameter(606, "DataLabel", "Acciones");
        builder.AddComponentParameter(607, "Style", "text-align: center;");
        builder.AddAttribute(608, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(609, "div");
            celda.AddAttribute(610, "class", "d-flex justify-center align-center gap-1");
            // A positive pending amount offers an active Pagar button. Otherwise a disabled
            // "Pagado" button shows, which also covers receipts where nothing was paid and nothing
            // is pending.
            if (recibo.MontoPendiente > 0)
            {
                celda.OpenComponent<MudButton>(611);
                celda.AddComponentParameter(612, "Size", Size.Small);
                celda.AddComponentParameter(613, "Variant", Variant.Filled);
                celda.AddComponentParameter(614, "Color", Color.Success);
                celda.AddComponentParameter(615, "StartIcon", IconoPago);
                celda.AddComponentParameter(616, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbrirModalPagarReciboAsync(recibo)));
                celda.AddAttribute(617, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(618, "Pagar")));
                celda.CloseComponent();
            }
            else
            {
                celda.OpenComponent<MudButton>(619);
                celda.AddComponentParameter(620, "Size", Size.Small);
                celda.AddComponentParameter(621, "Variant", Variant.Outlined);
                celda.AddComponentParameter(622, "Color", Color.Default);
                celda.AddComponentParameter(623, "Disabled", true);
                celda.AddComponentParameter(624, "StartIcon", IconoPagado);
                celda.AddAttribute(625, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(626, "Pagado")));
                celda.CloseComponent();
            }
            // The discount button appears on every row, whatever the payment state.
            celda.OpenComponent<MudTooltip>(627);
            celda.AddComponentParameter(628, "Text", "Descontar plata (falta, rotura, sanción)");
            celda.AddAttribute(629, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudIconButton>(630);
                b.AddComponentParameter(631, "Icon", IconoDescuento);
                b.AddComponentParameter(632, "Size", Size.Small);
                b.AddComponentParameter(633, "Color", Color.Error);
                b.AddComponentParameter(634, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbrirModalDescuentoEmpleadoAsync(recibo)));
                b.CloseComponent();
            }));
            celda.CloseComponent();
            celda.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one summary card in a responsive grid item: full width on xs, half on sm, a quarter on
    /// md. The region lets inner numbers start at zero, so several calls in one builder don't
    /// collide. colorBorde completes a MudBlazor palette CSS variable, so "success" gives
    /// var(--mud-palette-success).
    /// </summary>
    private static void RenderTarjetaResumen(RenderTreeBuilder builder, int sequence, string titulo, string colorBorde, string claseValor, RenderFragment valor)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", 6);
        builder.AddComponentParameter(3, "md", 3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(0);
            item.AddComponentParameter(1, "Elevation", 1);
            item.AddComponentParameter(2, "Class", "pa-3 border-l-4");
            item.AddComponentParameter(3, "Style", $"border-left-color: var(--mud-palette-{colorBorde}) !important;");
            item.AddAttribute(4, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenComponent<MudText>(0);
                tarjeta.AddComponentParameter(1, "Typo", Typo.caption);
                tarjeta.AddComponentParameter(2, "Color", Color.Secondary);
                tarjeta.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, titulo)));
                tarjeta.CloseComponent();
                tarjeta.OpenComponent<MudText>(4);
                tarjeta.AddComponentParameter(5, "Typo", Typo.h5);
                tarjeta.AddComponentParameter(6, "Class", claseValor);
                // valor goes straight through as ChildContent, so the caller's lambda decides the
                // value markup and reads page state when the card renders.
                tarjeta.AddAttribute(7, "ChildContent", valor);
                tarjeta.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits one caption-and-value pair of the totals card inside a region. typo lets a caller
    /// enlarge a single figure, as the pending total does.
    /// </summary>
    private static void RenderTotal(RenderTreeBuilder builder, int sequence, string titulo, Typo typo, string claseValor, string valor)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenComponent<MudText>(1);
        builder.AddComponentParameter(2, "Typo", Typo.caption);
        builder.AddComponentParameter(3, "Color", Color.Secondary);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b => b.AddContent(0, titulo)));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Typo", typo);
        builder.AddComponentParameter(7, "Class", claseValor);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(0, valor)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits one header cell inside a region. The Style parameter is added only when estilo is not
    /// null, so plain columns carry no style attribute.
    /// </summary>
    private static void RenderColumna(RenderTreeBuilder builder, int sequence, string titulo, string? estilo = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        if (estilo != null)
        {
            builder.AddComponentParameter(1, "Style", estilo);
        }
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, titulo)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // ==========================================
    // OPERACIONES DE CARGA
    // ==========================================

    private async Task CargarEmpleadosAsync()
    {
        // Set before the await so the table spins during the call. The finally block clears it
        // even when the call fails.
        _loadingEmpleados = true;
        try
        {
            // Requests all employees, inactive ones included, because state filtering happens in
            // EmpleadosFiltrados and the cards count both groups.
            _empleados = await NominaService.ObtenerEmpleadosAsync(soloActivos: false);
        }
        catch (Exception ex)
        {
            // On failure _empleados keeps the previous list and the message goes to an error
            // snackbar.
            Snackbar.Add("Error al cargar colaboradores: " + ex.Message, Severity.Error);
        }
        finally
        {
            _loadingEmpleados = false;
        }
    }

    /// <summary>
    /// Handler for the month and year selects. It only forwards to the payroll load.
    /// </summary>
    private async Task OnMesAnoChanged()
    {
        await CargarNominaMesAsync();
    }

    private async Task CargarNominaMesAsync()
    {
        _loadingNomina = true;
        try
        {
            // The period lookup comes first. Receipts are fetched only when a period exists for
            // that year and month.
            _periodoActual = await NominaService.ObtenerPeriodoPorMesAnoAsync(_anioSeleccionado, _mesSeleccionado);
            if (_periodoActual != null)
            {
                _recibosMes = await NominaService.ObtenerNominaMensualAsync(_anioSeleccionado, _mesSeleccionado);
            }
            else
            {
                // No period: clear the receipts so the totals and the table reflect an empty
                // month.
                _recibosMes = new();
            }
        }
        catch (Exception ex)
        {
            // Errors are reported and not rethrown. The finally block still clears the loading
            // flag, so the refresh button comes back.
            Snackbar.Add("Error al cargar nómina del mes: " + ex.Message, Severity.Error);
        }
        finally
        {
            _loadingNomina = false;
        }
    }

    private async Task AbrirNominaMesAsync()
    {
        // The flag stays set for the whole call, including the reload that follows a successful
        // open.
        _isOpeningPeriod = true;
        try
        {
            await NominaService.AbrirNominaMesAsync(_anioSeleccionado, _mesSeleccionado);
            Snackbar.Add($"Nómina de {NombreMesSeleccionado} {_anioSeleccionado} abierta exitosamente.", Severity.Success);
            // After a successful open, the reload fetches the new period and its receipts, and the
            // table replaces the open-payroll card.
            await CargarNominaMesAsync();
        }
        catch (Exception ex)
        {
            // If opening fails, no reload happens and the open-payroll card stays.
            Snackbar.Add("Error al abrir la nómina: " + ex.Message, Severity.Error);
        }
        finally
        {
            _isOpeningPeriod = false;
        }
    }

    // ==========================================
    // MODALES (DIALOGS)
    // ==========================================

    private async Task AbrirModalNuevoEmpleadoAsync()
    {
        // No parameters, so the form opens for a new employee.
        var dialog = await DialogService.ShowAsync<ModalEmpleadoForm>("Registrar Nuevo Colaborador", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        // result is dereferenced with the null-forgiving operator. Any close that is not a cancel
        // counts as a saved change.
        if (!result!.Canceled)
        {
            // Employees always reload. The payroll reloads only when a period is already shown for
            // the selected month.
            await CargarEmpleadosAsync();
            if (_periodoActual != null)
            {
                await CargarNominaMesAsync();
            }
        }
    }

    private async Task AbrirModalEditarEmpleadoAsync(EmpleadoDto emp)
    {
        // The clicked employee is handed to the same form under the Empleado key.
        var parameters = new DialogParameters { ["Empleado"] = emp };
        var dialog = await DialogService.ShowAsync<ModalEmpleadoForm>($"Editar Colaborador: {emp.NombreCompleto}", parameters, new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        if (!result!.Canceled)
        {
            // Only employees reload after an edit. The payroll list keeps its current data until
            // the next payroll load.
            await CargarEmpleadosAsync();
        }
    }

    private async Task AbrirModalAjustarSalarioAsync(EmpleadoDto emp)
    {
        // The salary dialog receives the employee and uses the wider Medium width.
        var parameters = new DialogParameters { ["Empleado"] = emp };
        var dialog = await DialogService.ShowAsync<ModalAjustarSalario>("Ajustar Salario Base", parameters, new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        var result = await dialog.Result;
        if (!result!.Canceled)
        {
            // Employees reload, and the payroll reloads too when a period is loaded, so both views
            // are fetched again after the adjustment.
            await CargarEmpleadosAsync();
            if (_periodoActual != null)
            {
                await CargarNominaMesAsync();
            }
        }
    }

    private async Task ToggleEstadoEmpleadoAsync(EmpleadoDto emp)
    {
        try
        {
            // The service returns the updated employee, and its EstadoActivo picks the wording of
            // the info snackbar.
            var updated = await NominaService.ToggleEstadoEmpleadoAsync(emp.IdEmpleado);
            var estadoStr = updated.EstadoActivo ? "activado" : "inhabilitado";
            Snackbar.Add($"Colaborador {updated.NombreCompleto} {estadoStr}.", Severity.Info);
            // Reloads the whole list rather than patching the row, so counts, the badge and the
            // filters all see the new state.
            await CargarEmpleadosAsync();
        }
        catch (Exception ex)
        {
            // On error the list is left as it was and the message goes to an error snackbar.
            Snackbar.Add("Error al actualizar estado: " + ex.Message, Severity.Error);
        }
    }

    private async Task AbrirModalPagarReciboAsync(NominaEmpleadoMesDto recibo)
    {
        // The whole receipt goes to the payment dialog under the Recibo key.
        var parameters = new DialogParameters { ["Recibo"] = recibo };
        // CloseButton adds a close icon to this dialog only. The other dialogs here don't set it.
        var dialog = await DialogService.ShowAsync<ModalPagarReciboEmpleado>($"Pagar Sueldo: {recibo.NombreEmpleado}", parameters, new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true, CloseButton = true });
        var result = await dialog.Result;
        if (!result!.Canceled)
        {
            // A confirmed payment reloads the payroll, so the paid, pending and total figures
            // refresh.
            await CargarNominaMesAsync();
        }
    }

    private async Task AbrirModalDescuentoEmpleadoAsync(NominaEmpleadoMesDto recibo)
    {
        // The discount dialog receives the employee id, the employee name and the current period
        // id. IdPeriodo is passed as null when no period is loaded.
        var parameters = new DialogParameters 
        { 
            ["IdEmpleado"] = recibo.IdEmpleado, 
            ["NombreEmpleado"] = recibo.NombreEmpleado,
            ["IdPeriodo"] = _periodoActual?.IdPeriodo
        };
        var dialog = await DialogService.ShowAsync<ModalDescuentoEmpleado>($"Descontar a: {recibo.NombreEmpleado}", parameters, new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        var result = await dialog.Result;
        if (!result!.Canceled)
        {
            // A confirmed discount reloads the payroll, so the Descontado column and its total
            // refresh.
            await CargarNominaMesAsync();
        }
    }

    /// <summary>
    /// Maps each period state to a chip color. Any value outside the five listed states gets
    /// Color.Default.
    /// </summary>
    private Color ObtenerColorEstadoPeriodo(ZenvaRa.Nomina.Shared.Enums.EstadoPeriodoNomina estado)
    {
        return estado switch
        {
            ZenvaRa.Nomina.Shared.Enums.EstadoPeriodoNomina.Abierto => Color.Info,
            ZenvaRa.Nomina.Shared.Enums.EstadoPeriodoNomina.PendientePago => Color.Primary,
            ZenvaRa.Nomina.Shared.Enums.EstadoPeriodoNomina.PagoParcial => Color.Warning,
            ZenvaRa.Nomina.Shared.Enums.EstadoPeriodoNomina.Pagado => Color.Success,
            ZenvaRa.Nomina.Shared.Enums.EstadoPeriodoNomina.Cancelado => Color.Error,
            _ => Color.Default
        };
    }
}
