// Stand-in for the Windows print spooler (winspool), a device that is not here. It lists the printers
// named in the setting IMPRESORAS (separated by ';') and writes each raw job (ESC/POS bytes) as a file
// into IMPRESORAS_CARPETA/<printer>/, so a run can read what was printed.
namespace Impresoras;

public static class ColaImpresion
{
    public static List<string> ObtenerImpresoras() =>
        (Environment.GetEnvironmentVariable("IMPRESORAS") ?? string.Empty)
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();

    /// <summary>Escribe el trabajo crudo; falla si la impresora no esta instalada.</summary>
    public static async Task<bool> EnviarRawAsync(string impresora, byte[] datos)
    {
        if (string.IsNullOrWhiteSpace(impresora) || !ObtenerImpresoras().Contains(impresora))
            return false;

        var carpeta = Path.Combine(
            Environment.GetEnvironmentVariable("IMPRESORAS_CARPETA") ?? Path.Combine(Path.GetTempPath(), "impresoras"),
            string.Concat(impresora.Split(Path.GetInvalidFileNameChars())));
        Directory.CreateDirectory(carpeta);
        await File.WriteAllBytesAsync(Path.Combine(carpeta, $"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{Guid.NewGuid():N}.bin"), datos);
        return true;
    }
}
