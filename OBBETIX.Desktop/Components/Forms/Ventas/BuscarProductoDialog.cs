// ================================================================
//  BuscarProductoDialog.cs
// ================================================================
using OBBETIX.Desktop.Models.Inventario;
using OBBETIX.Desktop.Services.Inventario;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Forms.Ventas;

/// <summary>
/// Shows a MudBlazor dialog where the user searches products by text and picks one. A search runs
/// once on initialization and again whenever the filter text changes. Each search asks the injected
/// search service for active products only, and out-of-stock products are still included. A counter
/// drops results from searches that a newer one has overtaken. The markup is built by hand in
/// BuildRenderTree: a filter field, a results table with a select button on each row, and a close
/// button. Choosing a row closes the dialog with DialogResult.Ok holding that row's Producto, while
/// Cerrar cancels it.
/// </summary>
public class BuscarProductoDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the hosting MudBlazor dialog, and both Select and Cancel close through it, so
    /// the component only works when opened as a dialog.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject]
    private IProductoSearchService ProductoSearchService { get; set; } = null!;

    /// <summary>
    /// Starts empty, so the first search on initialization sends an empty string to the service,
    /// and what comes back then is up to the service.
    /// </summary>
    private string Filtro { get; set; } = string.Empty;
    private List<ProductoSearchResult> Resultados { get; set; } = new();
    /// <summary>
    /// Starts true so the table shows its loading state on the first render, before the first
    /// search has returned.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Sequence number of the most recently started search, which is incremented before every
    /// service call and compared once the call returns.
    /// </summary>
    private int _busqueda;

    protected override async Task OnInitializedAsync()
    {
        // Fills the table before the user types anything.
        await CargarResultadosAsync();
    }

    /// <summary>
    /// Wired to the text field's ValueChanged, so the field's value flows back into Filtro here
    /// before the new search reads it.
    /// </summary>
    private async Task OnFiltroChanged(string text)
    {
        Filtro = text;
        await CargarResultadosAsync();
    }

    private async Task CargarResultadosAsync()
    {
        // The handler yields at the await below, so the component can re-render while the search
        // runs and the table shows its loading bar.
        _loading = true;
        // For example, typing "a" and then "ab" starts searches numbered 1 and 2. If search 1
        // returns last, 1 no longer equals _busqueda (2) and its results are discarded.
        var busqueda = ++_busqueda;
        // soloConStock is false, so products with zero stock still appear, marked by the red stock
        // chip.
        var resultados = await ProductoSearchService.BuscarPorTextoAsync(Filtro, soloActivos: true, soloConStock: false);
        // A search that a newer keystroke has overtaken leaves the results and the flag to it.
        if (busqueda != _busqueda) return;
        Resultados = resultados;
        _loading = false;
        // Forces a re-render with the new results, because this method also runs from
        // OnInitializedAsync and not only from event handlers.
        StateHasChanged();
    }

    /// <summary>
    /// Receives the Producto entity, not the ProductoSearchResult wrapper, so that entity is what
    /// the caller finds in the dialog result's data.
    /// </summary>
    private void Select(OBBETIX.StoreLogic.Entities.Inventario.Producto item)
    {
        MudDialog.Close(DialogResult.Ok(item));
    }

    private void Cancel()
    {
        // Closes the dialog with a cancelled result, so the caller gets no product.
        MudDialog.Cancel();
    }

    /// <summary>
    /// The sequence numbers are fixed literals tied to each position in the tree, because the
    /// renderer diffs frames by them. New elements need their own unused constants, not computed
    /// values.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "app-search-dialog");
        // The title is an icon followed by the literal heading text, placed in the dialog's
        // TitleContent slot.
        builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(3);
            title.AddComponentParameter(4, "Typo", Typo.h6);
            title.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenComponent<MudIcon>(6);
                text.AddComponentParameter(7, "Icon", Icons.Material.Filled.Search);
                text.AddComponentParameter(8, "Class", "mr-2");
                text.CloseComponent();
                text.AddMarkupContent(9, "\r\n            Buscar Producto o Presentación\r\n        ");
            }));
            title.CloseComponent();
        }));
        builder.AddAttribute(10, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(11);
            content.AddComponentParameter(12, "Spacing", 2);
            content.AddAttribute(13, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudTextField<string>>(14);
                stack.AddComponentParameter(15, "Placeholder", "Escanea o escribe código, nombre, ingrediente o presentación...");
                stack.AddComponentParameter(16, "Margin", Margin.Dense);
                stack.AddComponentParameter(17, "Variant", Variant.Outlined);
                // Value and ValueChanged together form a manual two-way binding with Filtro.
                stack.AddComponentParameter(18, "Value", Filtro);
                stack.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, OnFiltroChanged));
                // Immediate makes the field report each change as the user types, rather than only
                // when focus leaves, which drives a search per keystroke.
                stack.AddComponentParameter(20, "Immediate", true);
                stack.AddComponentParameter(21, "Adornment", Adornment.Start);
                stack.AddComponentParameter(22, "AdornmentIcon", Icons.Material.Filled.Search);
                stack.CloseComponent();

                stack.OpenComponent<MudTable<ProductoSearchResult>>(24);
                // The list is replaced as a whole after each finished search, never changed in
                // place.
                stack.AddComponentParameter(25, "Items", Resultados);
                stack.AddComponentParameter(26, "Dense", true);
                stack.AddComponentParameter(27, "Hover", true);
                stack.AddComponentParameter(28, "Bordered", true);
                // Bound to the flag, so the loading indicator stays on until the latest search has
                // stored its results.
                stack.AddComponentParameter(29, "Loading", _loading);
                stack.AddComponentParameter(30, "Breakpoint", Breakpoint.Sm);
                stack.AddAttribute(31, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(32);
                    header.AddAttribute(33, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(34, "Código")));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(36);
                    header.AddAttribute(37, "ChildContent", (RenderFragment)(th => th.AddContent(38, "Producto / Detalle")));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(40);
                    header.AddAttribute(41, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(42, "Presentación Coincidente")));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(44);
                    header.AddAttribute(45, "ChildContent", (RenderFragment)(th => th.AddContent(46, "Stock Base")));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(48);
                    header.AddAttribute(49, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(50, "Acción")));
                    header.CloseComponent();
                }));
                // The template runs once per result, and every nested lambda captures that row's
                // context.
                stack.AddAttribute(51, "RowTemplate", (RenderFragment<ProductoSearchResult>)(context => row =>
                {
                    row.OpenComponent<MudTd>(52);
                    row.AddComponentParameter(53, "DataLabel", "Código");
                    row.AddAttribute(54, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudStack>(55);
                        td.AddComponentParameter(56, "Row", true);
                        td.AddComponentParameter(57, "AlignItems", (AlignItems?)AlignItems.Center);
                        td.AddComponentParameter(58, "Spacing", 1);
                        td.AddAttribute(59, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<MudText>(60);
                            cell.AddComponentParameter(61, "Typo", Typo.body2);
                            cell.AddComponentParameter(62, "Class", "app-text-semibold");
                            cell.AddAttribute(63, "ChildContent", (RenderFragment)(t => t.AddContent(64, context.Producto.Codigo)));
                            cell.CloseComponent();
                            // The "Exacto" chip appears only for results the service marked as
                            // exact matches.
                            if (context.EsCoincidenciaExacta)
                            {
                                cell.OpenComponent<MudChip<string>>(65);
                                cell.AddComponentParameter(66, "Size", (Size?)Size.Small);
                                cell.AddComponentParameter(67, "Color", (Color?)Color.Success);
                                cell.AddComponentParameter(68, "Variant", (Variant?)Variant.Filled);
                                cell.AddAttribute(69, "ChildContent", (RenderFragment)(t => t.AddContent(70, "Exacto")));
                                cell.CloseComponent();
                            }
                        }));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(72);
                    row.AddComponentParameter(73, "DataLabel", "Producto");
                    row.AddAttribute(74, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudText>(75);
                        td.AddComponentParameter(76, "Typo", Typo.body2);
                        td.AddComponentParameter(77, "Class", "app-text-bold");
                        td.AddAttribute(78, "ChildContent", (RenderFragment)(t => t.AddContent(79, context.Producto.NombreProducto)));
                        td.CloseComponent();
                        // The description line is left out when it is null, empty or whitespace.
                        if (!string.IsNullOrWhiteSpace(context.Producto.Descripcion))
                        {
                            td.OpenComponent<MudText>(80);
                            td.AddComponentParameter(81, "Typo", Typo.caption);
                            td.AddComponentParameter(82, "Color", Color.Secondary);
                            td.AddAttribute(83, "ChildContent", (RenderFragment)(t => t.AddContent(84, context.Producto.Descripcion)));
                            td.CloseComponent();
                        }
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(86);
                    row.AddComponentParameter(87, "DataLabel", "Presentación");
                    row.AddAttribute(88, "ChildContent", (RenderFragment)(td =>
                    {
                        // When the result carries no PresentacionCoincidente, the column reads
                        // "Unidad Base" instead of a presentation description.
                        if (context.PresentacionCoincidente != null)
                        {
                            td.OpenComponent<MudText>(89);
                            td.AddComponentParameter(90, "Typo", Typo.body2);
                            td.AddAttribute(91, "ChildContent", (RenderFragment)(t => t.AddContent(92, context.PresentacionCoincidente.Descripcion)));
                            td.CloseComponent();
                            // The barcode line, prefixed "EAN: ", is shown only when the matched
                            // presentation has a non-blank barcode.
                            if (!string.IsNullOrWhiteSpace(context.PresentacionCoincidente.CodigoBarras))
                            {
                                td.OpenComponent<MudText>(93);
                                td.AddComponentParameter(94, "Typo", Typo.caption);
                                td.AddComponentParameter(95, "Class", "mud-text-secondary");
                                td.AddAttribute(96, "ChildContent", (RenderFragment)(t =>
                                {
                                    t.AddContent(97, "EAN: ");
                                    t.AddContent(98, context.PresentacionCoincidente.CodigoBarras);
                                }));
                                td.CloseComponent();
                            }
                        }
                        else
                        {
                            td.OpenComponent<MudText>(99);
                            td.AddComponentParameter(100, "Typo", Typo.caption);
                            td.AddComponentParameter(101, "Class", "mud-text-secondary");
                            td.AddAttribute(102, "ChildContent", (RenderFragment)(t => t.AddContent(103, "Unidad Base")));
                            td.CloseComponent();
                        }
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(105);
                    row.AddComponentParameter(106, "DataLabel", "Stock");
                    row.AddAttribute(107, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudChip<string>>(108);
                        td.AddComponentParameter(109, "Size", (Size?)Size.Small);
                        // The chip is green when StockActual is above zero and red otherwise. A
                        // stock of 5 gives Success, while 0 or a negative value gives Error.
                        td.AddComponentParameter(110, "Color", (Color?)(context.Producto.StockActual > 0 ? Color.Success : Color.Error));
                        td.AddAttribute(111, "ChildContent", (RenderFragment)(t => t.AddContent(112, context.Producto.StockActual)));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(114);
                    row.AddAttribute(115, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudButton>(116);
                        td.AddComponentParameter(117, "Variant", Variant.Filled);
                        td.AddComponentParameter(118, "Color", Color.Primary);
                        td.AddComponentParameter(119, "Size", Size.Small);
                        // The closure captures this row's context, so each button selects its own
                        // product.
                        td.AddComponentParameter(120, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(context.Producto)));
                        td.AddAttribute(121, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(122, "\r\n                            Seleccionar\r\n                        ")));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(123, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(124);
            actions.AddComponentParameter(125, "Variant", Variant.Text);
            // Cerrar goes through Cancel, so closing this way never returns a product.
            actions.AddComponentParameter(126, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(127, "ChildContent", (RenderFragment)(t => t.AddContent(128, "Cerrar")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
