/*
 * Sink for network events: notifications with a success flag, and errors with optional detail.
 */
namespace ZenvaRa.Networking.Services;

public interface IZenvaRaLogInspectorService
{
    void RegistrarNotificacion(string titulo, string detalle, bool Exitoso = true);
    void RegistrarError(string origen, string mensaje, string? detalle = null);
}
