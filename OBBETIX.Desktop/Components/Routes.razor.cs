/*
 * Builds the app's routing in code. A Router searches the MauiProgram assembly and every assembly
 * in _modulosAdicionales for routable pages, and shows NotFound when no route matches. A matched
 * route renders inside MainLayout, followed by FocusOnNavigate.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using ZenvaRa.Catalogo.UI.Components.Pages;
using ZenvaRa.Caja.UI.Components.Pages;
using ZenvaRa.Moneda.UI.Components.Pages;
using OBBETIX.Desktop.Components.Layout;
using ZenvaRa.Terceros.UI.Components.Pages;
using ZenvaRa.Rbac.UI.Components.Pages;
using ZenvaRa.Empresa.UI.Components.Pages;
using ZenvaRa.Finanzas.UI.Components.Pages;
using ZenvaRa.Auditoria.UI.Pages;
using ZenvaRa.Impuestos.UI.Pages;
using ZenvaRa.Tesoreria.UI.Pages;
using ZenvaRa.ActivosFijos.UI.Pages;
using ZenvaRa.Prestamos.UI.Pages;
using ZenvaRa.Socios.UI.Pages;
using ZenvaRa.Nomina.UI.Pages;
using ZenvaRa.Compras.UI.Pages;
using OBBETIX.Desktop.Components.Pages;
using OBBETIX.Desktop.Components.Pages.Inventario;

namespace OBBETIX.Desktop.Components;

// Assemblies de módulos Razor que deben incluirse en el Router
// para que sus componentes sean renderizables dentro de las páginas hospedadas.
public class Routes : ComponentBase
{
    /// <summary>
    /// Each page type is used only to reach its assembly. A page in any other assembly gets no
    /// route.
    /// </summary>
    private static readonly Assembly[] _modulosAdicionales = new[]
    {
        typeof(FinanzasPage).Assembly,
        typeof(EmpresaConfigPage).Assembly,
        typeof(ClientesPage).Assembly,
        typeof(ProductosPage).Assembly,
        typeof(PermisosPage).Assembly,
        typeof(SesionesCajaPage).Assembly,
        typeof(MonedasPage).Assembly,
        typeof(BitacoraAuditoriaPage).Assembly,
        typeof(ConfiguracionFiscalPage).Assembly,
        typeof(CuentasBancariasBs5Page).Assembly,
        typeof(CatalogoActivosPage).Assembly,
        typeof(PrestamosDashboardPage).Assembly,
        typeof(DirectorioSociosPage).Assembly,
        typeof(EmpleadosPage).Assembly,
        typeof(VerCompras).Assembly
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers must stay fixed for each source position so diffing can match frames.
        // They need not be contiguous, as the skipped 8 shows.
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, nameof(Router.AppAssembly), typeof(MauiProgram).Assembly);
        builder.AddComponentParameter(2, nameof(Router.AdditionalAssemblies), _modulosAdicionales);
        builder.AddComponentParameter(3, nameof(Router.NotFoundPage), typeof(NotFound));
        // Found takes a RenderFragment<RouteData>, so it is set with AddAttribute and an explicit
        // cast. The inner builder writes into the Router's output.
        builder.AddAttribute(4, nameof(Router.Found), (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(5);
            found.AddComponentParameter(6, nameof(RouteView.RouteData), routeData);
            found.AddComponentParameter(7, nameof(RouteView.DefaultLayout), typeof(MainLayout));
            found.CloseComponent();
            // After each navigation, focus moves to the page's first element matching "h1".
            found.OpenComponent<FocusOnNavigate>(9);
            found.AddComponentParameter(10, nameof(FocusOnNavigate.RouteData), routeData);
            found.AddComponentParameter(11, nameof(FocusOnNavigate.Selector), "h1");
            found.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
