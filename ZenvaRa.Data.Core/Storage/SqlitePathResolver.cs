using System;
using System.IO;

namespace ZenvaRa.Data.Core.Storage;

public static class SqlitePathResolver
{
    /// <summary>
    /// Resuelve la ruta absoluta de la base de datos en el entorno de la aplicación de escritorio.
    /// Crea dinámicamente la carpeta padre si no existe.
    /// </summary>
    /// <param name="appName">Nombre de la aplicación de escritorio (ej. "POS" o "Gestor")</param>
    /// <param name="dbFileName">Nombre del archivo SQLite. Por defecto "LocalData.db".</param>
    /// <returns>Ruta completa del archivo SQLite en el perfil del usuario (Local/AppData).</returns>
    public static string GetDatabasePath(string appName, string dbFileName = "LocalData.db")
    {
        // The folder is per user, under the local profile, so different users on one machine get
        // separate databases.
        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string folder = Path.Combine(localAppData, "ZenvaRa", appName);

        // The directory must exist before SQLite can create the file; CreateDirectory also builds
        // any missing parent folders.
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return Path.Combine(folder, dbFileName);
    }
}
