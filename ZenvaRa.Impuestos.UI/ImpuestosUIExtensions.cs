/*
 * Adds no services; the extension returns the collection unchanged for chaining.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ZenvaRa.Impuestos.UI;

public static class ImpuestosUIExtensions
{
    public static IServiceCollection AddImpuestosUI(this IServiceCollection services)
    {
        return services;
    }
}
