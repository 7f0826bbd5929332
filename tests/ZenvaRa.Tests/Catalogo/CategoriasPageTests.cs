/*
 * Renders CategoriasPage over the in-memory store after creating one active category and one that
 * is then set inactive. The test checks that only the active one reaches the HTML.
 */
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.Desktop.Services.Catalogo;
using ZenvaRa.Catalogo.Shared;
using ZenvaRa.Catalogo.Shared.DTOs;
using ZenvaRa.Catalogo.Shared.Ports;
using ZenvaRa.Catalogo.Shared.Services;
using ZenvaRa.Catalogo.UI.Components.Pages;
using ZenvaRa.Tests.Caja;

namespace ZenvaRa.Tests.Catalogo;

public class CategoriasPageTests
{
    [Fact]
    public async Task Pagina_lista_solo_las_categorias_activas()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        store.Servicios.AddCatalogo();
        store.Servicios.AddScoped<ICatalogoRepository, StoreCatalogoRepository>();

        var html = await RenderPagina.RenderAsync<CategoriasPage>(store.Servicios, async sp =>
        {
            using var scope = sp.CreateScope();
            var catalogo = scope.ServiceProvider.GetRequiredService<ICatalogoService>();
            await catalogo.CrearCategoriaAsync(new CrearCategoriaDto { Nombre = "Bebidas" });
            var vieja = await catalogo.CrearCategoriaAsync(new CrearCategoriaDto { Nombre = "Descontinuada" });
            // Estado = false is the inactive state the page must filter out, and the name is
            // resent unchanged.
            await catalogo.ActualizarCategoriaAsync(vieja.IdCategoria, new ActualizarCategoriaDto { Nombre = "Descontinuada", Estado = false });
        });

        Assert.Contains("Bebidas", html);
        // "Descontinuada" appears nowhere else on the page, so its absence shows the inactive row
        // was skipped.
        Assert.DoesNotContain("Descontinuada", html);
    }
}
