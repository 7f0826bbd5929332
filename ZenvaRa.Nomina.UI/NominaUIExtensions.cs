using Microsoft.Extensions.DependencyInjection;

namespace ZenvaRa.Nomina.UI;

public static class NominaUIExtensions
{
    public static IServiceCollection AddNominaUI(this IServiceCollection services)
    {
        // The pages resolve only services that AddNomina() and the shared modules already register,
        // so nothing is added here; returns the same collection so calls can be chained.
        return services;
    }
}
