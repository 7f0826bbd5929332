/*
 * Copies a SQLite database file to a timestamped backup in a folder, and copies a backup file back
 * over a database path. Both methods work synchronously and return an already completed task, so
 * their exceptions reach the caller directly rather than through the task.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Data.Common;

namespace ZenvaRa.Data.Core.Backups;

public interface ISqliteBackupService
{
    Task<string> CrearCopiaSeguridadAsync(string rutaDbOrigen, string carpetaDestino);
    Task RestaurarCopiaSeguridadAsync(string rutaRespaldo, string rutaDbDestino);
}

public class SqliteBackupService : ISqliteBackupService
{
    public Task<string> CrearCopiaSeguridadAsync(string rutaDbOrigen, string carpetaDestino)
    {
        if (!File.Exists(rutaDbOrigen))
        {
            throw new FileNotFoundException("No se encontró el archivo de base de datos origen.", rutaDbOrigen);
        }

        Directory.CreateDirectory(carpetaDestino);

        string nombreArchivo = Path.GetFileNameWithoutExtension(rutaDbOrigen);
        // Local time to the second, so two backups of the same file made within one second get the
        // same name, and the second copy overwrites the first.
        string marcaDeTiempo = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        string nombreRespaldo = $"{nombreArchivo}_backup_{marcaDeTiempo}.sqlite";
        string rutaDestino = Path.Combine(carpetaDestino, nombreRespaldo);

        // Copiar el archivo principal (se recomienda asegurar que no haya bloqueos o transacciones exclusivas activas)
        File.Copy(rutaDbOrigen, rutaDestino, overwrite: true);

        return Task.FromResult(rutaDestino);
    }

    public Task RestaurarCopiaSeguridadAsync(string rutaRespaldo, string rutaDbDestino)
    {
        if (!File.Exists(rutaRespaldo))
        {
            throw new FileNotFoundException("No se encontró el archivo de copia de seguridad.", rutaRespaldo);
        }

        // A bare file name yields an empty directory, so no folder is created and the file is
        // copied into the current working directory.
        string? directorio = Path.GetDirectoryName(rutaDbDestino);
        if (!string.IsNullOrWhiteSpace(directorio))
        {
            Directory.CreateDirectory(directorio);
        }

        File.Copy(rutaRespaldo, rutaDbDestino, overwrite: true);

        return Task.CompletedTask;
    }
}
