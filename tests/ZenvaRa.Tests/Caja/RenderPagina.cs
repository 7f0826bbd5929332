/*
 * Renders a component to an HTML string with HtmlRenderer over a provider built from the caller's
 * registrations, with MudBlazor, logging, a JS runtime that does nothing and a fixed navigation
 * base added. An optional callback runs against that provider before rendering, so seeded data is
 * visible to the page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using MudBlazor.Services;

namespace ZenvaRa.Tests.Caja;

/// <summary>Renders a page to HTML with MudBlazor's services, as the host's first render does (no JS runs).</summary>
internal static class RenderPagina
{
    public static async Task<string> RenderAsync<TPagina>(IServiceCollection services, Func<IServiceProvider, Task>? preparar = null) where TPagina : IComponent
    {
        services.AddLogging();
        services.AddMudServices();
        services.AddSingleton<IJSRuntime, SinJs>();
        services.AddSingleton<NavigationManager, Navegacion>();
        await using var provider = services.BuildServiceProvider();
        if (preparar is not null) await preparar(provider);
        await using var renderer = new HtmlRenderer(provider, NullLoggerFactory.Instance);
        // HtmlRenderer must be driven on its dispatcher, so both the render and the HTML
        // conversion run inside InvokeAsync.
        return await renderer.Dispatcher.InvokeAsync(async () => (await renderer.RenderComponentAsync<TPagina>()).ToHtmlString());
    }

    private sealed class SinJs : IJSRuntime
    {
        /// <summary>
        /// Every JS call completes at once with default(TValue), so components that read JS results
        /// get null or zero.
        /// </summary>
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => default;
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) => default;
    }

    private sealed class Navegacion : NavigationManager
    {
        /// <summary>
        /// NavigationManager throws if used before Initialize, so both base and current URI are set
        /// to localhost.
        /// </summary>
        public Navegacion() => Initialize("http://localhost/", "http://localhost/");
    }
}
