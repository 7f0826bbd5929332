using Microsoft.Extensions.Logging;

namespace OBBETIX.Desktop.Services.Storage;

/// <summary>
/// Files live under LocalApplicationData/ObbetixPOS_Data/Archivos. Callers keep only the relative
/// path that is returned and resolve it later with ObtenerRutaAbsoluta.
/// </summary>
public sealed class LocalFileStorageService : IFileStorageService
{
    private readonly ILogger<LocalFileStorageService> _logger;
    
    // Define la carpeta física base en la máquina del cliente (ej. C:\Users\Usuario\AppData\Local\ObbetixPOS_Data\Archivos)
    private readonly string _directorioBase = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
        "ObbetixPOS_Data", 
        "Archivos");

    public LocalFileStorageService(ILogger<LocalFileStorageService> logger)
    {
        _logger = logger;
    }

    public async Task<string> GuardarArchivoAsync(Stream contenido, string extension, string moduloFolder)
    {
        // 1. Crear el directorio del módulo si no existe (ej. ./Archivos/Pagos)
        var rutaCompletaDirectorio = Path.Combine(_directorioBase, moduloFolder);
        Directory.CreateDirectory(rutaCompletaDirectorio);

        // 2. Generar un nombre único con GUID para evitar colisiones
        var extensionLimpia = extension.StartsWith('.') ? extension.ToLowerInvariant() : "." + extension.ToLowerInvariant();
        // The extension is lowercased and given exactly one leading dot, so "JPG" and ".jpg" both
        // produce "<guid>.jpg".
        var nombreArchivo = $"{Guid.NewGuid()}{extensionLimpia}";
        
        // 3. Ruta física absoluta para escribir el archivo
        var rutaAbsoluta = Path.Combine(rutaCompletaDirectorio, nombreArchivo);

        // 4. Guardar el archivo físicamente
        try
        {
            await using var fileStream = new FileStream(rutaAbsoluta, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 81920, useAsync: true);
            await contenido.CopyToAsync(fileStream);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al guardar el archivo en: {RutaAbsoluta}", rutaAbsoluta);
            // The error is logged and then rethrown, so the caller still receives the original
            // exception.
            throw;
        }

        // 5. Retornamos la ruta RELATIVA (ej. "Pagos/2b3a4c5d-e6f7.jpg")
        return $"{moduloFolder}/{nombreArchivo}";
    }

    public string ObtenerRutaAbsoluta(string rutaRelativa)
    {
        // A blank path returns an empty string, never the base directory.
        if (string.IsNullOrWhiteSpace(rutaRelativa))
            return string.Empty;

        // Reemplazar barras normalizadas por las nativas del OS
        var rutaLimpia = rutaRelativa.Replace('/', Path.DirectorySeparatorChar);
        // Stored paths always use '/', as returned by GuardarArchivoAsync, and are converted to
        // the native separator here.
        return Path.Combine(_directorioBase, rutaLimpia);
    }

    public Task EliminarArchivoAsync(string rutaRelativa)
    {
        if (string.IsNullOrWhiteSpace(rutaRelativa))
            return Task.CompletedTask;

        var rutaAbsoluta = ObtenerRutaAbsoluta(rutaRelativa);
        // A missing file is not an error, and delete failures are only logged. Callers never
        // receive an exception from this method.
        try
        {
            if (File.Exists(rutaAbsoluta))
                File.Delete(rutaAbsoluta);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "No se pudo eliminar el archivo: {RutaAbsoluta}", rutaAbsoluta);
        }

        return Task.CompletedTask;
    }
}
