/*
 * Registration entry for the purchases UI that adds no services and returns the same collection so
 * calls can chain.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ZenvaRa.Compras.UI;

public static class ComprasUIExtensions
{
    public static IServiceCollection AddComprasUI(this IServiceCollection services)
    {
        return services;
    }
}
