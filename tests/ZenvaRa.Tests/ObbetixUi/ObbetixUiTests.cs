/*
 * Starts the OBBETIX app through MauiProgram.CreateMauiApp over a temp data folder per test
 * instance. Through the registered services it checks how permissions resolve for an
 * administrator, a role and per-user overrides, and which hub tabs the main layout links. It also
 * checks that a permissions dialog cannot save after a failed load and that settings survive a
 * second start. Arrancar must come first, because the data folder and printer list are environment
 * variables read during startup. Tests that need a signed-in user go through
 * CrearUsuarioEnSesionAsync.
 */
using System.Reflection;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Hosting;
using OBBETIX.Desktop;
using OBBETIX.Desktop.Services.Abastecimiento;
using OBBETIX.Desktop.Services.Configuracion;
using OBBETIX.Desktop.Services.Finanzas;
using OBBETIX.Desktop.Services.Printing;
using OBBETIX.Desktop.Services.Seguridad;
using OBBETIX.Desktop.Services.Theme;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Seguridad;
using Microsoft.AspNetCore.Components.WebView.Maui;
using OBBETIX.Desktop.Components.Layout;
using OBBETIX.Desktop.Components.Forms.Seguridad;
using MudBlazor;
using MudBlazor.Services;
using ZenvaRa.Tests.Caja;
using ZenvaRa.Tests.Obbetix;

namespace ZenvaRa.Tests.ObbetixUi;

/// <summary>
/// Reglas de permisos que usan la navegacion y el hub, y los trabajos de las pestanas del hub, a traves
/// de los servicios tal como MauiProgram los registra (misma coleccion que ArranqueObbetixTests: el
/// arranque lee LocalApplicationData del entorno).
/// </summary>
[Collection(nameof(ArranqueObbetixTests))]
public class ObbetixUiTests
{
    /// <summary>
    /// Created per test instance, so each test starts on an empty data folder. The restart test
    /// reuses it across two starts.
    /// </summary>
    private readonly string _carpeta = Directory.CreateTempSubdirectory("obbetix-ui-").FullName;

    private MauiApp Arrancar()
    {
        // IMPRESORAS names the printers the app lists and IMPRESORAS_CARPETA where their jobs are
        // written. Both must be set before CreateMauiApp reads them.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _carpeta);
        Environment.SetEnvironmentVariable("IMPRESORAS", "Tickets;Etiquetas");
        Environment.SetEnvironmentVariable("IMPRESORAS_CARPETA", Path.Combine(_carpeta, "impresiones"));
        return MauiProgram.CreateMauiApp();
    }

    /// <summary>Un rol con nombre y permisos dados y un usuario de ese rol que queda con la sesion abierta.</summary>
    private static async Task<Usuario> CrearUsuarioEnSesionAsync(IServiceProvider sp, string nombreRol, params string[] permisosRol)
    {
        var crud = sp.GetRequiredService<ISeguridadCrudService>();
        await crud.UpsertRolAsync(new Rol { Descripcion = nombreRol });
        // The role is looked up by the name just saved to get its generated id, and Single throws
        // if two roles share that name.
        var rol = (await crud.GetRolesAsync()).Single(r => r.Descripcion == nombreRol);
        var permisos = sp.GetRequiredService<IAuthorizationPermissionService>();
        await permisos.GuardarPermisosRolAsync(rol.IdRol, permisosRol);

        // The document number is set to the role name so the user can be picked out again below.
        await crud.UpsertUsuarioAsync(new Usuario { Documento = nombreRol, NombreCompleto = "Carlos Caja", Correo = "c@t.pe", Contrasena = "x", IdRol = rol.IdRol, Estado = true });
        var usuario = (await crud.GetUsuariosAsync()).Single(u => u.Documento == nombreRol);
        // Session permissions are reloaded only after this user becomes current, so the session
        // holds the new role's grants.
        await sp.GetRequiredService<IUserSessionService>().SetCurrentUserAsync(usuario);
        await permisos.RecargarPermisosSesionActivaAsync();
        return usuario;
    }

    [Fact]
    public async Task Administrador_VeTodoElCatalogo()
    {
        using var scope = Arrancar().Services.CreateScope();
        var sp = scope.ServiceProvider;
        // After the initial administrator is created and session permissions are reloaded, every
        // catalog code and the NOMINA module must be granted.
        await sp.GetRequiredService<IUserSessionService>().CrearAdministradorInicialAsync("1", "Ana", "a@t.pe", "clave");
        var permisos = sp.GetRequiredService<IAuthorizationPermissionService>();
        await permisos.RecargarPermisosSesionActivaAsync();

        Assert.True(permisos.HasAdministrativeAccess());
        Assert.All(permisos.CatalogRegistry.ObtenerCatalogoCompleto(), p => Assert.True(permisos.HasPermission(p.Codigo), p.Codigo));
        Assert.True(permisos.HasModuleAccess("NOMINA"));
    }

