/*
 * Opens a URL in the user's default browser, picking a launch command for the detected operating
 * system. A true result means only that a process could be started; an empty URL, an unknown
 * platform or any exception gives false.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ZenvaRa.Licensing.Servicios;

/// <summary>
/// Implementación concreta para Windows, macOS y Linux que abre la URL indicada en el navegador nativo por defecto del usuario.
/// </summary>
public class ExternalBrowserLauncher : IExternalBrowserLauncher
{
    public Task<bool> OpenBrowserAsync(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return Task.FromResult(false);
        }

        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // UseShellExecute must be true so Windows opens the URL through its registered
                // protocol handler; with it false, .NET Core would try to run the URL as an
                // executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
                return Task.FromResult(true);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Process.Start("open", url);
                return Task.FromResult(true);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", url);
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }
        catch
        {
            return Task.FromResult(false);
        }
    }
}
