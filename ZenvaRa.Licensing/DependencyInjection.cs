/*
 * Registers every licensing service as a singleton, so each resolution returns one shared instance
 * for the container's lifetime and LicenciaStateService gets the same cloud-auth, telemetry,
 * token, hardware-id and browser objects as every other consumer. AddHttpClient adds the
 * IHttpClientFactory infrastructure, and the method returns the same collection so calls can be
 * chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Licensing.Hardware;
using ZenvaRa.Licensing.Tokens;
using ZenvaRa.Licensing.AntiTamper;
using ZenvaRa.Licensing.Servicios;

namespace ZenvaRa.Licensing;

public static class DependencyInjection
{
    /// <summary>
    /// Registra los servicios esenciales de licenciamiento, telemetría y anti-tamper en el contenedor de inyección de dependencias.
    /// </summary>
    public static IServiceCollection AddZenvaRaLicensing(this IServiceCollection services)
    {
        services.AddSingleton<IHardwareIdService, HardwareIdService>();
        services.AddSingleton<ITokenLocalService, TokenLocalService>();
        services.AddSingleton<IOfflineTamperDetector, OfflineTamperDetector>();
        services.AddSingleton<ITelemetriaClienteService, TelemetriaClienteService>();
        services.AddSingleton<IExternalBrowserLauncher, ExternalBrowserLauncher>();
        // Registration order does not matter, because the container builds LicenciaStateService's
        // constructor dependencies when the service is first requested.
        services.AddSingleton<IZenvaRaCloudAuthService, ZenvaRaCloudAuthService>();
        services.AddSingleton<ILicenciaStateService, LicenciaStateService>();
        services.AddHttpClient();
        services.AddSingleton<IServicioActualizaciones, ServicioActualizaciones>();
        services.AddSingleton<IPusherMonolitoService, PusherMonolitoService>();

        return services;
    }
}
