/*
 * Registers the loan module in a service collection: a scoped amortization calculator, a scoped
 * loan service built by a factory that pulls its collaborators from the container, and a singleton
 * provider that publishes the module's RBAC permissions.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Prestamos.Shared.Ports;
using ZenvaRa.Prestamos.Shared.Services;
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Prestamos.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddPrestamos(this IServiceCollection services)
    {
        services.AddScoped<IAmortizacionCalculator, AmortizacionCalculator>();
        // The repository, calculator, financial movement service and currency converter use
        // GetRequiredService and throw if unregistered, while the treasury repository and
        // payment-form service use GetService and may be passed as null.
        services.AddScoped<IPrestamosService>(sp => new PrestamosService(
            sp.GetRequiredService<IPrestamosRepository>(),
            sp.GetRequiredService<IAmortizacionCalculator>(),
            sp.GetRequiredService<ZenvaRa.Finanzas.Shared.Services.IMovimientoFinancieroService>(),
            sp.GetRequiredService<ZenvaRa.Moneda.Shared.Ports.IConversorMoneda>(),
            sp.GetService<ZenvaRa.Tesoreria.Shared.Ports.ITesoreriaRepository>(),
            sp.GetService<ZenvaRa.Finanzas.Shared.Services.IFormaPagoService>()
        ));

        // Registrar permisos del módulo Prestamos para RBAC
        services.AddSingleton<IModuloPermisosProvider, PrestamosPermissionsProvider>();

        // Returns the same collection so calls can be chained.
        return services;
    }
}
