/*
 * Renders the customers page of the sales area as a hand-built Blazor render tree: a collapsible
 * banner of client counts, a filter bar with a state dropdown and a search box, and a MudTable of
 * clients with edit and delete buttons on each row. Data comes from
 * IComercialCrudService.GetClientesAsync into ClientesListado. ApplyFilter then derives
 * FilteredClientes from it using _filtroEstado and _searchString. The table binds only to that
 * derived list, while the banner and dropdown counts read the full one. Create, edit and delete
 * each go through a MudBlazor dialog, call the service, show a snackbar and reload the whole list,
 * so ApplyFilter must run after every change to the source list or to either filter value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OBBETIX.Desktop.Components.Forms.Common;
using OBBETIX.Desktop.Components.Forms.Ventas;
using OBBETIX.Desktop.Services.Comercial;
using OBBETIX.StoreLogic.Entities.Comercial;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.UI.Shared.Components.Common;

namespace OBBETIX.Desktop.Components.Pages.Ventas
{
    /// <summary>
    /// Makes the component a routable page at this fixed path with no route parameters, so the page
    /// takes no input from the URL.
    /// </summary>
    [Route("/ventas/clientes")]
    public class Clientes : ComponentBase
    {
        /// <summary>
        /// These services are set by the framework before OnInitializedAsync runs, so
        /// initialization and event handlers can use them, but a constructor cannot.
        /// </summary>
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private IComercialCrudService ComercialCrudService { get; set; }

        /// <summary>
        /// Full client list as last returned by the service. Each reload replaces the whole list
        /// rather than changing it in place. The KPI banner and dropdown labels count from this
        /// list, so their numbers ignore the active filters.
        /// </summary>
        private List<Cliente> ClientesListado = new();
        /// <summary>
        /// Filtered view that the table displays. Only ApplyFilter assigns it, and each call
        /// replaces it with a new list.
        /// </summary>
        private List<Cliente> FilteredClientes = new();
        /// <summary>
        /// Search text from the text field. When it is empty or only whitespace, ApplyFilter
        /// applies no text filter.
        /// </summary>
        private string _searchString = string.Empty;
        /// <summary>
        /// State filter: null lists all clients, true lists only those with Estado true, and false
        /// lists only those with Estado false. These three values match the dropdown items below.
        /// </summary>
        private bool? _filtroEstado = null;
        /// <summary>
        /// Starts true because the first render happens before the service call finishes, so the
        /// table opens showing its loading indicator.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Drives both the MudCollapse state and the icon and title of the toggle button in the
        /// filter bar.
        /// </summary>
        private bool _kpiBannerExpandido = true;

        /// <summary>
        /// Every Open call must be closed by the matching Close in nesting order. The sequence
        /// numbers are literal constants per call site, and Blazor's diff uses them to match frames
        /// between renders. A new frame needs a fresh unused number. Computing numbers at runtime
        /// or shifting existing ones makes the diff treat frames as new.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "app-screen-layout");

            // 1. Banner KPI Expandible
            builder.OpenComponent<MudCollapse>(2);
            // Read on every render, so flipping _kpiBannerExpandido and re-rendering is enough to
            // open or close the banner.
            builder.AddComponentParameter(3, "Expanded", _kpiBannerExpandido);
            // The banner holds three cards with the same layout: a caption, a bold value and a
            // tinted icon. Only the value expression, the text class and the icon differ.
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(banner =>
            {
                banner.OpenElement(5, "div");
                banner.AddAttribute(6, "class", "v2-kpi-banner mb-1");

                banner.OpenElement(7, "div");
                banner.AddAttribute(8, "class", "v2-kpi-card");
                banner.OpenElement(9, "div");
                banner.OpenComponent<MudText>(10);
                banner.AddComponentParameter(11, "Typo", Typo.caption);
                banner.AddComponentParameter(12, "Class", "u-text-muted d-block");
                banner.AddComponentParameter(13, "ChildContent", (RenderFragment)(t => t.AddContent(14, "TOTAL CLIENTES")));
                banner.CloseComponent();
                banner.OpenComponent<MudText>(15);
                banner.AddComponentParameter(16, "Typo", Typo.h6);
                banner.AddComponentParameter(17, "Class", "app-text-bold color-primary");
                banner.AddComponentParameter(18, "ChildContent", (RenderFragment)(t =>
                {
                    // Counts ClientesListado, not FilteredClientes. For example, with 10 clients
                    // of which 7 are active, the cards show 10 registrados, 7 activos and 3
                    // inactivos whatever the search or dropdown says.
                    t.AddContent(19, ClientesListado.Count);
                    t.AddContent(20, " registrados");
                }));
                banner.CloseComponent();
                banner.CloseElement();
                banner.OpenElement(21, "div");
                banner.AddAttribute(22, "class", "v2-kpi-icon");
                banner.OpenComponent<MudIcon>(23);
                banner.AddComponentParameter(24, "Icon", Icons.Material.Filled.People);
                banner.AddComponentParameter(25, "Size", Size.Small);
                banner.CloseComponent();
                banner.CloseElement();
                banner.CloseElement();

                banner.OpenElement(26, "div");
                banner.AddAttribute(27, "class", "v2-kpi-card");
                banner.OpenElement(28, "div");
                banner.OpenComponent<MudText>(29);
                banner.AddComponentParameter(30, "Typo", Typo.caption);
                banner.AddComponentParameter(31, "Class", "u-text-muted d-block");
                banner.AddComponentParameter(32, "ChildContent", (RenderFragment)(t => t.AddContent(33, "CLIENTES ACTIVOS")));
                banner.CloseComponent();
                banner.OpenComponent<MudText>(34);
                banner.AddComponentParameter(35, "Typo", Typo.h6);
                banner.AddComponentParameter(36, "Class", "app-text-bold color-success");
                banner.AddComponentParameter(37, "ChildContent", (RenderFragment)(t =>
                {
                    // Enumerates the full list again on each render. The dropdown labels below
                    // repeat the same counts.
                    t.AddContent(38, ClientesListado.Count(c => c.Estado));
                    t.AddContent(39, " activos");
                }));
                banner.CloseComponent();
                banner.CloseElement();
                banner.OpenElement(40, "div");
                banner.AddAttribute(41, "class", "v2-kpi-icon");
                // The inline style sets the icon colour and background for this card only. The
                // first card keeps whatever the v2-kpi-icon class gives it.
                banner.AddAttribute(42, "style", "color: #10b981; background: rgba(16, 185, 129, 0.12);");
                banner.OpenComponent<MudIcon>(43);
                banner.AddComponentParameter(44, "Icon", Icons.Material.Filled.CheckCircle);
                banner.AddComponentParameter(45, "Size", Size.Small);
                banner.CloseComponent();
                banner.CloseElement();
                banner.CloseElement();

                banner.OpenElement(46, "div");
                banner.AddAttribute(47, "class", "v2-kpi-card");
                banner.OpenElement(48, "div");
                banner.OpenComponent<MudText>(49);
                banner.AddComponentParameter(50, "Typo", Typo.caption);
                banner.AddComponentParameter(51, "Class", "u-text-muted d-block");
                banner.AddComponentParameter(52, "ChildContent", (RenderFragment)(t => t.AddContent(53, "CLIENTES INACTIVOS")));
                banner.CloseComponent();
                banner.OpenComponent<MudText>(54);
                banner.AddComponentParameter(55, "Typo", Typo.h6);
                banner.AddComponentParameter(56, "Class", "app-text-bold color-warning");
                banner.AddComponentParameter(57, "ChildContent", (RenderFragment)(t =>
                {
                    // Together with the active count this always adds up to the total, because
                    // Estado is a plain bool with no third state.
                    t.AddContent(58, ClientesListado.Count(c => !c.Estado));
                    t.AddContent(59, " inactivos");
                }));
                banner.CloseComponent();
                banner.CloseElement();
                banner.OpenElement(60, "div");
                banner.AddAttribute(61, "class", "v2-kpi-icon");
                banner.AddAttribute(62, "style", "color: #f59e0b; background: rgba(245, 158, 11, 0.12);");
                banner.OpenComponent<MudIcon>(63);
                banner.AddComponentParameter(64, "Icon", Icons.Material.Filled.PersonOff);
                banner.AddComponentParameter(65, "Size", Size.Small);
                banner.CloseComponent();
                banner.CloseElement();
                banner.CloseElement();

                banner.CloseElement();
            }));
            builder.CloseComponent();

            // 2. Barra de Filtros
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "app-card-container pa-2 mb-1");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "app-filter-bar");

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "app-filter-bar-left");
            // The dropdown is typed bool? so that null can stand for all clients. ValueChanged
            // goes to SetFiltroEstado, and because the callback is created with this as receiver,
            // the page re-renders after it runs.
            builder.OpenComponent<AppDropdownFilter<bool?>>(72);
            builder.AddComponentParameter(73, "FilterLabel", "Listar:");
            builder.AddComponentParameter(74, "Value", _filtroEstado);
            builder.AddComponentParameter(75, "ValueChanged", EventCallback.Factory.Create<bool?>(this, SetFiltroEstado));
            builder.AddComponentParameter(76, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudSelectItem<bool?>>(77);
                items.AddComponentParameter(78, "Value", null);
                items.AddComponentParameter(79, "ChildContent", (RenderFragment)(t =>
                {
                    t.AddContent(80, "Todos (");
                    t.AddContent(81, ClientesListado.Count);
                    t.AddContent(82, ")");
                }));
                items.CloseComponent();
                items.OpenComponent<MudSelectItem<bool?>>(83);
                // Selecting this item passes true to SetFiltroEstado, which keeps only clients
                // whose Estado is true.
                items.AddComponentParameter(84, "Value", (bool?)true);
                items.AddComponentParameter(85, "ChildContent", (RenderFragment)(t =>
                {
                    t.AddContent(86, "Activos (");
                    t.AddContent(87, ClientesListado.Count(c => c.Estado));
                    t.AddContent(88, ")");
                }));
                items.CloseComponent();
                items.OpenComponent<MudSelectItem<bool?>>(89);
                items.AddComponentParameter(90, "Value", (bool?)false);
                items.AddComponentParameter(91, "ChildContent", (RenderFragment)(t =>
                {
                    t.AddContent(92, "Inactivos (");
                    t.AddContent(93, ClientesListado.Count(c => !c.Estado));
                    t.AddContent(94, ")");
                }));
                items.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "app-filter-bar-right");
            builder.OpenComponent<MudTextField<string>>(97);
            builder.AddComponentParameter(98, "Placeholder", "Buscar por documento o nombre...");
            builder.AddComponentParameter(99, "Margin", Margin.Dense);
            builder.AddComponentParameter(100, "Variant", Variant.Outlined);
            // Value and ValueChanged are wired separately rather than bound two-way.
            // OnSearchChanged stores the text and refilters in one step.
            builder.AddComponentParameter(101, "Value", _searchString);
            builder.AddComponentParameter(102, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearchChanged));
            // Immediate makes the field report each change as the user types rather than when
            // focus leaves, so ApplyFilter runs on every keystroke.
            builder.AddComponentParameter(103, "Immediate", true);
            builder.AddComponentParameter(104, "Adornment", Adornment.Start);
            builder.AddComponentParameter(105, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddComponentParameter(106, "Class", "app-search-input");
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(107);
            builder.AddComponentParameter(108, "Variant", Variant.Filled);
            builder.AddComponentParameter(109, "Color", Color.Primary);
            builder.AddComponentParameter(110, "Size", Size.Small);
            builder.AddComponentParameter(111, "StartIcon", Icons.Material.Filled.PersonAdd);
            // Opens the create dialog. After a successful save, that method reloads the list.
            builder.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateDialogAsync));
            builder.AddComponentParameter(113, "ChildContent", (RenderFragment)(t => t.AddContent(114, "Nuevo Cliente")));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(115);
            builder.AddComponentParameter(116, "Icon", Icons.Material.Filled.Refresh);
            builder.AddComponentParameter(117, "Color", Color.Default);
            builder.AddComponentParameter(118, "Size", Size.Small);
            builder.AddComponentParameter(119, "Title", "Recargar lista");
            // Re-fetches through ReloadDataAsync, which reapplies the current dropdown and search
            // values rather than clearing them.
            builder.AddComponentParameter(120, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadDataAsync));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(121);
            builder.AddComponentParameter(122, "Icon", _kpiBannerExpandido ? Icons.Material.Filled.KeyboardArrowUp : Icons.Material.Filled.KeyboardArrowDown);
            builder.AddComponentParameter(123, "Color", Color.Primary);
            builder.AddComponentParameter(124, "Size", Size.Small);
            builder.AddComponentParameter(125, "Title", _kpiBannerExpandido ? "Contraer resumen KPI" : "Expandir resumen KPI");
            // The lambda only flips the flag. The re-render that follows the EventCallback updates
            // the collapse, this icon and its title together.
            builder.AddComponentParameter(126, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _kpiBannerExpandido = !_kpiBannerExpandido; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // 3. Tabla Elegante corporativa Premium
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "compra-table-container flex-grow-1");
            builder.OpenComponent<MudTable<Cliente>>(129);
            // Receives FilteredClientes as it was at render time. Because ApplyFilter assigns a
            // new list, each refilter hands the table a new reference on the next render.
            builder.AddComponentParameter(130, "Items", FilteredClientes);
            builder.AddComponentParameter(131, "Dense", true);
            builder.AddComponentParameter(132, "Hover", true);
            builder.AddComponentParameter(133, "Striped", true);
            builder.AddComponentParameter(134, "Elevation", 0);
            builder.AddComponentParameter(135, "FixedHeader", true);
            builder.AddComponentParameter(136, "Height", "100%");
            // Shows the table's loading indicator while ReloadDataAsync has set _loading and not
            // yet cleared it.
            builder.AddComponentParameter(137, "Loading", _loading);
            builder.AddComponentParameter(138, "Class", "v2-table-header");
            builder.AddComponentParameter(139, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(140);
                // The header widths add up to 100 percent (14+25+14+18+17+6+6). The header order
                // must stay in step with the MudTd order in RowTemplate.
                header.AddComponentParameter(141, "Style", "width: 14%;");
                header.AddComponentParameter(142, "ChildContent", (RenderFragment)(t => t.AddContent(143, "N° Documento")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(144);
                header.AddComponentParameter(145, "Style", "width: 25%;");
                header.AddComponentParameter(146, "ChildContent", (RenderFragment)(t => t.AddContent(147, "Nombre Completo / Razón Social")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(148);
                header.AddComponentParameter(149, "Style", "width: 14%;");
                header.AddComponentParameter(150, "ChildContent", (RenderFragment)(t => t.AddContent(151, "Teléfono")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(152);
                header.AddComponentParameter(153, "Style", "width: 18%;");
                header.AddComponentParameter(154, "ChildContent", (RenderFragment)(t => t.AddContent(155, "Correo")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(156);
                header.AddComponentParameter(157, "Style", "width: 17%;");
                header.AddComponentParameter(158, "ChildContent", (RenderFragment)(t => t.AddContent(159, "Dirección")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(160);
                header.AddComponentParameter(161, "Style", "width: 6%;");
                header.AddComponentParameter(162, "ChildContent", (RenderFragment)(t => t.AddContent(163, "Estado")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(164);
                header.AddComponentParameter(165, "Style", "width: 6%; text-align: right;");
                header.AddComponentParameter(166, "ChildContent", (RenderFragment)(t => t.AddContent(167, "Acciones")));
                header.CloseComponent();
            }));
            // RowTemplate is invoked once for each item, with the client as context. The cell
            // closures and button lambdas capture that context, so each row shows and acts on its
            // own client.
            builder.AddComponentParameter(168, "RowTemplate", (RenderFragment<Cliente>)(context => row =>
            {
                row.OpenComponent<MudTd>(169);
                row.AddComponentParameter(170, "DataLabel", "Documento");
                row.AddComponentParameter(171, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenElement(172, "strong");
                    cell.AddAttribute(173, "class", "color-primary");
                    // Documento and NombreCompleto are rendered as they are. The optional fields
                    // below fall back to a dash.
                    cell.AddContent(174, context.Documento);
                    cell.CloseElement();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(175);
                row.AddComponentParameter(176, "DataLabel", "Nombre");
                row.AddComponentParameter(177, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenElement(178, "span");
                    cell.AddAttribute(179, "class", "app-text-bold");
                    cell.AddContent(180, context.NombreCompleto);
                    cell.CloseElement();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(181);
                row.AddComponentParameter(182, "DataLabel", "Teléfono");
                // The null-coalescing operator covers only null, so an empty Telefono renders an
                // empty cell rather than a dash. The same holds for Correo and Direccion.
                row.AddComponentParameter(183, "ChildContent", (RenderFragment)(cell => cell.AddContent(184, context.Telefono ?? "-")));
                row.CloseComponent();

                row.OpenComponent<MudTd>(185);
                row.AddComponentParameter(186, "DataLabel", "Correo");
                row.AddComponentParameter(187, "ChildContent", (RenderFragment)(cell => cell.AddContent(188, context.Correo ?? "-")));
                row.CloseComponent();

                row.OpenComponent<MudTd>(189);
                row.AddComponentParameter(190, "DataLabel", "Dirección");
                row.AddComponentParameter(191, "ChildContent", (RenderFragment)(cell => cell.AddContent(192, context.Direccion ?? "-")));
                row.CloseComponent();

                row.OpenComponent<MudTd>(193);
                row.AddComponentParameter(194, "DataLabel", "Estado");
                row.AddComponentParameter(195, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudChip<string>>(196);
                    cell.AddComponentParameter(197, "Size", (Size?)Size.Small);
                    // Active clients get a Success-coloured chip reading Activo. Inactive clients
                    // get a Default-coloured chip reading Inactivo.
                    cell.AddComponentParameter(198, "Color", (Color?)(context.Estado ? Color.Success : Color.Default));
                    cell.AddComponentParameter(199, "ChildContent", (RenderFragment)(t => t.AddContent(200, context.Estado ? "Activo" : "Inactivo")));
                    cell.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(201);
                row.AddComponentParameter(202, "DataLabel", "Acciones");
                row.AddComponentParameter(203, "Class", "text-right");
                row.AddComponentParameter(204, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudStack>(205);
                    cell.AddComponentParameter(206, "Row", true);
                    cell.AddComponentParameter(207, "Justify", (Justify?)Justify.FlexEnd);
                    cell.AddComponentParameter(208, "Spacing", 1);
                    cell.AddComponentParameter(209, "ChildContent", (RenderFragment)(actions =>
                    {
                        actions.OpenComponent<MudIconButton>(210);
                        actions.AddComponentParameter(211, "Icon", Icons.Material.Filled.Edit);
                        actions.AddComponentParameter(212, "Size", Size.Small);
                        actions.AddComponentParameter(213, "Color", Color.Primary);
                        actions.AddComponentParameter(214, "Title", "Editar cliente");
                        // Passes the row's own client object. OpenEditDialogAsync copies it before
                        // the dialog sees it.
                        actions.AddComponentParameter(215, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditDialogAsync(context)));
                        actions.CloseComponent();
                        actions.OpenComponent<MudIconButton>(216);
                        actions.AddComponentParameter(217, "Icon", Icons.Material.Filled.Delete);
                        actions.AddComponentParameter(218, "Size", Size.Small);
                        actions.AddComponentParameter(219, "Color", Color.Error);
                        actions.AddComponentParameter(220, "Title", "Eliminar cliente");
                        // Passes the row's client to the confirmation flow. Nothing is deleted
                        // until the user confirms.
                        actions.AddComponentParameter(221, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeleteAsync(context)));
                        actions.CloseComponent();
                    }));
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));
            // Shown whenever FilteredClientes is empty. That includes the case where clients exist
            // but none match the dropdown and search, even though the text speaks of no registered
            // clients.
            builder.AddComponentParameter(222, "NoRecordsContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<MudText>(223);
                empty.AddComponentParameter(224, "Typo", Typo.body2);
                empty.AddComponentParameter(225, "Align", Align.Center);
                empty.AddComponentParameter(226, "Class", "pa-6 u-text-muted");
                empty.AddComponentParameter(227, "ChildContent", (RenderFragment)(t => t.AddContent(228, "No se encontraron clientes registrados.")));
                empty.CloseComponent();
            }));
            builder.AddComponentParameter(229, "PagerContent", (RenderFragment)(pager =>
            {
                // The pager is added with no parameters and is placed inside the table's pager
                // slot.
                pager.OpenComponent<AppTablePager>(230);
                pager.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Blazor renders once when this method first awaits, which shows the loading state. It
        /// renders again when the method completes, which shows the fetched rows.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await ReloadDataAsync();
        }

        /// <summary>
        /// Sets loading, fetches, refilters and then clears loading. Create, edit, delete and the
        /// refresh button all end here, so the table and counts always come from a fresh fetch
        /// rather than from local edits.
        /// </summary>
        private async Task ReloadDataAsync()
        {
            // Set first so that, when the refresh button calls this method, the render at the
            // first await shows the loading indicator.
            _loading = true;
            ClientesListado = await ComercialCrudService.GetClientesAsync();
            // Must follow the fetch. Without it, FilteredClientes would still hold objects from
            // the previous list while the counts showed the new one.
            ApplyFilter();
            // Cleared only after filtering, so the render that drops the loading indicator already
            // has the final rows.
            _loading = false;
        }

        /// <summary>
        /// Stores the dropdown choice and refilters immediately. The existing search text is kept,
        /// so both filters apply together.
        /// </summary>
        private void SetFiltroEstado(bool? estado)
        {
            _filtroEstado = estado;
            ApplyFilter();
        }

        /// <summary>
        /// Called on each keystroke because Immediate is set. It keeps the dropdown filter as it
        /// is.
        /// </summary>
        private void OnSearchChanged(string text)
        {
            _searchString = text;
            ApplyFilter();
        }

        /// <summary>
        /// Builds a lazy query over ClientesListado, narrowing first by state and then by text, and
        /// materializes it once. For example, with _filtroEstado true and search "ana", the result
        /// holds only active clients whose Documento, NombreCompleto, Telefono or Correo contains
        /// "ana" in any letter case.
        /// </summary>
        private void ApplyFilter()
        {
            var data = ClientesListado.AsEnumerable();

            // HasValue is what separates all clients (null) from only inactive ones (false).
            // Testing the value alone would not tell the two apart.
            if (_filtroEstado.HasValue)
            {
                data = data.Where(c => c.Estado == _filtroEstado.Value);
            }

            // Whitespace-only text skips this filter. Other text is not trimmed, so a leading
            // space becomes part of the substring that must match.
            if (!string.IsNullOrWhiteSpace(_searchString))
            {
                // Ordinal, case-insensitive substring match on four fields. Direccion is not
                // searched. Telefono and Correo are null-checked, while Documento and
                // NombreCompleto are read directly, so this filter relies on those two being set.
                data = data.Where(c =>
                    c.Documento.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ||
                    c.NombreCompleto.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ||
                    (c.Telefono != null && c.Telefono.Contains(_searchString, StringComparison.OrdinalIgnoreCase)) ||
                    (c.Correo != null && c.Correo.Contains(_searchString, StringComparison.OrdinalIgnoreCase)));
            }

            // ToList runs the query now. The lambdas read _filtroEstado and _searchString when
            // enumerated, so materializing here fixes the result to the current values.
            FilteredClientes = data.ToList();
        }

        /// <summary>
        /// Opens the form on a blank Cliente and persists the result only if the user saves.
        /// </summary>
        private async Task OpenCreateDialogAsync()
        {
            var parameters = new DialogParameters<ClienteFormDialog> { { x => x.Model, new Cliente() } };
            var dialog = await DialogService.ShowAsync<ClienteFormDialog>("Nuevo Cliente", parameters);
            // Awaiting Result suspends this handler until the dialog closes, whether it is saved
            // or cancelled.
            var result = await dialog.Result;

            // Saves only when the dialog was not cancelled and returned a Cliente. Any other Data
            // is ignored. The page, not the dialog, calls the service, and the same upsert serves
            // both create and edit.
            if (result != null && !result.Canceled && result.Data is Cliente savedCliente)
            {
                await ComercialCrudService.UpsertClienteAsync(savedCliente);
                Snackbar.Add("Cliente registrado correctamente", Severity.Success);
                // Reloads from the service instead of adding the object locally, so any values the
                // service assigns during the save appear in the table.
                await ReloadDataAsync();
            }
        }

        private async Task OpenEditDialogAsync(Cliente cliente)
        {
            // Copies the row field by field. Changes the dialog makes to its Model then affect
            // this copy, and the object shown in the table stays unchanged unless the save goes
            // through and the reload replaces it.
            var cloned = new Cliente
            {
                IdCliente = cliente.IdCliente,
                Documento = cliente.Documento,
                NombreCompleto = cliente.NombreCompleto,
                Telefono = cliente.Telefono,
                Correo = cliente.Correo,
                Direccion = cliente.Direccion,
                Estado = cliente.Estado
            };

            // The copy keeps IdCliente, which tells this upsert apart from the create path, where
            // the new Cliente is built without setting it.
            var parameters = new DialogParameters<ClienteFormDialog> { { x => x.Model, cloned } };
            var dialog = await DialogService.ShowAsync<ClienteFormDialog>("Editar Cliente", parameters);
            var result = await dialog.Result;

            // Same save rule as the create path. Only the snackbar text differs.
            if (result != null && !result.Canceled && result.Data is Cliente savedCliente)
            {
                await ComercialCrudService.UpsertClienteAsync(savedCliente);
                Snackbar.Add("Cliente actualizado correctamente", Severity.Success);
                await ReloadDataAsync();
            }
        }

        private async Task ConfirmDeleteAsync(Cliente cliente)
        {
            // The message names the client by NombreCompleto, and the confirm button is relabelled
            // for deletion.
            var parameters = new DialogParameters<ConfirmActionDialog>
            {
                { x => x.Message, $"¿Está seguro de eliminar al cliente '{cliente.NombreCompleto}'?" },
                { x => x.ConfirmText, "Eliminar" }
            };

            var dialog = await DialogService.ShowAsync<ConfirmActionDialog>("Confirmar Eliminación", parameters);
            var result = await dialog.Result;

            // A confirmation needs no Data, only the absence of cancellation.
            if (result != null && !result.Canceled)
            {
                // The boolean result picks the outcome. True is reported as a deletion. False is
                // reported as a switch to Inactivo because the client has sales history. Both
                // branches reload, so the row either disappears or shows its new state, and the
                // counts update.
                bool hardDeleted = await ComercialCrudService.DeleteClienteAsync(cliente.IdCliente);
                if (hardDeleted)
                {
                    Snackbar.Add("Cliente eliminado correctamente", Severity.Success);
                    await ReloadDataAsync();
                }
                else
                {
                    Snackbar.Add("Se cambió el estado a Inactivo porque el cliente registra historial de ventas", Severity.Info);
                    await ReloadDataAsync();
                }
            }
        }
    }
}
