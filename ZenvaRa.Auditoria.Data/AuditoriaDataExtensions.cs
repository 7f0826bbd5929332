/*
 * Registers the audit data layer in dependency injection: the EF Core context, the repository
 * behind IAuditoriaRepository and the save-changes interceptor. All are scoped, so one scope
 * shares one context.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Auditoria.Data.Data;
using ZenvaRa.Auditoria.Data.Repositories;
using ZenvaRa.Auditoria.Shared.Ports;

namespace ZenvaRa.Auditoria.Data;

public static class AuditoriaDataExtensions
{
    public static IServiceCollection AddAuditoriaData(
        this IServiceCollection services,
        Action<DbContextOptionsBuilder>? configure = null)
    {
        // The caller's delegate chooses the provider and connection. With no delegate, the context
        // is registered without any options set.
        services.AddDbContext<AuditoriaDbContext>(options =>
        {
            configure?.Invoke(options);
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        services.AddScoped<IAuditoriaRepository, SqliteAuditoriaRepository>();
        services.AddScoped<Interceptors.AuditoriaSaveChangesInterceptor>();

        return services;
    }
}
