/*
 * Registers the RBAC service with one instance per scope and the permission catalog registry as a
 * singleton.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Rbac.Shared.Ports;
using ZenvaRa.Rbac.Shared.Services;

namespace ZenvaRa.Rbac.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddRbac(this IServiceCollection services)
    {
        services.AddScoped<IRbacService, RbacService>();
        // The registry reads the module permission providers once, in its constructor, so
        // providers must be registered before it is first resolved.
        services.AddSingleton<IPermisosCatalogRegistry, PermisosCatalogRegistry>();
        return services;
    }
}
