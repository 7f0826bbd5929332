/*
 * Bridges a global barcode listener in the page's JavaScript to .NET subscribers. InitializeAsync
 * registers a DotNetObjectReference with obbetixBarcodeScanner.init, and the script calls
 * OnBarcodeScannedFromJs through that reference. Each scan is trimmed and normalized, then
 * delivered first to OnBarcodeScannedSync and afterwards, one at a time, to each OnBarcodeScanned
 * handler. DisposeAsync detaches the script listener before releasing the reference.
 */
using Microsoft.JSInterop;

namespace OBBETIX.Desktop.Services.Hardware;

public class BarcodeScannerService : IBarcodeScannerService, IDisposable, IAsyncDisposable
{
    private readonly IJSRuntime _jsRuntime;
    private DotNetObjectReference<BarcodeScannerService>? _dotNetRef;
    private bool _isInitialized;

    public event Func<string, Task>? OnBarcodeScanned;
    public event Action<string>? OnBarcodeScannedSync;

    public bool IsInitialized => _isInitialized;
    public bool AutoAgregarAlEscanearVentas { get; set; } = true;

    public BarcodeScannerService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public async Task InitializeAsync()
    {
        // Repeated calls do nothing once registration has succeeded. A failed registration is only
        // logged and leaves the service uninitialized, so a later call tries again.
        if (_isInitialized) return;

        try
        {
            _dotNetRef = DotNetObjectReference.Create(this);
            await _jsRuntime.InvokeVoidAsync("obbetixBarcodeScanner.init", _dotNetRef);
            _isInitialized = true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[BarcodeScannerService] Error al inicializar listener global: {ex.Message}");
        }
    }

    [JSInvokable]
    public async Task OnBarcodeScannedFromJs(string barcode)
    {
        if (string.IsNullOrWhiteSpace(barcode)) return;

        // Corrección universal de keyboard locales (ej: comilla simple ASCII 39 '\'' que deberia ser guion)
        barcode = barcode.Trim().Replace('\'', '-');

        // 1. Notificar síncronamente subscriptores nativos locales
        OnBarcodeScannedSync?.Invoke(barcode);

        // 2. Notificar notificaciones de componentes web asíncronos/Blazor
        if (OnBarcodeScanned != null)
        {
            // Handlers are awaited one by one from the invocation list, each inside its own
            // try/catch. A failing subscriber is logged and the remaining ones still receive the
            // code.
            var handlers = OnBarcodeScanned.GetInvocationList();
            foreach (var handler in handlers.Cast<Func<string, Task>>())
            {
                try
                {
                    await handler(barcode);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[BarcodeScannerService] Error en suscriptor OnBarcodeScanned: {ex.Message}");
                }
            }
        }
    }

    public void TriggerBarcodeScanned(string barcode)
    {
        // Runs the same path as a real scan but does not wait for the async handlers to finish.
        _ = OnBarcodeScannedFromJs(barcode);
    }

    public void Dispose()
    {
        if (_dotNetRef != null)
        {
            _dotNetRef.Dispose();
            _dotNetRef = null;
            _isInitialized = false;
        }
        GC.SuppressFinalize(this);
    }

    public async ValueTask DisposeAsync()
    {
        if (_dotNetRef != null)
        {
            try
            {
                // The script listener is detached first, with errors ignored, and then the .NET
                // reference is released.
                await _jsRuntime.InvokeVoidAsync("obbetixBarcodeScanner.dispose");
            }
            catch { }
            Dispose();
        }
    }
}
