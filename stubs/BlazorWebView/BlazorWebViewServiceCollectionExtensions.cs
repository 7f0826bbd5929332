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
            // Como el paquete real (WebViewJSRuntime): un IJSRuntime por scope, sin vista hasta que la haya.
            Microsoft.Extensions.DependencyInjection.Extensions.ServiceCollectionDescriptorExtensions
                .TryAddScoped<Microsoft.JSInterop.IJSRuntime, SinVistaJSRuntime>(services);
            PreferenciasEnArchivo.Instalar();
            return services;
        }
    }
}

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    /// <summary>IJSRuntime de un scope sin vista web (p. ej. el arranque de MauiProgram): toda llamada JS falla.</summary>
    public sealed class SinVistaJSRuntime : Microsoft.JSInterop.JSRuntime
    {
        protected override void BeginInvokeJS(long taskId, string identifier, string? argsJson, Microsoft.JSInterop.JSCallResultType resultType, long targetInstanceId)
            => throw new System.InvalidOperationException("No hay una vista web conectada.");

        protected override void EndInvokeDotNet(Microsoft.JSInterop.Infrastructure.DotNetInvocationInfo invocationInfo, in Microsoft.JSInterop.Infrastructure.DotNetInvocationResult invocationResult)
            => throw new System.InvalidOperationException("No hay una vista web conectada.");
    }

    public static class BlazorWebViewHost
    {
        /// <summary>Servicios de la ultima app que registro su BlazorWebView.</summary>
        public static Microsoft.Extensions.DependencyInjection.IServiceCollection? ServiciosDeLaApp { get; set; }
    }
}
