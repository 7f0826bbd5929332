/*
 * Registers the Finanzas services with the container: both services are scoped, so each scope gets
 * its own instance, while the permissions provider is a singleton shared by all scopes.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Finanzas.Shared;

/// <summary>
/// Registro de servicios del módulo Finanzas.
/// </summary>
public static class DependencyInjection
{
    public static IServiceCollection AddFinanzas(this IServiceCollection services)
    {
        services.AddScoped<IMovimientoFinancieroService, MovimientoFinancieroService>();
        services.AddScoped<IFormaPagoService, FormaPagoService>();
        services.AddSingleton<IModuloPermisosProvider, FinanzasPermissionsProvider>();
        
        return services;
    }
}
