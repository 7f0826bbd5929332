/*
 * Runs the store database initializer against a real SQLite file in a fresh temp folder for each
 * test instance, then checks the schema, the migration history and the seeded catalogs. Each
 * initialization builds its own provider and scope and disposes them, so the checks that follow
 * open new connections on the same file. The second test drops the EF migrations history after a
 * first run and initializes again, checking that a database that is already built is accepted as
 * migrated.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Data.Initialization;
using ZenvaRa.Data.Core;

namespace ZenvaRa.Tests.StoreLogic;

public class StoreDbInitializerTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "storelogic_" + Guid.NewGuid().ToString("N"));
    private readonly string _dbPath;

    public StoreDbInitializerTests()
    {
        Directory.CreateDirectory(_dir);
        _dbPath = Path.Combine(_dir, "ObbetixLocal.db");
    }

    public void Dispose()
    {
        // Pooled connections keep the file open; clearing them lets the folder be deleted, and a
        // failed deletion is ignored so it cannot fail the test.
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(_dir, true); } catch { }
    }

    // Registro como en MauiProgram: DataCore, StoreDbContext sobre el archivo y el inicializador.
    private ServiceProvider CrearProveedor()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddZenvaRaDataCore();
        services.AddDbContext<StoreDbContext>(o => o.UseSqlite($"Data Source={_dbPath}"));
        services.AddScoped<IStoreDbInitializer, StoreDbInitializer>();
        return services.BuildServiceProvider();
    }

    private async Task InicializarAsync()
    {
        using var sp = CrearProveedor();
        using var scope = sp.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IStoreDbInitializer>().InitializeAsync(_dbPath);
    }

    /// <summary>
    /// Reads table names straight from sqlite_master rather than through EF, so the model can be
    /// compared with what is actually on disk.
    /// </summary>
    private List<string> Tablas()
    {
        using var cn = new SqliteConnection($"Data Source={_dbPath}");
        cn.Open();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
        using var r = cmd.ExecuteReader();
        var tablas = new List<string>();
        while (r.Read()) tablas.Add(r.GetString(0));
        return tablas;
    }

    [Fact]
    public async Task BaseVacia_CreaCadaTablaDelModeloYSiembraCatalogos()
    {
        await InicializarAsync();

        using var sp = CrearProveedor();
        using var scope = sp.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<StoreDbContext>();
        var tablas = Tablas();
        // Distinct guards against several entity types sharing one table; 36 table names are
        // expected, and every one must exist in the file.
        var esperadas = db.Model.GetEntityTypes().Select(e => e.GetTableName()!).Distinct().ToList();

        Assert.Equal(36, esperadas.Count);
        Assert.Empty(esperadas.Except(tablas));
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        // The seeded catalogs are expected to hold 6 document types and 10 expense categories.
        Assert.Equal(6, await db.TiposDocumento.CountAsync());
        Assert.Equal(10, await db.CategoriasGastos.CountAsync());
    }

    [Fact]
    public async Task BaseHeredadaSinHistorial_SeMarcaMigradaYNoSeRecrea()
    {
        await InicializarAsync();
        using (var cn = new SqliteConnection($"Data Source={_dbPath}"))
        {
            cn.Open();
            using var cmd = cn.CreateCommand();
            cmd.CommandText = "DROP TABLE __EFMigrationsHistory;";
            cmd.ExecuteNonQuery();
        }
        // Clearing the pools makes the next initialization start from new connections to the
        // altered file.
        SqliteConnection.ClearAllPools();

        // Sin el sello del historial heredado, InitialCreate intentaría crear tablas existentes.
        await InicializarAsync();

        using var sp = CrearProveedor();
        using var scope = sp.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<StoreDbContext>();
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        // A count of 6 again shows that the second run did not seed the catalog a second time.
        Assert.Equal(6, await db.TiposDocumento.CountAsync());
    }
}
