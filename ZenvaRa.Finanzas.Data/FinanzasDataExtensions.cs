/*
 * Registers the finance data layer for dependency injection. The EF Core context and both
 * repositories are scoped, so repositories resolved in one scope share a single context instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Finanzas.Data.Repositories;
using ZenvaRa.Finanzas.Shared.Ports;

namespace ZenvaRa.Finanzas.Data;

public static class FinanzasDataExtensions
{
    public static IServiceCollection AddFinanzasData(
        this IServiceCollection services,
        Action<DbContextOptionsBuilder> options)
    {
        // The caller's callback supplies the provider and connection; the options object is scoped
        // like the context.
        services.AddDbContext<FinanzasDbContext>(options, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
        services.AddScoped<IMovimientoFinancieroRepository, EfMovimientoFinancieroRepository>();
        services.AddScoped<IFormaPagoRepository, EfFormaPagoRepository>();
        return services;
    }
}
