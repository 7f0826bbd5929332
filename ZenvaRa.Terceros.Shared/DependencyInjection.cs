/*
 * Registers TercerosService as a scoped ITercerosService. An ITercerosRepository registration,
 * which this method doesn't add, is also needed to construct it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ZenvaRa.Terceros.Shared;

using ZenvaRa.Terceros.Shared.Services;

public static class DependencyInjection
{
    public static IServiceCollection AddTerceros(this IServiceCollection services)
    {
        services.AddScoped<ITercerosService, TercerosService>();
        return services;
    }
}
