/*
 * Scanner contract with async and sync scan events, a manual trigger, an initialization flag and
 * an auto-add option for sales. It supports both sync and async disposal.
 */
namespace OBBETIX.Desktop.Services.Hardware;

public interface IBarcodeScannerService : IDisposable, IAsyncDisposable
{
    event Func<string, Task>? OnBarcodeScanned;
    event Action<string>? OnBarcodeScannedSync;
    bool IsInitialized { get; }
    bool AutoAgregarAlEscanearVentas { get; set; }
    Task InitializeAsync();
    void TriggerBarcodeScanned(string barcode);
}
