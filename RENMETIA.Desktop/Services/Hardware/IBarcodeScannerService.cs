namespace RENMETIA.Desktop.Services.Hardware;

/// <summary>Lector de codigo de barras USB/HID (teclado) escuchado por JavaScript.</summary>
public interface IBarcodeScannerService : IDisposable, IAsyncDisposable
{
    event Func<string, Task>? OnBarcodeScanned;
    event Action<string>? OnBarcodeScannedSync;
    bool IsInitialized { get; }
    Task InitializeAsync();
    void TriggerBarcodeScanned(string barcode);
}
