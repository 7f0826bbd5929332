/*
 * Registers the loan database context and its repository with dependency injection, so each
 * request scope gets one PrestamosDbContext shared by one SqlitePrestamosRepository.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Prestamos.Data.Data;
using ZenvaRa.Prestamos.Data.Repositories;
using ZenvaRa.Prestamos.Shared.Ports;

namespace ZenvaRa.Prestamos.Data;

public static class PrestamosDataExtensions
{
    public static IServiceCollection AddPrestamosData(this IServiceCollection services, Action<DbContextOptionsBuilder>? configure = null)
    {
        // The optional callback receives the options builder; when it is null, the builder is left
        // as it is.
        services.AddDbContext<PrestamosDbContext>(options => configure?.Invoke(options));
        services.AddScoped<IPrestamosRepository, SqlitePrestamosRepository>();
        return services;
    }
}
