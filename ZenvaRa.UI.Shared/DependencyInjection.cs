/*
 * Registers MudBlazor's services and a singleton theme service, returning the same collection for
 * chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using ZenvaRa.UI.Shared.Themes;

namespace ZenvaRa.UI.Shared;

public static class DependencyInjection
{
    public static IServiceCollection AddZenvaRaUI(this IServiceCollection services)
    {
        services.AddMudServices();
        // One ZenvaRaThemeService instance serves every IThemeService request.
        services.AddSingleton<IThemeService, ZenvaRaThemeService>();

        return services;
    }
}
