using Microsoft.Extensions.DependencyInjection;

namespace ZenvaRa.Tesoreria.UI;

public static class TesoreriaUIExtensions
{
    public static IServiceCollection AddTesoreriaUI(this IServiceCollection services)
    {
        // The pages resolve only services that AddTesoreria and AddMoneda register; returns the
        // same collection so calls can be chained.
        return services;
    }
}
