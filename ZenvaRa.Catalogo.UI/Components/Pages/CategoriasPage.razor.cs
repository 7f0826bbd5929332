/*
 * Renders a catalogue page that lists categories in a table, adds a category from a text field and
 * deletes one per row, building all markup in C# through RenderTreeBuilder. BuildRenderTree lays
 * out two panels: BuildEncabezado fills the header panel, and BuildContenido fills the body panel,
 * handing the table header and each row to BuildCabeceraTabla and BuildFila. The fields
 * _categorias, _nuevaNombre and _cargando are the shared state: event handlers change them and
 * each re-render reads them. Every create or delete goes through ICatalogoService, then calls
 * CargarAsync to reload the whole list, with outcomes reported through the snackbar.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Catalogo.Shared.DTOs;
using ZenvaRa.Catalogo.Shared.Services;

namespace ZenvaRa.Catalogo.UI.Components.Pages;

[Route("/catalogo/categorias")]
public class CategoriasPage : ComponentBase
{
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private ICatalogoService CatalogoService { get; set; } = default!;

    /// <summary>
    /// Starts empty so the table has a list to bind before the first load; CargarAsync replaces it
    /// wholesale, and a failed load leaves whatever it held before.
    /// </summary>
    private List<CategoriaDto> _categorias = new();
    /// <summary>
    /// Kept in step with the text field through ValueChanged; CrearAsync clears it only after the
    /// service call succeeds, so a failed create leaves the typed text in place.
    /// </summary>
    private string _nuevaNombre = string.Empty;
    /// <summary>
    /// Starts true so the first render, which can happen before the initial load finishes, shows
    /// the spinner instead of an empty table.
    /// </summary>
    private bool _cargando = true;

    /// <summary>
    /// Sequence numbers are literal constants tied to each source position so Blazor's diff can
    /// match frames between renders; they must not be computed at runtime. Numbers inside a child
    /// fragment belong to that fragment's own builder, so they never clash with those at this
    /// level.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

        builder.OpenComponent<MudPaper>(2);
        builder.AddComponentParameter(3, "Elevation", 0);
        builder.AddComponentParameter(4, "Class", "pa-3 rounded-xl bradanex-panel");
        // Passed as a method-group RenderFragment, so BuildEncabezado runs later inside MudPaper's
        // own render with its own builder.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildEncabezado);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(25);
        builder.AddComponentParameter(26, "Elevation", 0);
        builder.AddComponentParameter(27, "Class", "rounded-xl overflow-hidden bradanex-panel");
        builder.AddAttribute(28, "ChildContent", (RenderFragment)BuildContenido);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex align-center gap-2");

        builder.OpenComponent<MudIcon>(8);
        builder.AddComponentParameter(9, "Icon", Icons.Material.Filled.Category);
        builder.AddComponentParameter(10, "Color", Color.Primary);
        builder.CloseComponent();

        builder.OpenElement(12, "div");

        builder.OpenComponent<MudText>(13);
        builder.AddComponentParameter(14, "Typo", Typo.h6);
        builder.AddComponentParameter(15, "Class", "font-weight-bold bradanex-text-primary");
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(17, "Categorías")));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(19);
        builder.AddComponentParameter(20, "Typo", Typo.caption);
        builder.AddComponentParameter(21, "Class", "bradanex-text-muted");
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(23, "Agrupación lógica de productos del catálogo.")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildContenido(RenderTreeBuilder builder)
    {
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "pa-3 d-flex align-center gap-2 flex-wrap");

        builder.OpenComponent<MudTextField<string>>(31);
        builder.AddComponentParameter(32, "Label", "Nueva categoría");
        builder.AddComponentParameter(33, "Variant", Variant.Outlined);
        builder.AddComponentParameter(34, "Margin", Margin.Dense);
        builder.AddComponentParameter(35, "Immediate", true);
        builder.AddComponentParameter(36, "Value", _nuevaNombre);
        // Together with Value this forms a manual two-way binding; with Immediate set, the value
        // updates as the user types, so _nuevaNombre is current when Agregar is clicked.
        builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _nuevaNombre = valor));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(39);
        builder.AddComponentParameter(40, "Variant", Variant.Filled);
        builder.AddComponentParameter(41, "Color", Color.Primary);
        builder.AddComponentParameter(42, "StartIcon", Icons.Material.Filled.Add);
        // Passing this as receiver makes the page re-render once CrearAsync's task completes, on
        // top of the StateHasChanged calls inside CargarAsync.
        builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CrearAsync));
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(45, "Agregar")));
        builder.CloseComponent();

        builder.CloseElement();

        // While loading, the table is swapped for a spinner and caption; the add field and button
        // above stay rendered either way.
        if (_cargando)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "pa-8 d-flex justify-center align-center gap-3");

            builder.OpenComponent<MudProgressCircular>(48);
            builder.AddComponentParameter(49, "Color", Color.Primary);
            builder.AddComponentParameter(50, "Indeterminate", true);
            builder.CloseComponent();

            builder.OpenComponent<MudText>(52);
            builder.AddComponentParameter(53, "Typo", Typo.body1);
            builder.AddComponentParameter(54, "Class", "bradanex-text-muted");
            builder.AddAttribute(55, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(56, "Cargando categorías...")));
            builder.CloseComponent();

            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<MudTable<CategoriaDto>>(57);
            builder.AddComponentParameter(58, "Items", _categorias);
            builder.AddComponentParameter(59, "Dense", true);
            builder.AddComponentParameter(60, "Hover", true);
            builder.AddComponentParameter(61, "Elevation", 0);
            builder.AddComponentParameter(62, "HeaderContent", (RenderFragment)BuildCabeceraTabla);
            // A nested lambda: for each item the table supplies, it returns a fragment that calls
            // BuildFila with that item, so every row renders and handles clicks with its own
            // categoria.
            builder.AddComponentParameter(76, "RowTemplate", (RenderFragment<CategoriaDto>)(categoria => fila => BuildFila(fila, categoria)));
            builder.CloseComponent();
        }
    }

    private void BuildCabeceraTabla(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(63);
        builder.AddAttribute(64, "ChildContent", (RenderFragment)(celda => celda.AddContent(65, "Nombre")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(67);
        builder.AddComponentParameter(68, "Class", "bradanex-w-90 bradanex-td-center");
        builder.AddAttribute(69, "ChildContent", (RenderFragment)(celda => celda.AddContent(70, "Estado")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(72);
        builder.AddComponentParameter(73, "Class", "bradanex-w-90 bradanex-td-center");
        builder.AddAttribute(74, "ChildContent", (RenderFragment)(celda => celda.AddContent(75, "Acciones")));
        builder.CloseComponent();
    }

    private void BuildFila(RenderTreeBuilder builder, CategoriaDto categoria)
    {
        builder.OpenComponent<MudTd>(77);
        builder.AddAttribute(78, "ChildContent", (RenderFragment)(celda => celda.AddContent(79, categoria.Nombre)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(81);
        builder.AddComponentParameter(82, "Class", "bradanex-td-center");
        builder.AddAttribute(83, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenComponent<MudChip<string>>(84);
            celda.AddComponentParameter(85, "Size", Size.Small);
            // Estado true gives a green "Activa" chip; false gives a default-coloured "Inactiva"
            // chip.
            celda.AddComponentParameter(86, "Color", categoria.Estado ? Color.Success : Color.Default);
            celda.AddComponentParameter(87, "Variant", Variant.Text);
            celda.AddAttribute(88, "ChildContent", (RenderFragment)(chip => chip.AddContent(89, categoria.Estado ? "Activa" : "Inactiva")));
            celda.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(91);
        builder.AddComponentParameter(92, "Class", "bradanex-td-center");
        builder.AddAttribute(93, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenComponent<MudTooltip>(94);
            celda.AddComponentParameter(95, "Text", "Eliminar");
            celda.AddAttribute(96, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(97);
                tooltip.AddComponentParameter(98, "Icon", Icons.Material.Filled.Delete);
                tooltip.AddComponentParameter(99, "Size", Size.Small);
                tooltip.AddComponentParameter(100, "Color", Color.Error);
                // The lambda closes over this row's categoria, so clicking deletes that row's
                // IdCategoria and not another row's.
                tooltip.AddComponentParameter(101, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EliminarAsync(categoria)));
                tooltip.CloseComponent();
            }));
            celda.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs the first load; the framework can render between its awaits, which is why _cargando
    /// starts true.
    /// </summary>
    protected override async Task OnInitializedAsync() => await CargarAsync();

    private async Task CargarAsync()
    {
        // Setting the flag and rendering before the await makes the spinner appear on reloads
        // after create or delete, when _cargando would otherwise already be false.
        _cargando = true;
        StateHasChanged();
        try
        {
            // soloActivas: true is passed on every load, including the reloads after create and
            // delete.
            _categorias = await CatalogoService.ObtenerCategoriasAsync(soloActivas: true);
        }
        catch (Exception ex)
        {
            // Load failures are reported here and not rethrown, so callers such as CrearAsync
            // never see them.
            Snackbar.Add($"Error al cargar categorías: {ex.Message}", Severity.Error);
        }
        finally
        {
            // The finally block clears the flag whether the load succeeded or threw, so the
            // spinner never stays up after an error.
            _cargando = false;
            StateHasChanged();
        }
    }

    private async Task CrearAsync()
    {
        // Empty or whitespace-only input returns silently with no call and no message; any other
        // text, e.g. " Ropa ", is sent exactly as typed.
        if (string.IsNullOrWhiteSpace(_nuevaNombre)) return;
        try
        {
            await CatalogoService.CrearCategoriaAsync(new CrearCategoriaDto { Nombre = _nuevaNombre });
            _nuevaNombre = string.Empty;
            Snackbar.Add("Categoría creada.", Severity.Success);
            // CargarAsync catches its own errors, so if the reload fails after a successful create
            // the user sees "Categoría creada." plus a load error, not "Error al crear".
            await CargarAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al crear: {ex.Message}", Severity.Error);
        }
    }

    private async Task EliminarAsync(CategoriaDto categoria)
    {
        try
        {
            // Only the id is sent; the row is not removed locally, and the table shows the
            // deletion only through the reload that follows.
            await CatalogoService.EliminarCategoriaAsync(categoria.IdCategoria);
            Snackbar.Add("Categoría eliminada.", Severity.Success);
            await CargarAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al eliminar: {ex.Message}", Severity.Error);
        }
    }
}
