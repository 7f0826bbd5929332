using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using MudBlazor.Services;
using ZenvaRa.Caja.Shared;
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Caja.Shared.Services;
using ZenvaRa.Caja.UI.Components.Pages;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Tests.Finanzas;

namespace ZenvaRa.Tests.Caja;

public class SesionesCajaPageTests
{
    [Fact]
    public async Task Pagina_muestra_el_turno_abierto_con_el_arqueo_de_la_moneda_base()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddMudServices();
        services.AddSingleton<IJSRuntime, SinJs>();
        services.AddSingleton<NavigationManager, Navegacion>();
        services.AddCaja();
        services.AddMoneda();
        services.AddSingleton<IMonedaRepository, MonedaBaseFija>();
        services.AddSingleton<ICajaRepository>(new FakeCajaRepository());
        await using var provider = services.BuildServiceProvider();
        await provider.GetRequiredService<ICajaService>().AbrirAsync(new AbrirCajaDto { IdUsuario = 1, MontoInicial = 25m });

        await using var renderer = new HtmlRenderer(provider, NullLoggerFactory.Instance);
        var html = await renderer.Dispatcher.InvokeAsync(async () =>
            (await renderer.RenderComponentAsync<SesionesCajaPage>()).ToHtmlString());

        Assert.Contains("Turno #000001", html);
        Assert.Contains("Cerrar caja", html);
        Assert.Contains("100.00", html);
    }

    private sealed class SinJs : IJSRuntime
    {
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => default;
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) => default;
    }

    private sealed class Navegacion : NavigationManager
    {
        public Navegacion() => Initialize("http://localhost/", "http://localhost/caja/sesiones");
    }
}
