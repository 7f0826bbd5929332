using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ZenvaRa.Auditoria.Shared.Ports;
using ZenvaRa.Auditoria.Shared.Services;
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Auditoria.Shared;

/// <summary>
/// Extensiones de inyección de dependencias para el ensamblado de Auditoría & Seguridad Forense.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Registra los servicios de aplicación y complementos genéricos de auditoría.
    /// Requiere que IAuditoriaRepository (p.ej. AuditoriaEfRepository) sea registrado por el host de despliegue (Cloud API o Desktop).
    /// </summary>
    public static IServiceCollection AddAuditoria(this IServiceCollection services)
    {
        // TryAdd keeps any accessor the host registered earlier; a host registering its own
        // afterwards must replace it, not add a second one.
        services.TryAddScoped<IAuditoriaContextAccessor, DefaultAuditoriaContextAccessor>();
        // Scoped, matching the accessor and the repository the host is expected to register;
        // resolving without a registered IAuditoriaRepository fails.
        services.AddScoped<IAuditoriaService, AuditoriaService>();
        // Registered with AddSingleton rather than TryAdd, so it sits alongside other modules'
        // providers in the IEnumerable resolution; calling AddAuditoria twice registers it twice.
        services.AddSingleton<IModuloPermisosProvider, AuditoriaPermissionsProvider>();
        return services;
    }
}
