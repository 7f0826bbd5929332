using Microsoft.Extensions.DependencyInjection;

namespace ZenvaRa.Socios.UI;

public static class SociosUIExtensions
{
    public static IServiceCollection AddSociosUI(this IServiceCollection services)
    {
        // The pages resolve only services that AddSocios() and the shared modules already register,
        // so nothing is added here; returns the same collection so calls can be chained.
        return services;
    }
}
