/*
 * Registers NominaDbContext with caller-supplied provider options and binds INominaRepository to
 * SqliteNominaRepository as scoped, so each scope gets one repository sharing that scope's
 * context.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Nomina.Shared.Ports;

namespace ZenvaRa.Nomina.Data;

public static class NominaDataExtensions
{
    public static IServiceCollection AddNominaData(this IServiceCollection services, Action<DbContextOptionsBuilder> optionsAction)
    {
        services.AddDbContext<NominaDbContext>(optionsAction);
        services.AddScoped<INominaRepository, SqliteNominaRepository>();
        return services;
    }
}
