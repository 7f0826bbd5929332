/*
 * Raises an async event for each new update notice once IniciarAsync has a JS runtime and slug.
 */
using ZenvaRa.Licensing.Modelos;

namespace ZenvaRa.Licensing.Servicios;

public interface IPusherMonolitoService : IAsyncDisposable
{
    bool EstaConectado { get; }
    event Func<InfoNuevaActualizacionPusher, Task>? OnNuevaActualizacion;
    Task<bool> IniciarAsync(Microsoft.JSInterop.IJSRuntime jsRuntime, string slug);
}
