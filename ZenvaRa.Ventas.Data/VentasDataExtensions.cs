using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Ventas.Shared.Ports;

namespace ZenvaRa.Ventas.Data;

public static class VentasDataExtensions
{
    /// <summary>
    /// The caller chooses the provider and connection; the repository is scoped so it shares the
    /// scope's context instance.
    /// </summary>
    public static IServiceCollection AddVentasData(this IServiceCollection services, Action<DbContextOptionsBuilder>? configure = null)
    {
        services.AddDbContext<VentasDbContext>(options => configure?.Invoke(options));
        services.AddScoped<IVentasRepository, SqliteVentasRepository>();
        return services;
    }
}
