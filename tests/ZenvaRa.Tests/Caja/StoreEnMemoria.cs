using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.StoreLogic.Data;

namespace ZenvaRa.Tests.Caja;

/// <summary>OBBETIX's StoreDbContext, where the host's Store* repositories keep Caja, Catalogo, Inventario and Rbac, on a kept-open in-memory SQLite database migrated as at start.</summary>
internal sealed class StoreEnMemoria : IAsyncDisposable
{
    public SqliteConnection Conexion { get; } = new("Data Source=:memory:");
    public ServiceCollection Servicios { get; } = new();

    public static async Task<StoreEnMemoria> CrearAsync(Func<StoreDbContext, Task>? sembrar = null)
    {
        var store = new StoreEnMemoria();
        await store.Conexion.OpenAsync();
        store.Servicios.AddDbContext<StoreDbContext>(o => o.UseSqlite(store.Conexion));
        await using var sp = store.Servicios.BuildServiceProvider();
        using var scope = sp.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<StoreDbContext>();
        await db.Database.MigrateAsync();
        if (sembrar is not null) await sembrar(db);
        return store;
    }

    public ValueTask DisposeAsync() => Conexion.DisposeAsync();
}
