/*
 * Registers the cash module's service with default port implementations that return fixed or empty
 * results.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Caja.Shared.Services;

namespace ZenvaRa.Caja.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddCaja(this IServiceCollection services)
    {
        services.AddScoped<ICajaService, CajaService>();
        // The TryAdd registrations apply only when no service of that type exists yet, so
        // providers registered before AddCaja take precedence.
        services.TryAddScoped<IOperadorCajaProvider, OperadorCajaProviderNulo>();
        services.TryAddScoped<ITotalEsperadoCajaProvider, TotalEsperadoCajaProviderNulo>();
        services.TryAddScoped<IMovimientosCajaProvider, MovimientosCajaProviderNulo>();
        // Singleton, so every caller shares one store and its one write lock.
        services.TryAddSingleton<IDenominacionesCajaStore, DenominacionesCajaFileStore>();
        return services;
    }
}
