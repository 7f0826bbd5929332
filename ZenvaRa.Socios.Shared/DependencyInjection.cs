/*
 * Registers the partners module with a service collection: two scoped services built by factories
 * that pull their dependencies from the container, plus a singleton RBAC permissions provider.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Socios.Shared.Ports;
using ZenvaRa.Socios.Shared.Services;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Socios.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddSocios(this IServiceCollection services)
    {
        // The repository, finance and currency services come from GetRequiredService, which throws
        // if one is unregistered. The treasury repository and payment-method service come from
        // GetService and are passed as null when absent.
        services.AddScoped<ISociosService>(sp =>
        {
            var repo = sp.GetRequiredService<ISociosRepository>();
            var finanzas = sp.GetRequiredService<IMovimientoFinancieroService>();
            var moneda = sp.GetRequiredService<IConversorMoneda>();
            var tesoreria = sp.GetService<ITesoreriaRepository>();
            var formaPago = sp.GetService<IFormaPagoService>();

            return new SociosService(repo, finanzas, moneda, tesoreria, formaPago);
        });

        // Same pattern, needing only the repository and the finance service.
        services.AddScoped<IDividendosService>(sp =>
        {
            var repo = sp.GetRequiredService<ISociosRepository>();
            var finanzas = sp.GetRequiredService<IMovimientoFinancieroService>();
            var formaPago = sp.GetService<IFormaPagoService>();

            return new DividendosService(repo, finanzas, formaPago);
        });

        // Permisos del módulo Socios registrados (RBAC)
        services.AddSingleton<ZenvaRa.Rbac.Shared.Ports.IModuloPermisosProvider, SociosPermissionsProvider>();

        // Returns the same collection so registration calls can be chained.
        return services;
    }
}
