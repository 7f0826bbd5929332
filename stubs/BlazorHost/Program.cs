// Stand-in for the desktop window that hosts a BlazorWebView: it calls the app's own
// MauiProgram.CreateMauiApp() (every registration, migration and seed runs as written), then serves the
// app's Routes component with ASP.NET Core's interactive server rendering on the address given by --urls.
// Usage: dotnet run --project stubs/BlazorHost -- obbetix|renmetia --urls http://127.0.0.1:5080
using BlazorHost.Components;
using Microsoft.Maui.Hosting;

var programa = args.FirstOrDefault()?.ToLowerInvariant();
var (mauiProgram, routes) = programa switch
{
    "obbetix" => ("OBBETIX.Desktop.MauiProgram, OBBETIX.Desktop", "OBBETIX.Desktop.Components.Routes, OBBETIX.Desktop"),
    "renmetia" => ("RENMETIA.Desktop.MauiProgram, RENMETIA.Desktop", "RENMETIA.Desktop.Components.Routes, RENMETIA.Desktop"),
    _ => throw new ArgumentException("Primer argumento: obbetix o renmetia.")
};

BlazorHost.SelectorArchivos.Instalar();
var crearApp = Type.GetType(mauiProgram, throwOnError: true)!.GetMethod("CreateMauiApp")!;
var mauiApp = (MauiApp)crearApp.Invoke(null, null)!;
var serviciosApp = Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebViewHost.ServiciosDeLaApp
    ?? throw new InvalidOperationException("La app no llamo a AddMauiBlazorWebView().");
HostDocument.Routes = Type.GetType(routes, throwOnError: true)!;
HostDocument.Script = $"_content/{HostDocument.Routes.Assembly.GetName().Name}/js/{programa}.js";

// Development: los archivos de _content/ (MudBlazor, scripts de la app) se sirven desde los proyectos
// referenciados, como al depurar la app de escritorio.
var web = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args.Skip(1).ToArray(),
    EnvironmentName = Environments.Development
});
// Como el contenedor de la MauiApp: sin validar registros al construir ni scopes.
web.Host.UseDefaultServiceProvider(o => { o.ValidateOnBuild = false; o.ValidateScopes = false; });
web.Services.AddRazorComponents().AddInteractiveServerComponents();
var propios = web.Services.Select(d => d.ServiceType).ToHashSet();

// Cada circuito del navegador tiene su propio scope, como cada BlazorWebView; los singletons son las
// mismas instancias que la MauiApp inicializo al arrancar.
foreach (var d in serviciosApp)
{
    if (propios.Contains(d.ServiceType))
        continue;
    if (d.Lifetime != ServiceLifetime.Singleton || d.ServiceType.IsGenericTypeDefinition)
        web.Services.Add(d);
    else if (d.IsKeyedService)
        web.Services.AddKeyedSingleton(d.ServiceType, d.ServiceKey, (_, k) => mauiApp.Services.GetRequiredKeyedService(d.ServiceType, k));
    else
        web.Services.AddSingleton(d.ServiceType, _ => mauiApp.Services.GetRequiredService(d.ServiceType));
}

var app = web.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<HostDocument>().AddInteractiveServerRenderMode();
app.Run();
