/*
 * Registers CatalogoService as the scoped ICatalogoService; its ICatalogoRepository dependency
 * must be registered separately.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Catalogo.Shared.Services;

namespace ZenvaRa.Catalogo.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddCatalogo(this IServiceCollection services)
    {
        services.AddScoped<ICatalogoService, CatalogoService>();
        return services;
    }
}
