/*
 * Extension method that registers VentasService as the scoped IVentasService implementation, so
 * each dependency injection scope gets one instance.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Ventas.Shared.Services;

namespace ZenvaRa.Ventas.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddVentas(this IServiceCollection services)
    {
        services.AddScoped<IVentasService, VentasService>();
        return services;
    }
}