    [Fact]
    public async Task Rol_VeSoloSusPermisos()
    {
        using var scope = Arrancar().Services.CreateScope();
        var sp = scope.ServiceProvider;
        // The role gets two codes, and anything else stays denied, including other actions in the
        // same module and the NOMINA module.
        await CrearUsuarioEnSesionAsync(sp, "Cajero", "Ventas.POS.Acceso", "Inventario.Productos.Ver");
        var permisos = sp.GetRequiredService<IAuthorizationPermissionService>();

        Assert.True(permisos.HasPermission("Ventas.POS.Acceso"));
        Assert.True(permisos.HasPermission("Inventario.Productos.Ver"));
        Assert.False(permisos.HasPermission("Inventario.Productos.Crear"));
        Assert.False(permisos.HasModuleAccess("NOMINA"));
        Assert.False(permisos.HasAdministrativeAccess());
    }

    [Fact]
    public async Task Menu_EnlazaCadaSeccionDelHub_QueElUsuarioPuedeAbrir()
    {
        // Only the startup is needed here. Each render builds its own collection from
        // BlazorWebViewHost.ServiciosDeLaApp and signs in a user of the given role with
        // Admin.Configuracion.Ver before rendering.
        Arrancar();
        var tabs = new[] { "gastos", "bancos", "finanzas", "socios", "capital", "nomina", "prestamos", "empresa", "pos", "formas-pago", "monedas", "paises", "apariencia", "seguridad" };
        Task<string> MenuDe(string rol) => RenderPagina.RenderAsync<MainLayout>(
            new ServiceCollection { BlazorWebViewHost.ServiciosDeLaApp! }, sp => CrearUsuarioEnSesionAsync(sp, rol, "Admin.Configuracion.Ver"));

        var administrador = await MenuDe("Admin de tienda");
        // The "Admin de tienda" role gets links to all 14 tabs, even though it was granted the
        // same single code as the cashier.
        Assert.All(tabs, tab => Assert.Contains($"href=\"/administracion?tab={tab}\"", administrador));

        // Con Admin.Configuracion.Ver el hub abre solo sus secciones de configuracion: el menu enlaza esas.
        var cajero = await MenuDe("Cajero");
        var permitidas = new[] { "empresa", "pos", "formas-pago", "paises", "apariencia" };
        // Equal on each tab checks both directions: the five allowed tabs are linked and the other
        // nine, monedas included, are not.
        Assert.All(tabs, tab => Assert.Equal(permitidas.Contains(tab), cajero.Contains($"href=\"/administracion?tab={tab}\"")));
    }

    [Fact]
    public async Task ExcepcionPorUsuario_GanaAlRol()
    {
        using var scope = Arrancar().Services.CreateScope();
        var sp = scope.ServiceProvider;
        var usuario = await CrearUsuarioEnSesionAsync(sp, "Cajero", "Ventas.POS.Acceso", "Inventario.Productos.Ver");
        var permisos = sp.GetRequiredService<IAuthorizationPermissionService>();

        // A false override removes a code the role grants and a true one adds a code the role
        // lacks. Codes without an override keep the role's value.
        await permisos.GuardarOverridesUsuarioAsync(usuario.IdUsuario, new Dictionary<string, bool>
        {
            ["Ventas.POS.Acceso"] = false,
            ["Compras.Ordenes.Ver"] = true
        });

        Assert.False(permisos.HasPermission("Ventas.POS.Acceso"));
        Assert.True(permisos.HasPermission("Inventario.Productos.Ver"));
        Assert.True(permisos.HasPermission("Compras.Ordenes.Ver"));
    }

    /// <summary>El servicio de la app, salvo la lectura de los permisos efectivos, que falla.</summary>
    public class PermisosEfectivosQueFallan : DispatchProxy
    {
        /// <summary>
        /// Set right after DispatchProxy.Create and before any call is forwarded.
        /// </summary>
        public IAuthorizationPermissionService Real = null!;
        /// <summary>
        /// Every call except ObtenerPermisosEfectivosUsuarioAsync goes to Real through reflection.
        /// That one returns a faulted task of its own return type, so an awaiting caller sees the
        /// exception.
        /// </summary>
        protected override object? Invoke(MethodInfo? metodo, object?[]? args) =>
            metodo!.Name == nameof(IAuthorizationPermissionService.ObtenerPermisosEfectivosUsuarioAsync)
                ? Task.FromException<HashSet<string>>(new InvalidOperationException("base ocupada"))
                : metodo.Invoke(Real, args);
    }

