/*
 * Renders the permissions page at /rbac/permisos, which lists permissions from IRbacService and
 * creates new ones, building the markup by hand with RenderTreeBuilder. OnInitializedAsync loads
 * the list into _permisos, and the table reads its rows from that field. Three text fields write
 * into the _nuevo* fields through ValueChanged callbacks. The Agregar button runs CrearAsync,
 * which sends those values, clears them, shows a snackbar and reloads the list. Each helper wraps
 * its output in a region, so every call can number its frames from zero and only the caller's seq
 * has to differ.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Rbac.Shared.DTOs;
using ZenvaRa.Rbac.Shared.Services;

namespace ZenvaRa.Rbac.UI.Components.Pages;

[Route("/rbac/permisos")]
public class PermisosPage : ComponentBase
{
    /// <summary>
    /// Raw SVG markup passed as the Icon parameter of MudIcon in the header.
    /// </summary>
    private const string IconoPermisos = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M21,10h-8.35C11.83,7.67,9.61,6,7,6c-3.31,0-6,2.69-6,6s2.69,6,6,6c2.61,0,4.83-1.67,5.65-4H13l2,2l2-2l2,2l4-4.04L21,10z M7,15c-1.65,0-3-1.35-3-3c0-1.65,1.35-3,3-3s3,1.35,3,3C10,13.65,8.65,15,7,15z\"/></g>";

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IRbacService RbacService { get; set; } = default!;

    /// <summary>
    /// Empty until the first load finishes, so the table first renders with no rows. CargarAsync
    /// replaces the whole list instead of editing it.
    /// </summary>
    private List<PermisoDto> _permisos = new();
    private string _nuevoCodigo = string.Empty;
    private string _nuevoModulo = string.Empty;
    private string _nuevaDescripcion = string.Empty;

    protected override async Task OnInitializedAsync()
    {
        await CargarAsync();
    }

    /// <summary>
    /// Nothing is caught here, so a failing service call propagates to whichever caller awaited it,
    /// OnInitializedAsync or CrearAsync.
    /// </summary>
    private async Task CargarAsync()
    {
        var r = await RbacService.ObtenerPermisosAsync();
        _permisos = r;
    }
    private async Task CrearAsync()
    {
        // A blank or whitespace-only code makes the click do nothing, with no message. Módulo and
        // Descripción may still be empty.
        if (string.IsNullOrWhiteSpace(_nuevoCodigo)) return;
        try
        {
            await RbacService.CrearPermisoAsync(new CrearPermisoDto
            {
                Codigo = _nuevoCodigo,
                Modulo = _nuevoModulo,
                Descripcion = _nuevaDescripcion
            });
            // The fields are cleared only after the service call succeeds. If it throws, the typed
            // values stay in the form so the user can retry.
            _nuevoCodigo = string.Empty;
            _nuevoModulo = string.Empty;
            _nuevaDescripcion = string.Empty;
            Snackbar.Add("Permiso creado.", Severity.Success);
            // The reload sits inside the try, so a failure while refreshing is also reported with
            // the "Error al crear" prefix, even though the permission was already created.
            await CargarAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error al crear: " + ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals that must stay unique and in order within each builder,
    /// because Blazor diffs frames by sequence. Do not compute them at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

        builder.OpenComponent<MudPaper>(2);
        builder.AddComponentParameter(3, "Elevation", 0);
        builder.AddComponentParameter(4, "Class", "pa-3 rounded-xl bradanex-panel");
        // The method group is cast to RenderFragment so it can be passed as ChildContent.
        // RenderEncabezado is static because it reads only the constant.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderEncabezado);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(6);
        builder.AddComponentParameter(7, "Elevation", 0);
        builder.AddComponentParameter(8, "Class", "rounded-xl overflow-hidden bradanex-panel");
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)RenderContenido);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private static void RenderEncabezado(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex align-center gap-2");

        b.OpenComponent<MudIcon>(2);
        b.AddComponentParameter(3, "Icon", IconoPermisos);
        b.AddComponentParameter(4, "Color", Color.Primary);
        b.CloseComponent();

        b.OpenElement(5, "div");
        // The seq values 6 and 7 separate the two regions that AgregarTexto opens, since both use
        // the same inner numbers 0 to 3.
        AgregarTexto(b, 6, Typo.subtitle1, "font-weight-bold bradanex-text-primary", "Permisos");
        AgregarTexto(b, 7, Typo.caption, "bradanex-text-muted", "Catálogo de permisos atómicos del sistema.");
        b.CloseElement();

        b.CloseElement();
    }

    private void RenderContenido(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pa-3 d-flex align-center gap-2 flex-wrap");
        AgregarCampoTexto(b, 2, "Código (ej. Ventas.Crear)", null, _nuevoCodigo, v => _nuevoCodigo = v);
        AgregarCampoTexto(b, 3, "Módulo", null, _nuevoModulo, v => _nuevoModulo = v);
        AgregarCampoTexto(b, 4, "Descripción", "flex-grow-1", _nuevaDescripcion, v => _nuevaDescripcion = v);

        b.OpenComponent<MudButton>(5);
        b.AddComponentParameter(6, "Variant", Variant.Filled);
        b.AddComponentParameter(7, "Color", Color.Primary);
        b.AddComponentParameter(8, "StartIcon", Icons.Material.Filled.Add);
        // Passing this as the receiver makes the page re-render after CrearAsync completes, which
        // shows the cleared fields and the reloaded table.
        b.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CrearAsync));
        b.AddComponentParameter(10, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Agregar")));
        b.CloseComponent();
        b.CloseElement();

        b.OpenComponent<MudTable<PermisoDto>>(11);
        b.AddComponentParameter(12, "Items", _permisos);
        b.AddComponentParameter(13, "Dense", true);
        b.AddComponentParameter(14, "Hover", true);
        b.AddComponentParameter(15, "Elevation", 0);
        b.AddComponentParameter(16, "HeaderContent", (RenderFragment)RenderEncabezadoTabla);
        // MudTable calls this fragment factory once for each item in _permisos.
        b.AddComponentParameter(17, "RowTemplate", (RenderFragment<PermisoDto>)RenderFila);
        b.CloseComponent();
    }

    private static void RenderEncabezadoTabla(RenderTreeBuilder b)
    {
        AgregarTh(b, 0, "Código", null);
        AgregarTh(b, 1, "Módulo", null);
        AgregarTh(b, 2, "Descripción", null);
        AgregarTh(b, 3, "Especial", "bradanex-w-90 bradanex-td-center");
    }

    /// <summary>
    /// Each returned fragment captures its own permiso, so a row renders the values of the item it
    /// was created for.
    /// </summary>
    private static RenderFragment RenderFila(PermisoDto permiso) => b =>
    {
        b.OpenComponent<MudTd>(0);
        b.AddComponentParameter(1, "ChildContent", (RenderFragment)(t => AgregarChip(t, 0, permiso.Codigo, Color.Default)));
        b.CloseComponent();

        b.OpenComponent<MudTd>(2);
        b.AddComponentParameter(3, "ChildContent", (RenderFragment)(t => t.AddContent(0, permiso.Modulo)));
        b.CloseComponent();

        b.OpenComponent<MudTd>(4);
        b.AddComponentParameter(5, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenElement(0, "span");
            t.AddAttribute(1, "class", "app-text-bold");
            t.AddContent(2, permiso.Descripcion);
            t.CloseElement();
        }));
        b.CloseComponent();

        b.OpenComponent<MudTd>(6);
        b.AddComponentParameter(7, "Class", "bradanex-td-center");
        b.AddComponentParameter(8, "ChildContent", (RenderFragment)(t =>
            AgregarChip(t, 0, permiso.EsEspecial ? "Sí" : "No", permiso.EsEspecial ? Color.Warning : Color.Default)));
        b.CloseComponent();
    };

    private static void AgregarTexto(RenderTreeBuilder b, int seq, Typo typo, string clase, string texto)
    {
        // The region gives the inner frames their own sequence scope, so 0 to 3 can repeat across
        // calls without clashing.
        b.OpenRegion(seq);
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", typo);
        b.AddComponentParameter(2, "Class", clase);
        b.AddComponentParameter(3, "ChildContent", (RenderFragment)(t => t.AddContent(0, texto)));
        b.CloseComponent();
        b.CloseRegion();
    }

    private void AgregarCampoTexto(RenderTreeBuilder b, int seq, string etiqueta, string? clase, string valor, Action<string> asignar)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudTextField<string>>(0);
        b.AddComponentParameter(1, "Label", etiqueta);
        b.AddComponentParameter(2, "Variant", Variant.Outlined);
        b.AddComponentParameter(3, "Margin", Margin.Dense);
        // When clase is null, the Class parameter is not passed at all. Skipping sequence 4 is
        // allowed because sequences only need to increase.
        if (clase is not null)
        {
            b.AddComponentParameter(4, "Class", clase);
        }
        b.AddComponentParameter(5, "Value", valor);
        // Each keystroke-driven change calls asignar to update the matching field. The re-render
        // triggered by the receiver then feeds the new value back through Value.
        b.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, asignar));
        b.CloseComponent();
        b.CloseRegion();
    }

    private static void AgregarTh(RenderTreeBuilder b, int seq, string texto, string? clase)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudTh>(0);
        if (clase is not null)
        {
            b.AddComponentParameter(1, "Class", clase);
        }
        b.AddComponentParameter(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, texto)));
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>
    /// texto may be null, and AddContent accepts it, so a permission without a code still renders
    /// an empty chip.
    /// </summary>
    private static void AgregarChip(RenderTreeBuilder b, int seq, string? texto, Color color)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudChip<string>>(0);
        b.AddComponentParameter(1, "Size", Size.Small);
        b.AddComponentParameter(2, "Variant", Variant.Text);
        b.AddComponentParameter(3, "Color", color);
        b.AddComponentParameter(4, "ChildContent", (RenderFragment)(t => t.AddContent(0, texto)));
        b.CloseComponent();
        b.CloseRegion();
    }
}
