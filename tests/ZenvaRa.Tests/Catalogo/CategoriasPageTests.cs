using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Catalogo.Shared;
using ZenvaRa.Catalogo.Shared.Entities;
using ZenvaRa.Catalogo.Shared.Ports;
using ZenvaRa.Catalogo.UI.Components.Pages;
using ZenvaRa.Tests.Caja;

namespace ZenvaRa.Tests.Catalogo;

public class CategoriasPageTests
{
    [Fact]
    public async Task Pagina_lista_solo_las_categorias_activas()
    {
        var repo = new FakeCatalogoRepository();
        await repo.CrearCategoriaAsync(new Categoria { Nombre = "Bebidas", Estado = true });
        await repo.CrearCategoriaAsync(new Categoria { Nombre = "Descontinuada", Estado = false });
        var services = new ServiceCollection();
        services.AddCatalogo();
        services.AddSingleton<ICatalogoRepository>(repo);

        var html = await RenderPagina.RenderAsync<CategoriasPage>(services);

        Assert.Contains("Bebidas", html);
        Assert.DoesNotContain("Descontinuada", html);
    }
}
