using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Networking.Handlers;
using ZenvaRa.Networking.Models;
using ZenvaRa.Networking.Services;

namespace ZenvaRa.Networking;

public static class DependencyInjection
{
    public const string NombreClienteApi = "ZenvaRaApiClient";

    /// <summary>
    /// Registra el entorno activo, el inspector de logs, el handler de logging HTTP y el cliente con nombre "ZenvaRaApiClient".
    /// El entorno es "ZenvaRaNetworking:EntornoActivo" (por defecto Production, y Development si Production no existe).
    /// </summary>
    public static IServiceCollection AddZenvaRaNetworking(this IServiceCollection services, IConfiguration configuration)
    {
        var entornos = configuration.GetSection("ZenvaRaNetworking:Entornos");
        var nombre = configuration["ZenvaRaNetworking:EntornoActivo"];
        if (string.IsNullOrWhiteSpace(nombre))
        {
            nombre = entornos.GetSection("Production").Exists() || !entornos.GetSection("Development").Exists() ? "Production" : "Development";
        }

        var entorno = new EntornoConfig { Nombre = nombre };
        entornos.GetSection(nombre).Bind(entorno);

        services.AddSingleton(entorno);
        services.AddSingleton<IZenvaRaLogInspectorService, ZenvaRaLogInspectorService>();
        services.AddTransient<ZenvaRaHttpLoggingHandler>();

        services.AddHttpClient(NombreClienteApi, client =>
        {
            // Sin ApiBaseUrl el cliente queda sin BaseAddress y cada servicio aplica su propio respaldo.
            if (!string.IsNullOrWhiteSpace(entorno.ApiBaseUrl))
            {
                client.BaseAddress = new Uri(entorno.ApiBaseUrl.TrimEnd('/') + "/");
            }
            client.Timeout = TimeSpan.FromSeconds(entorno.TimeoutSegundos > 0 ? entorno.TimeoutSegundos : 15);
        }).AddHttpMessageHandler<ZenvaRaHttpLoggingHandler>();

        return services;
    }
}
