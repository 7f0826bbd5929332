namespace OBBETIX.Desktop.Services.Storage;

public interface IFileStorageService
{
    /// <summary>
    /// Guarda un archivo en disco local y retorna el path relativo o URI interno.
    /// </summary>
    Task<string> GuardarArchivoAsync(Stream contenido, string extension, string moduloFolder);
    /// <summary>
    /// Expects the value returned by GuardarArchivoAsync, not an absolute path.
    /// </summary>
    string ObtenerRutaAbsoluta(string rutaRelativa);
    Task EliminarArchivoAsync(string rutaRelativa);
}
