using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Caja.Shared;
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Caja.Shared.Services;
using ZenvaRa.Caja.UI.Components.Pages;
using ZenvaRa.Tests.Finanzas;

namespace ZenvaRa.Tests.Caja;

public class SesionesCajaPageTests
{
    [Fact]
    public async Task Pagina_muestra_el_turno_abierto_con_el_arqueo_de_la_moneda_base()
    {
        // OBBETIX fija en-US al arrancar; otra prueba puede haber cambiado la cultura por defecto del proceso.
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
        var repo = new FakeCajaRepository();
        var services = new ServiceCollection();
        services.AddCaja();
        using var conexion = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=:memory:");
        conexion.Open();
        MonedaBaseUsd.Registrar(services, conexion);
        services.AddSingleton<ICajaRepository>(repo);
        using (var sp = services.BuildServiceProvider())
        using (var scope = sp.CreateScope())
            await MonedaBaseUsd.PrepararAsync(scope.ServiceProvider);
        await new CajaService(repo).AbrirAsync(new AbrirCajaDto { IdUsuario = 1, MontoInicial = 25m });

        var html = await RenderPagina.RenderAsync<SesionesCajaPage>(services);

        Assert.Contains("Turno #000001", html);
        Assert.Contains("Cerrar caja", html);
        Assert.Contains("100.00", html);
    }
}
