using Impresoras;

namespace OBBETIX.Desktop.Services.Printing;

/// <summary>
/// Envio RAW (ESC/POS) a las impresoras instaladas del sistema a traves de la cola de impresion.
/// </summary>
public static class ThermalPrinterHelper
{
    public static List<string> GetInstalledPrinters() => ColaImpresion.ObtenerImpresoras();

    public static Task<bool> SendRawAsync(string printerName, byte[] data) => ColaImpresion.EnviarRawAsync(printerName, data);
}