    [Fact]
    public async Task PermisosDelUsuario_SiNoCarganLosEfectivos_NoDejaGuardar()
    {
        using var scope = Arrancar().Services.CreateScope();
        var sp = scope.ServiceProvider;
        var usuario = await CrearUsuarioEnSesionAsync(sp, "Cajero", "Ventas.POS.Acceso", "Inventario.Productos.Ver");
        // Create returns the interface type, and the cast through object reaches the proxy
        // instance so that Real can be set.
        var permisos = DispatchProxy.Create<IAuthorizationPermissionService, PermisosEfectivosQueFallan>();
        ((PermisosEfectivosQueFallan)(object)permisos).Real = sp.GetRequiredService<IAuthorizationPermissionService>();

        await using var ctx = new BunitContext();
        // Loose mode answers MudBlazor's JS interop calls with default values instead of failing
        // on calls that were not set up.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddMudServices();
        // The proxy is registered as IAuthorizationPermissionService, and the fallback provider
        // supplies every other service from the app.
        ctx.Services.AddSingleton(permisos);
        ctx.Services.AddFallbackServiceProvider(sp);
        // The popover and dialog providers must be in the render tree for a dialog opened through
        // IDialogService to show up in host.Markup.
        var host = ctx.Render(b => { b.OpenComponent<MudPopoverProvider>(0); b.CloseComponent(); b.OpenComponent<MudDialogProvider>(1); b.CloseComponent(); });
        await host.InvokeAsync(() => ctx.Services.GetRequiredService<IDialogService>().ShowAsync<PermisosUsuarioDialog>("", new DialogParameters { { "Usuario", usuario } }));

        // Tras la carga fallida la matriz queda vacía: guardarla revocaría al usuario los permisos de su rol.
        host.WaitForAssertion(() => Assert.Contains("matriz-dialog-scroll", host.Markup), TimeSpan.FromSeconds(10));
        Assert.True(host.FindAll("button").Single(b => b.TextContent.Contains("Guardar Permisos")).HasAttribute("disabled"));
    }

    [Fact]
    public async Task FormasDePagoYPaises_SeGuardanYSeListan()
    {
        using var scope = Arrancar().Services.CreateScope();
        var sp = scope.ServiceProvider;
        var finanzas = sp.GetRequiredService<IFinanzasCrudService>();

        // The country is saved through the finance service and listed through the supply service,
        // so both must read the same store.
        await finanzas.UpsertFormaPagoAsync(new FormaPago { Nombre = "Yape", Orden = 9, Estado = true });
        await finanzas.UpsertPaisAsync(new Pais { Nombre = "Perú", CodigoISO = "PE" });

        Assert.Contains(await finanzas.GetFormasPagoAsync(), f => f.Nombre == "Yape");
        Assert.Contains(await sp.GetRequiredService<IAbastecimientoCrudService>().GetPaisesAsync(), p => p.Nombre == "Perú" && p.CodigoISO == "PE");
    }

    [Fact]
    public async Task EmpresaImpresorasYPaleta_SeConservanTrasReiniciar()
    {
        string paleta;
        using (var scope = Arrancar().Services.CreateScope())
        {
            var sp = scope.ServiceProvider;
            await sp.GetRequiredService<IEmpresaService>().SaveEmpresaAsync("Bodega Ana", "999", "RUC", "20100", "Av. 1", "");
            // The ticket and label printers are the two names set in IMPRESORAS.
            await sp.GetRequiredService<IPrinterConfigurationService>().SavePOSConfigurationAsync("Tickets", "Etiquetas", "80mm", true, false);
            var tema = sp.GetRequiredService<IThemeService>();
            // A palette other than the current one is chosen, so the second start shows a saved
            // change rather than a default.
            paleta = tema.AvailablePalettes.First(p => p.Key != tema.CurrentPaletteKey).Key;
            await tema.SetPaletteAsync(paleta);
        }

        // The second start uses the same _carpeta and reads what the first one saved.
        var segundo = Arrancar();
        Assert.Equal(paleta, segundo.Services.GetRequiredService<IThemeService>().CurrentPaletteKey);
        using (var scope = segundo.Services.CreateScope())
        {
            var sp = scope.ServiceProvider;
            Assert.Equal("Bodega Ana", (await sp.GetRequiredService<IEmpresaService>().GetEmpresaAsync())?.NombreComercial);
            var impresoras = await sp.GetRequiredService<IPrinterConfigurationService>().GetConfiguracionAsync();
            Assert.Equal("Tickets", impresoras?.ImpresoraTicketVenta);
            Assert.Equal("80mm", impresoras?.AnchoPapelTicket);
        }
    }
}
