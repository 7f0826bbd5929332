/*
 * Renders PermisosPage over an in-memory store with the RBAC services and the store-backed
 * repository, after one permission is created through IRbacService in the setup callback.
 */
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.Desktop.Services.Seguridad;
using ZenvaRa.Rbac.Shared;
using ZenvaRa.Rbac.Shared.DTOs;
using ZenvaRa.Rbac.Shared.Ports;
using ZenvaRa.Rbac.Shared.Services;
using ZenvaRa.Rbac.UI.Components.Pages;
using ZenvaRa.Tests.Caja;

namespace ZenvaRa.Tests.Rbac;

public class PermisosPageTests
{
    [Fact]
    public async Task Pagina_lista_los_permisos_creados_por_el_servicio()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        store.Servicios.AddRbac();
        store.Servicios.AddScoped<IRbacRepository, StoreRbacRepository>();

        var html = await RenderPagina.RenderAsync<PermisosPage>(store.Servicios, async sp =>
        {
            // The permission is created in its own scope, which is disposed before the page
            // renders.
            using var scope = sp.CreateScope();
            await scope.ServiceProvider.GetRequiredService<IRbacService>().CrearPermisoAsync(
                new CrearPermisoDto { Codigo = "ventas.anular", Modulo = "ventas", Descripcion = "Anular ventas", EsEspecial = true });
        });

        // The code was given in lower case and the page shows it upper-cased.
        Assert.Contains("VENTAS.ANULAR", html);
        Assert.Contains("Anular ventas", html);
    }
}
