/*
 * Renders a client directory page, built in code rather than markup, that loads clients from the
 * injected terceros service, lists them in a table and lets the user add or delete one.
 * Initialization calls CargarAsync, which toggles _cargando around the fetch so RenderContenido
 * shows a spinner instead of the table while the request runs. CrearAsync and EliminarAsync call
 * the service, report the outcome through the snackbar and then reload the whole list rather than
 * editing _clientes locally. The two text fields write into _nuevoDocumento and _nuevoNombre
 * through ValueChanged callbacks, and CrearAsync reads those fields when the button is clicked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Terceros.Shared.DTOs;
using ZenvaRa.Terceros.Shared.Services;

namespace ZenvaRa.Terceros.UI.Components.Pages;

[Route("/terceros/clientes")]
public class ClientesPage : ComponentBase
{
    /// <summary>
    /// Both services are supplied by dependency injection; the null-forgiving initializer only
    /// silences nullability warnings until injection sets them.
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private ITercerosService TercerosService { get; set; } = null!;

    /// <summary>
    /// Replaced as a whole by each successful load; a failed load leaves the previous list in
    /// place.
    /// </summary>
    private List<ClienteDto> _clientes = new();
    /// <summary>
    /// Bound to the Documento field and cleared only after a successful create.
    /// </summary>
    private string _nuevoDocumento = string.Empty;
    private string _nuevoNombre = string.Empty;
    /// <summary>
    /// Starts true so the first render, which happens before the initial load finishes, shows the
    /// spinner instead of an empty table.
    /// </summary>
    private bool _cargando = true;

    /// <summary>
    /// Root layout is a flex column holding two panels, the header and the content, each passed to
    /// MudPaper as a ChildContent fragment built by a method below.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

        builder.OpenComponent<MudPaper>(2);
        builder.AddComponentParameter(3, "Elevation", 0);
        builder.AddComponentParameter(4, "Class", "pa-3 rounded-xl bradanex-panel");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderEncabezado);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(6);
        builder.AddComponentParameter(7, "Elevation", 0);
        builder.AddComponentParameter(8, "Class", "rounded-xl overflow-hidden bradanex-panel");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)RenderContenido);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center gap-2");

        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", Icons.Material.Filled.People);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        AgregarTexto(builder, 6, Typo.h6, "font-weight-bold bradanex-text-primary", "Clientes");
        AgregarTexto(builder, 7, Typo.caption, "bradanex-text-muted", "Directorio de clientes registrados.");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the creation form first, then either the loading indicator or the table, so the form
    /// stays on screen while data loads.
    /// </summary>
    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pa-3 d-flex align-center gap-2 flex-wrap");
        // The lambdas write straight into the page's fields, and because the callback is created
        // with this component as receiver, each edit also re-renders the page.
        AgregarCampo(builder, 2, "Documento", null, _nuevoDocumento, valor => _nuevoDocumento = valor);
        AgregarCampo(builder, 3, "Nombre completo", "flex-grow-1", _nuevoNombre, valor => _nuevoNombre = valor);

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "StartIcon", Icons.Material.Filled.Add);
        // Bound to this component so the page re-renders after CrearAsync completes; a blank field
        // makes the click a no-op.
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CrearAsync));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Agregar")));
        builder.CloseComponent();
        builder.CloseElement();

        // The early return skips the table entirely; sequence numbers 10 to 15 and 16 onward stay
        // distinct so the renderer can diff the two branches.
        if (_cargando)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "pa-8 d-flex justify-center align-center gap-3");
            builder.OpenComponent<MudProgressCircular>(12);
            builder.AddComponentParameter(13, "Color", Color.Primary);
            builder.AddComponentParameter(14, "Indeterminate", true);
            builder.CloseComponent();
            AgregarTexto(builder, 15, Typo.body1, "bradanex-text-muted", "Cargando clientes...");
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<MudTable<ClienteDto>>(16);
        builder.AddComponentParameter(17, "Items", _clientes);
        builder.AddComponentParameter(18, "Dense", true);
        builder.AddComponentParameter(19, "Hover", true);
        builder.AddComponentParameter(20, "Elevation", 0);
        builder.AddComponentParameter(21, "HeaderContent", (RenderFragment)RenderCabeceraTabla);
        // MudTable calls RenderFila once per item in _clientes to build each row.
        builder.AddComponentParameter(22, "RowTemplate", (RenderFragment<ClienteDto>)RenderFila);
        builder.CloseComponent();
    }

    private static void RenderCabeceraTabla(RenderTreeBuilder builder)
    {
        AgregarCabecera(builder, 0, "Documento", null);
        AgregarCabecera(builder, 1, "Nombre", null);
        AgregarCabecera(builder, 2, "Contacto", null);
        AgregarCabecera(builder, 3, "Estado", "bradanex-w-90 bradanex-td-center");
        AgregarCabecera(builder, 4, "Acciones", "bradanex-w-90 bradanex-td-center");
    }

    /// <summary>
    /// Builds five cells per client: document chip, bold name, contact lines, status chip and
    /// delete button; sequence numbers restart at 0 inside each nested fragment because every
    /// fragment is its own render scope.
    /// </summary>
    private RenderFragment RenderFila(ClienteDto cliente) => builder =>
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b =>
            AgregarChip(b, 0, Color.Default, cliente.Documento)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "app-text-bold");
            b.AddContent(2, cliente.NombreCompleto);
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
        {
            // Phone and e-mail each get their own line only when non-blank, so a client with
            // neither yields an empty cell.
            if (!string.IsNullOrWhiteSpace(cliente.Telefono))
            {
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "bradanex-desc");
                b.AddContent(2, cliente.Telefono);
                b.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(cliente.Correo))
            {
                b.OpenElement(3, "div");
                b.AddAttribute(4, "class", "bradanex-desc");
                b.AddContent(5, cliente.Correo);
                b.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(6);
        builder.AddComponentParameter(7, "Class", "bradanex-td-center");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b =>
            AgregarChip(b, 0, cliente.Estado ? Color.Success : Color.Default, cliente.Estado ? "Activo" : "Inactivo")));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(9);
        builder.AddComponentParameter(10, "Class", "bradanex-td-center");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudTooltip>(0);
            b.AddComponentParameter(1, "Text", "Eliminar");
            b.AddAttribute(2, "ChildContent", (RenderFragment)(boton =>
            {
                boton.OpenComponent<MudIconButton>(0);
                boton.AddComponentParameter(1, "Icon", Icons.Material.Filled.Delete);
                boton.AddComponentParameter(2, "Size", Size.Small);
                boton.AddComponentParameter(3, "Color", Color.Error);
                // The lambda captures this row's cliente, so each button deletes its own client.
                boton.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EliminarAsync(cliente)));
                boton.CloseComponent();
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Wraps the field in a region so its internal sequence numbers start at 0 without colliding
    /// with the caller's numbering; secuencia positions the whole region.
    /// </summary>
    private void AgregarCampo(RenderTreeBuilder builder, int secuencia, string etiqueta, string? clase, string valor, Action<string> alCambiar)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", etiqueta);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        // Class is left out rather than passed as null when no extra CSS is wanted; the Documento
        // field takes this path.
        if (clase is not null)
            builder.AddComponentParameter(4, "Class", clase);
        builder.AddComponentParameter(5, "Value", valor);
        // Two-way binding by hand: Value feeds the current string, and ValueChanged routes edits
        // through alCambiar into the backing field.
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, alCambiar));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same region pattern as AgregarCampo; texto is captured by the ChildContent lambda.
    /// </summary>
    private static void AgregarTexto(RenderTreeBuilder builder, int secuencia, Typo typo, string clase, string texto)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", typo);
        builder.AddComponentParameter(2, "Class", clase);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, texto)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AgregarCabecera(RenderTreeBuilder builder, int secuencia, string texto, string? clase)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudTh>(0);
        if (clase is not null)
            builder.AddComponentParameter(1, "Class", clase);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, texto)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders texto as a small text-variant chip in the given color; used for the document and
    /// status cells.
    /// </summary>
    private static void AgregarChip(RenderTreeBuilder builder, int secuencia, Color color, string? texto)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddComponentParameter(2, "Variant", Variant.Text);
        builder.AddComponentParameter(3, "Color", color);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b => b.AddContent(0, texto)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Runs once when the component is first initialized; the spinner is already showing because
    /// _cargando starts true.
    /// </summary>
    protected override async Task OnInitializedAsync() => await CargarAsync();

    private async Task CargarAsync()
    {
        _cargando = true;
        // Forces a render before the await so the spinner also appears on reloads triggered by
        // create or delete, where _cargando was false.
        StateHasChanged();
        try
        {
            // The filter passed to the service has SoloActivos set to false, and the Estado column
            // renders both states.
            _clientes = await TercerosService.ObtenerClientesAsync(new TercerosFiltroDto { SoloActivos = false });
        }
        catch (Exception ex)
        {
            // The error is shown as a snackbar and the old list stays displayed.
            Snackbar.Add($"Error al cargar clientes: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Runs on success and failure alike so the page never stays stuck on the spinner.
            _cargando = false;
            StateHasChanged();
        }
    }

    private async Task CrearAsync()
    {
        // Both fields must contain non-whitespace text; otherwise the click does nothing and shows
        // no message.
        if (string.IsNullOrWhiteSpace(_nuevoDocumento) || string.IsNullOrWhiteSpace(_nuevoNombre))
            return;

        try
        {
            await TercerosService.CrearClienteAsync(new CrearClienteDto
            {
                Documento = _nuevoDocumento,
                NombreCompleto = _nuevoNombre
            });
            // Inputs are cleared only after the service call returns, so a failed create keeps
            // what the user typed.
            _nuevoDocumento = string.Empty;
            _nuevoNombre = string.Empty;
            Snackbar.Add("Cliente creado.", Severity.Success);
            // Reloads from the service so the new client appears in the table.
            await CargarAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al crear: {ex.Message}", Severity.Error);
        }
    }

    /// <summary>
    /// Deletes by IdCliente and then reloads; if the call throws, a snackbar reports it and the
    /// list and table are left unchanged.
    /// </summary>
    private async Task EliminarAsync(ClienteDto cliente)
    {
        try
        {
            await TercerosService.EliminarClienteAsync(cliente.IdCliente);
            Snackbar.Add("Cliente eliminado.", Severity.Success);
            await CargarAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al eliminar: {ex.Message}", Severity.Error);
        }
    }
}
