/*
 * Checks for, downloads and applies application updates, keeping the last result and the download
 * progress as properties. Progress is reported through OnProgresoDescarga and also through an
 * optional per-call callback. Operations return a success flag with a message.
 */
using ZenvaRa.Licensing.Modelos;

namespace ZenvaRa.Licensing.Servicios;

public interface IServicioActualizaciones
{
    InfoActualizacion? UltimaInfo { get; }
    bool HayActualizacionDisponible { get; }
    bool EstaDescargando { get; }
    int ProgresoDescarga { get; }
    
    event Action<InfoActualizacion>? OnActualizacionDetectada;
    event Action<int>? OnProgresoDescarga;

    Task<InfoActualizacion?> VerificarActualizacionesAsync(string sistemaSlug, string versionActual, string canal = "Release", bool forzar = false);
    Task<(bool Success, string Message)> DescargarActualizacionAsync(Action<int>? onProgreso = null, CancellationToken ct = default);
    Task<(bool Success, string Message)> DescargarSilenciosamenteAsync(CancellationToken ct = default);
    /// <summary>
    /// Downgrade and installer lookup take an optional authorized version and default to the
    /// Release channel.
    /// </summary>
    Task<(bool Success, string Message)> EjecutarDowngradeAsync(string sistemaSlug, string? versionAutorizada = null, string canal = "Release", Action<int>? onProgreso = null, CancellationToken ct = default);
    Task<(bool Success, string? Url, string Message)> ObtenerUrlInstaladorAutorizadoAsync(string sistemaSlug, string? versionAutorizada = null, string canal = "Release", CancellationToken ct = default);
    void ReiniciarYAplicar();
}
