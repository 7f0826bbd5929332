using Microsoft.Extensions.DependencyInjection;

namespace ZenvaRa.Auditoria.UI;

public static class AuditoriaUIExtensions
{
    public static IServiceCollection AddAuditoriaUI(this IServiceCollection services)
    {
        // The pages resolve IAuditoriaService (AddAuditoria) and the MudBlazor services; nothing
        // else to register.
        return services;
    }
}
