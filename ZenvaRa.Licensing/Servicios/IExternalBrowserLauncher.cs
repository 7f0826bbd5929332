/*
 * Opens a URL in an external browser and reports success as a boolean.
 */
namespace ZenvaRa.Licensing.Servicios;

public interface IExternalBrowserLauncher
{
    Task<bool> OpenBrowserAsync(string url);
}
