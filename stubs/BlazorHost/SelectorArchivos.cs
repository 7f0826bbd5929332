// Stand-in for the operating system's file dialog behind MAUI's FilePicker (no desktop platform here):
// "choosing" a file answers the path named in the setting SELECTOR_ARCHIVOS_RUTA; with none, the choice
// is cancelled (null), as when the user closes the dialog.
using Microsoft.Maui.Storage;

namespace BlazorHost;

public class SelectorArchivos : IFilePicker
{
    public static void Instalar() =>
        typeof(FilePicker).GetMethod("SetDefault", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(null, new object[] { new SelectorArchivos() });

    public Task<FileResult?> PickAsync(PickOptions? options = null)
    {
        var ruta = Environment.GetEnvironmentVariable("SELECTOR_ARCHIVOS_RUTA");
        return Task.FromResult(string.IsNullOrWhiteSpace(ruta) || !File.Exists(ruta) ? null : new FileResult(ruta));
    }

    public async Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null) =>
        new[] { await PickAsync(options) }.Where(r => r != null);
}
