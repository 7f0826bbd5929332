/*
 * Registers the payroll, settlement and withholding-remittance services with a per-scope lifetime
 * and the payroll permission provider as one shared instance, then returns the same collection so
 * calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Nomina.Shared.Services;
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Nomina.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddNomina(this IServiceCollection services)
    {
        services.AddScoped<INominaService, NominaService>();
        services.AddScoped<ILiquidacionesService, ZenvaRa.Nomina.Shared.Services.LiquidacionesService>();
        services.AddScoped<IEnteroRetencionesService, ZenvaRa.Nomina.Shared.Services.EnteroRetencionesService>();
        services.AddSingleton<IModuloPermisosProvider, NominaPermissionsProvider>();
        return services;
    }
}
