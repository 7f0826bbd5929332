/*
 * Opens a cash session through the Caja service, seeds the Moneda database with a USD base
 * currency, then renders SesionesCajaPage and checks the HTML for the open shift. The store, Caja
 * and Moneda contexts share one in-memory SQLite connection. Moneda therefore keeps its own
 * migrations history table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.Desktop.Services.Caja;
using ZenvaRa.Caja.Shared;
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Caja.Shared.Services;
using ZenvaRa.Caja.UI.Components.Pages;
using ZenvaRa.Moneda.Data;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Moneda.Shared.Entities;

namespace ZenvaRa.Tests.Caja;

public class SesionesCajaPageTests
{
    [Fact]
    public async Task Pagina_muestra_el_turno_abierto_con_el_arqueo_de_la_moneda_base()
    {
        // OBBETIX fija en-US al arrancar; otra prueba puede haber cambiado la cultura por defecto del proceso.
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
        await using var store = await StoreEnMemoria.CrearAsync();
        var services = store.Servicios;
        services.AddCaja();
        services.AddScoped<ICajaRepository, StoreCajaRepository>();
        services.AddMonedaData(o => o.UseSqlite(store.Conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Moneda")));
        services.AddMoneda();

        var html = await RenderPagina.RenderAsync<SesionesCajaPage>(services, async sp =>
        {
            using var scope = sp.CreateScope();
            await scope.ServiceProvider.GetRequiredService<ICajaService>().AbrirAsync(new AbrirCajaDto { IdUsuario = 1, MontoInicial = 25m });
            // The base currency OBBETIX seeds at start.
            var db = scope.ServiceProvider.GetRequiredService<MonedaDbContext>();
            await db.Database.MigrateAsync();
            db.Monedas.Add(new Divisa { Codigo = "USD", Nombre = "Dólar", EsMonedaBase = true, TasaCambio = 1m });
            await db.SaveChangesAsync();
        });

        // The fresh database makes this the first session, and its number is expected padded to
        // six digits.
        Assert.Contains("Turno #000001", html);
        Assert.Contains("Cerrar caja", html);
        Assert.Contains("100.00", html);
    }
}
