using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Impuestos.Shared.Ports;
using ZenvaRa.Impuestos.Shared.Services;
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Impuestos.Shared;

public static class DependencyInjection
{
    /// <summary>
    /// Registra los servicios de cálculo impositivo y el proveedor de permisos del módulo.
    /// </summary>
    public static IServiceCollection AddImpuestos(this IServiceCollection services)
    {
        // The calculator is a singleton shared by every request, so it must keep no per-call
        // state; everything it needs arrives as arguments.
        services.AddSingleton<IImpuestosCalculator, ImpuestosCalculator>();
        services.AddScoped<IImpuestosService, ImpuestosService>();
        // AddSingleton appends rather than replaces, so this sits beside other modules' providers
        // of the same interface.
        services.AddSingleton<IModuloPermisosProvider, ImpuestosPermissionsProvider>();
        return services;
    }
}
