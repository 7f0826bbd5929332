/*
 * Registers the catalog service and the converter per scope; the container must also supply
 * IMonedaRepository, and it may supply refresh listeners.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Moneda.Shared.Services;

namespace ZenvaRa.Moneda.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddMoneda(this IServiceCollection services)
    {
        services.AddScoped<IMonedaCrudService, MonedaCrudService>();
        services.AddScoped<IConversorMoneda, ConversorMoneda>();
        return services;
    }
}
