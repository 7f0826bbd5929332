// Stand-in for the MAUI BlazorWebView package (Microsoft.AspNetCore.Components.WebView.Maui), which is
// not served here and has no Linux platform. AddMauiBlazorWebView keeps the app's service collection so
// that stubs/BlazorHost can serve the app's Routes component with those same registrations.
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            BlazorWebViewHost.ServiciosDeLaApp = services;
            return services;
        }
    }
}

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public static class BlazorWebViewHost
    {
        /// <summary>Servicios de la ultima app que registro su BlazorWebView.</summary>
        public static Microsoft.Extensions.DependencyInjection.IServiceCollection? ServiciosDeLaApp { get; set; }
    }
}
