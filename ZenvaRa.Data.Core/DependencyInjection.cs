/*
 * Registers one shared backup service instance and one migrator per scope; the migrator also needs
 * ILogger<SqliteMigrator> from the container.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Data.Core.Backups;
using ZenvaRa.Data.Core.Migrations;

namespace ZenvaRa.Data.Core;

public static class DependencyInjection
{
    public static IServiceCollection AddZenvaRaDataCore(this IServiceCollection services)
    {
        services.AddSingleton<ISqliteBackupService, SqliteBackupService>();
        services.AddScoped<ISqliteMigrator, SqliteMigrator>();
        
        return services;
    }
}
