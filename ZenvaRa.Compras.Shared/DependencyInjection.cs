using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Compras.Shared.Services;

namespace ZenvaRa.Compras.Shared;

/// <summary>
/// Extensiones de registro de dependencias del motor de compras logístico.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Registra la calculadora de Landed Cost y el servicio de compras.
    /// </summary>
    public static IServiceCollection AddCompras(this IServiceCollection services)
    {
        // Both are scoped; the service takes the calculator plus the repository, which must be
        // registered separately, as must the optional finance and tax services if wanted.
        services.AddScoped<ILandedCostCalculator, LandedCostCalculator>();
        services.AddScoped<IComprasService, ComprasService>();
        return services;
    }
}
