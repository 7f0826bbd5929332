/*
 * Connects a browser-side keyboard listener to .NET. InitializeAsync passes a
 * DotNetObjectReference to the JS function renmetiaBarcodeScanner.init, and JS calls back
 * OnBarcodeScannedFromJs with each scanned code. That method cleans the code, logs it, raises the
 * sync event, then awaits each async subscriber in turn. TriggerBarcodeScanned sends a code down
 * the same path from .NET. DisposeAsync tells JS to drop its listener before the reference is
 * released.
 */
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using ZenvaRa.Networking.Services;

namespace RENMETIA.Desktop.Services.Hardware
{
    /// <summary>
    /// Servicio global de lectura de código de barras integrado en RENMETIA Desktop.
    /// Inyecta un listener global en JS para capturar ráfagas de lectores USB/HID de escritorio.
    /// </summary>
public class BarcodeScannerService : IBarcodeScannerService, IDisposable, IAsyncDisposable
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly IZenvaRaLogInspectorService? _logInspector;
        /// <summary>
        /// Non-null from the start of InitializeAsync until Dispose releases it.
        /// </summary>
        private DotNetObjectReference<BarcodeScannerService>? _dotNetRef;
        private bool _isInitialized;

        /// <summary>
        /// Evento global que emite el código de barras ya procesado.
        /// </summary>
        public event Func<string, Task>? OnBarcodeScanned;

        public event Action<string>? OnBarcodeScannedSync;

        public bool IsInitialized => _isInitialized;

        public BarcodeScannerService(IJSRuntime jsRuntime, IZenvaRaLogInspectorService? logInspector = null)
        {
            _jsRuntime = jsRuntime;
            _logInspector = logInspector;
        }

        public async Task InitializeAsync()
        {
            // Prevents a second reference and listener; Dispose clears the flag, so initializing
            // again afterwards is possible.
            if (_isInitialized) return;

            try
            {
                _dotNetRef = DotNetObjectReference.Create(this);
                await _jsRuntime.InvokeVoidAsync("renmetiaBarcodeScanner.init", _dotNetRef);
                // Set only after the JS call succeeds, so a failed init leaves it false and a
                // later call can retry.
                _isInitialized = true;
                _logInspector?.RegistrarNotificacion("Hardware.Scanner", "Lector de código de barras USB/HID listo y escuchando en segundo plano.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[RenmetiaBarcodeScannerService] Error al inicializar listener global: {ex.Message}");
                _logInspector?.RegistrarError("Hardware.Scanner", ex.Message, ex.ToString());
            }
        }

        [JSInvokable]
        public async Task OnBarcodeScannedFromJs(string barcode)
        {
            // Null, empty or whitespace-only codes are dropped before any logging or event. For
            // example, "  AB'12 " becomes "AB-12".
            if (string.IsNullOrWhiteSpace(barcode)) return;
            
            // Sanitización adicional en frontend por seguridad AppSec
            barcode = barcode.Trim().Replace("'", "-");
            _logInspector?.RegistrarNotificacion("Hardware.Scanner", $"Código escaneado: '{barcode}'");
            // Sync handlers run first and are not wrapped, so an exception here ends the method
            // before any async subscriber runs.
            OnBarcodeScannedSync?.Invoke(barcode);

            if (OnBarcodeScanned != null)
            {
                // A multicast Func<string, Task> invoked directly would return only the last
                // handler's task; walking the list awaits each one and isolates their exceptions.
                var invocationList = OnBarcodeScanned.GetInvocationList();
                foreach (Func<string, Task> handler in invocationList)
                {
                    try
                    {
                        await handler(barcode);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[RenmetiaBarcodeScannerService] Error en suscriptor: {ex.Message}");
                        _logInspector?.RegistrarError("Hardware.Scanner", ex.Message, ex.ToString());
                    }
                }
            }
        }

        public void TriggerBarcodeScanned(string barcode)
        {
            // The task is discarded, so this returns before async subscribers finish, and
            // exceptions from sync handlers are not observed.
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
                    // Stops JS callbacks before the reference is disposed; failures are ignored so
                    // disposal still completes.
                    await _jsRuntime.InvokeVoidAsync("renmetiaBarcodeScanner.dispose");
                }
                catch { /* JS runtime may be gone */ }
                Dispose();
            }
        }
    }
}
