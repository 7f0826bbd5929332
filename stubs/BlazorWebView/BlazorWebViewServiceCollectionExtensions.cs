// Stand-in for the MAUI BlazorWebView package (Microsoft.AspNetCore.Components.WebView.Maui), which is
// not served here and has no Linux platform. AddMauiBlazorWebView keeps the app's service collection so
// that stubs/BlazorHost can serve the app's Routes component with those same registrations.
namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>Servicios de la ultima app que registro su BlazorWebView.</summary>
    public static IServiceCollection? ServiciosDeLaApp { get; private set; }

    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
    {
        ServiciosDeLaApp = services;
        return services;
    }
}
