/*
 * Registers Moneda on a given SQLite connection with its own history table. After the provider is
 * built, it migrates Moneda and seeds USD as the base currency with rate 1 and IdMoneda 1.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Moneda.Data;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Moneda.Shared.Entities;

namespace ZenvaRa.Tests.Finanzas;

/// <summary>Moneda as OBBETIX registers it, with USD as base currency (the host's seed).</summary>
public static class MonedaBaseUsd
{
    public static void Registrar(IServiceCollection services, SqliteConnection conexion)
    {
        services.AddMonedaData(o => o.UseSqlite(conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Moneda")));
        services.AddMoneda();
    }

    /// <summary>
    /// Expects a provider built after Registrar, and migrates before adding the row.
    /// </summary>
    public static async Task PrepararAsync(IServiceProvider sp)
    {
        var db = sp.GetRequiredService<MonedaDbContext>();
        await db.Database.MigrateAsync();
        db.Monedas.Add(new Divisa { IdMoneda = 1, Codigo = "USD", Nombre = "Dólar", EsMonedaBase = true, TasaCambio = 1m });
        await db.SaveChangesAsync();
    }
}
