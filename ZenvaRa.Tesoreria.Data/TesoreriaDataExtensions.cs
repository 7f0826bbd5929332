/*
 * Registers the treasury DbContext and both repositories in the service container.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Tesoreria.Data.Data;
using ZenvaRa.Tesoreria.Data.Repositories;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Tesoreria.Data;

public static class TesoreriaDataExtensions
{
    public static IServiceCollection AddTesoreriaData(
        this IServiceCollection services,
        Action<DbContextOptionsBuilder>? configure = null)
    {
        services.AddDbContext<TesoreriaDbContext>(options =>
        {
            // The caller chooses the provider and connection; with no delegate, no options are set
            // here.
            configure?.Invoke(options);
        });

        // Scoped lifetimes match the AddDbContext default, so both repositories in one scope share
        // one context instance.
        services.AddScoped<ITesoreriaRepository, SqliteTesoreriaRepository>();
        services.AddScoped<IConciliacionRepository, SqliteConciliacionRepository>();

        return services;
    }
}
