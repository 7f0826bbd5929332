/*
 * Base fixture for module tests. Each test gets Finanzas, the USD-based Moneda and a derived
 * module, all registered on one open in-memory connection. InitializeAsync migrates Moneda and
 * seeds USD, then migrates Finanzas, then the module context TContexto. It then checks that
 * TContexto's model has no changes missing a migration.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;

namespace ZenvaRa.Tests.Finanzas;

/// <summary>A module over Finanzas and Moneda (USD base) as OBBETIX registers them, on one kept-open in-memory SQLite connection.</summary>
public abstract class ModuloSobreFinanzas<TContexto> : IAsyncLifetime where TContexto : DbContext
{
    protected readonly SqliteConnection _conexion = new("Data Source=:memory:");
    protected ServiceProvider _proveedor = null!;

    /// <summary>
    /// Derived fixtures override this to add their module's context and services on the shared
    /// connection before the provider is built.
    /// </summary>
    protected virtual void RegistrarModulo(IServiceCollection services, SqliteConnection conexion) { }

    public async Task InitializeAsync()
    {
        await _conexion.OpenAsync();
        var services = new ServiceCollection();
        services.AddFinanzasData(o => o.UseSqlite(_conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Finanzas")));
        services.AddFinanzas();
        MonedaBaseUsd.Registrar(services, _conexion);
        RegistrarModulo(services, _conexion);
        _proveedor = services.BuildServiceProvider();
        using var scope = _proveedor.CreateScope();
        await MonedaBaseUsd.PrepararAsync(scope.ServiceProvider);
        await scope.ServiceProvider.GetRequiredService<FinanzasDbContext>().Database.MigrateAsync();
        var db = scope.ServiceProvider.GetRequiredService<TContexto>();
        await db.Database.MigrateAsync();
        Assert.False(db.Database.HasPendingModelChanges());
    }

    public async Task DisposeAsync()
    {
        // The provider is disposed first, then the connection that holds the database.
        await _proveedor.DisposeAsync();
        await _conexion.DisposeAsync();
    }
}
