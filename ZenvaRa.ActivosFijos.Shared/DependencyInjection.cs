/*
 * Adds the fixed-assets module to a service collection, with its service registered as scoped and
 * its permission provider as a singleton.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Rbac.Shared.Ports;
using ZenvaRa.Finanzas.Shared;
using ZenvaRa.ActivosFijos.Shared.Ports;
using ZenvaRa.ActivosFijos.Shared.Services;

namespace ZenvaRa.ActivosFijos.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddActivosFijos(this IServiceCollection services)
    {
        services.AddScoped<IActivosFijosService, ActivosFijosService>();

        // Registro del proveedor de permisos
        services.AddSingleton<IModuloPermisosProvider, ActivosFijosPermissionsProvider>();

        // Returns the same collection so registrations can be chained.
        return services;
    }
}
