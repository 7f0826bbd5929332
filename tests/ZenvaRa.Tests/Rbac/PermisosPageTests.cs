using Microsoft.Extensions.DependencyInjection;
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
        var repo = new FakeRbacRepository();
        await new RbacService(repo).CrearPermisoAsync(new CrearPermisoDto { Codigo = "ventas.anular", Modulo = "ventas", Descripcion = "Anular ventas", EsEspecial = true });
        var services = new ServiceCollection();
        services.AddRbac();
        services.AddSingleton<IRbacRepository>(repo);

        var html = await RenderPagina.RenderAsync<PermisosPage>(services);

        Assert.Contains("VENTAS.ANULAR", html);
        Assert.Contains("Anular ventas", html);
    }
}
