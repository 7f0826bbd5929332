/*
 * Registers the treasury module's services: the treasury and reconciliation services as scoped,
 * and the permissions provider as a singleton under the RBAC provider interface, returning the
 * same collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Tesoreria.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.Services;

namespace ZenvaRa.Tesoreria.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddTesoreria(this IServiceCollection services)
    {
        services.AddScoped<ITesoreriaService, TesoreriaService>();
        services.AddScoped<IConciliacionBancariaService, ConciliacionBancariaService>();
        services.AddSingleton<ZenvaRa.Rbac.Shared.Ports.IModuloPermisosProvider, TesoreriaPermissionsProvider>();
        
        return services;
    }
}
