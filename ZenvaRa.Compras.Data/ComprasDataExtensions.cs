using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace ZenvaRa.Compras.Data;

/// <summary>
/// Extensiones de inyección de dependencias para la capa de Data de Compras.
/// </summary>
public static class ComprasDataExtensions
{
    /// <summary>
    /// Registra el DbContext de SQLite para Compras. El IComprasRepository lo registra el host.
    /// </summary>
    public static IServiceCollection AddComprasData(this IServiceCollection services, Action<DbContextOptionsBuilder>? configure = null)
    {
        services.AddDbContext<ComprasDbContext>(options =>
        {
            configure?.Invoke(options);
        });
        return services;
    }
}
