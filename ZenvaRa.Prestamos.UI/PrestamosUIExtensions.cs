using Microsoft.Extensions.DependencyInjection;

namespace ZenvaRa.Prestamos.UI;

public static class PrestamosUIExtensions
{
    public static IServiceCollection AddPrestamosUI(this IServiceCollection services)
    {
        // The pages resolve only services that AddPrestamos() and the shared modules already register,
        // so nothing is added here; returns the same collection so calls can be chained.
        return services;
    }
}
