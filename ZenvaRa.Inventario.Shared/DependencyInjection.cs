/*
 * Registers InventarioService as the scoped implementation of IInventarioService and returns the
 * same collection so registration calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Inventario.Shared.Services;

namespace ZenvaRa.Inventario.Shared;

/// <summary>
/// Registro estándar del módulo Inventario.
/// </summary>
public static class DependencyInjection
{
    public static IServiceCollection AddInventario(this IServiceCollection services)
    {
        services.AddScoped<IInventarioService, InventarioService>();
        return services;
    }
}
