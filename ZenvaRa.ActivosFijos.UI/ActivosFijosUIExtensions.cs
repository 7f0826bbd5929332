using Microsoft.Extensions.DependencyInjection;

namespace ZenvaRa.ActivosFijos.UI;

public static class ActivosFijosUIExtensions
{
    public static IServiceCollection AddActivosFijosUI(this IServiceCollection services)
    {
        // The pages resolve only services that AddActivosFijos registers; returns the same
        // collection so calls can be chained.
        return services;
    }
}
