/*
 * Exercises currency creation, rate updates, base-currency switching and conversion against a real
 * SQLite file that is migrated at the start of each test. xUnit builds a new class instance per
 * test, so each test gets its own database path and counter, and Dispose removes the file
 * afterwards. The counter is registered as the refresh listener, so a test can see how many times
 * a base change notifies the host.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Moneda.Data;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Moneda.Shared.Services;

namespace ZenvaRa.Tests.Moneda;

public class ConversorMonedaTests : IDisposable
{
    private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"moneda_{Guid.NewGuid():N}.db");
    private readonly ContadorRefresco _listener = new();

    private async Task<ServiceProvider> CrearProveedorAsync()
    {
        var services = new ServiceCollection();
        // A separate history table name keeps the Moneda migrations' history apart.
        services.AddMonedaData(o => o.UseSqlite($"Data Source={_dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Moneda")));
        services.AddMoneda();
        services.AddSingleton<IMonedaBaseRefreshListener>(_listener);
        var sp = services.BuildServiceProvider();
        using var scope = sp.CreateScope();
        await scope.ServiceProvider.GetRequiredService<MonedaDbContext>().Database.MigrateAsync();
        return sp;
    }

    [Fact]
    public async Task Convierte_un_monto_entre_dos_monedas_con_la_tasa_actualizada()
    {
        await using var sp = await CrearProveedorAsync();
        using var scope = sp.CreateScope();
        var crud = scope.ServiceProvider.GetRequiredService<IMonedaCrudService>();
        var conversor = scope.ServiceProvider.GetRequiredService<IConversorMoneda>();

        // The code is given in lower case with rate 5, yet it is read back below as USD at rate 1,
        // because the base currency is stored upper-cased and pinned to 1.
        await crud.CrearAsync(new CrearMonedaDto { Codigo = "usd", Nombre = "Dólar", EsMonedaBase = true, TasaCambio = 5m });
        var ves = await crud.CrearAsync(new CrearMonedaDto { Codigo = "VES", Nombre = "Bolívar", Simbolo = "Bs", TasaCambio = 36m, OrdenVisual = 2 });
        await crud.ActualizarTasaCambioAsync(ves.IdMoneda, 40m);

        Assert.Equal(1m, await conversor.ObtenerTasaCambioAsync("USD"));
        // 400 VES at the updated rate of 40 gives 400 / 40 = 10 in the base currency, and the
        // padded lower-case code still finds VES.
        Assert.Equal(10m, await conversor.ConvertirAMonedaBaseAsync(400m, " ves "));
        // Converting back multiplies: 10 × 40 = 400.
        Assert.Equal(400m, conversor.ConvertirDesdeMonedaBase(10m, await conversor.ObtenerTasaCambioAsync("VES")));
        var usd = await conversor.ObtenerMonedaBaseAsync();
        // The rate of the base currency cannot be moved away from 1.
        await Assert.ThrowsAsync<InvalidOperationException>(() => crud.ActualizarTasaCambioAsync(usd.IdMoneda, 2m));
    }

    [Fact]
    public async Task Cambiar_la_moneda_base_deja_una_sola_base_con_tasa_uno_y_avisa_al_host()
    {
        await using var sp = await CrearProveedorAsync();
        using var scope = sp.CreateScope();
        var crud = scope.ServiceProvider.GetRequiredService<IMonedaCrudService>();

        await crud.CrearAsync(new CrearMonedaDto { Codigo = "USD", Nombre = "Dólar", EsMonedaBase = true });
        var eur = await crud.CrearAsync(new CrearMonedaDto { Codigo = "EUR", Nombre = "Euro", TasaCambio = 0.9m, OrdenVisual = 2 });
        // The count is taken before the switch so that only the switch's own notification is
        // measured.
        var avisosPrevios = _listener.Llamadas;
        await crud.EstablecerMonedaBaseAsync(eur.IdMoneda);

        var monedas = await crud.ObtenerAsync();
        var baseActual = Assert.Single(monedas, m => m.EsMonedaBase);
        Assert.Equal("EUR", baseActual.Codigo);
        Assert.Equal(1m, baseActual.TasaCambio);
        Assert.Equal(avisosPrevios + 1, _listener.Llamadas);
        Assert.Equal("EUR", (await scope.ServiceProvider.GetRequiredService<IConversorMoneda>().ObtenerMonedaBaseAsync()).Codigo);
    }

    [Fact]
    public async Task Cambiar_la_moneda_base_reexpresa_las_tasas_de_las_demas_monedas()
    {
        await using var sp = await CrearProveedorAsync();
        using var scope = sp.CreateScope();
        var crud = scope.ServiceProvider.GetRequiredService<IMonedaCrudService>();
        var conversor = scope.ServiceProvider.GetRequiredService<IConversorMoneda>();

        await crud.CrearAsync(new CrearMonedaDto { Codigo = "USD", Nombre = "Dólar", EsMonedaBase = true });
        await crud.CrearAsync(new CrearMonedaDto { Codigo = "VES", Nombre = "Bolívar", TasaCambio = 36m, OrdenVisual = 2 });
        var eur = await crud.CrearAsync(new CrearMonedaDto { Codigo = "EUR", Nombre = "Euro", TasaCambio = 0.9m, OrdenVisual = 3 });
        await crud.EstablecerMonedaBaseAsync(eur.IdMoneda);

        // Rates are re-expressed against EUR: VES becomes 36 / 0.9 = 40 and USD becomes 1 / 0.9,
        // so 10 USD converts to 10 × 0.9 = 9 EUR.
        Assert.Equal(40m, await conversor.ObtenerTasaCambioAsync("VES"));
        Assert.Equal(9m, await conversor.ConvertirAMonedaBaseAsync(10m, "USD"));
    }

    public void Dispose()
    {
        // Pooled connections keep the database file open, and clearing the pools first lets the
        // delete go through.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_dbPath);
    }

    /// <summary>
    /// Counts calls to RefrescarAsync. The same instance is registered in the container, so the
    /// test reads the count the services raise.
    /// </summary>
    private sealed class ContadorRefresco : IMonedaBaseRefreshListener
    {
        public int Llamadas { get; private set; }
        public Task RefrescarAsync() { Llamadas++; return Task.CompletedTask; }
    }
}
