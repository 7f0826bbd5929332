/*
 * Registers EmpresaService as the scoped IEmpresaService. Resolving it also needs an
 * IEmpresaRepository registration, which this method does not add.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Empresa.Shared.Services;

namespace ZenvaRa.Empresa.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddEmpresa(this IServiceCollection services)
    {
        services.AddScoped<IEmpresaService, EmpresaService>();
        return services;
    }
}
