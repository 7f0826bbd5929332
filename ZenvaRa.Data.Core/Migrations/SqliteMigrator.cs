/*
 * Brings a SQLite database up to date with EF Core migrations. When the file at dbPath exists and
 * is not empty, it first asks the backup service for a copy in a Backups folder beside the file.
 * It then seeds the migration history of a database that was built without one, and only after
 * that runs MigrateAsync. Failures in the backup or the seeding are logged as warnings and never
 * stop the migration, but failures from MigrateAsync reach the caller.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZenvaRa.Data.Core.Backups;

namespace ZenvaRa.Data.Core.Migrations;

public class SqliteMigrator : ISqliteMigrator
{
    private readonly ISqliteBackupService _backupService;
    private readonly ILogger<SqliteMigrator> _logger;

    public SqliteMigrator(
        ISqliteBackupService backupService,
        ILogger<SqliteMigrator> logger)
    {
        _backupService = backupService;
        _logger = logger;
    }

    public async Task MigrateAsync(DbContext context, string dbPath, CancellationToken cancellationToken = default)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        // 1. Crear un respaldo preventivo si la base de datos ya existe en el disco
        if (File.Exists(dbPath) && new FileInfo(dbPath).Length > 0)
        {
            try
            {
                // GetDirectoryName returns null for a root path, which falls back to the
                // application base folder; for a bare file name it returns empty, so the Backups
                // folder is relative to the working directory.
                string backupDir = Path.Combine(Path.GetDirectoryName(dbPath) ?? AppDomain.CurrentDomain.BaseDirectory, "Backups");
                string backupPath = await _backupService.CrearCopiaSeguridadAsync(dbPath, backupDir);
                _logger.LogInformation("Respaldo preventivo creado exitosamente en: {RutaBackup}", backupPath);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "No se pudo generar el respaldo preventivo antes de migrar. Continuando con precaución.");
            }

            // This must run before MigrateAsync, because EF Core applies every migration missing
            // from __EFMigrationsHistory; without the seeded rows it would try to create tables
            // that already exist.
            await AsegurarHistorialMigracionesHeredadoAsync(context, cancellationToken);
        }

        // 2. Ejecutar las migraciones de Entity Framework Core
        _logger.LogInformation("Aplicando migraciones pendientes de Entity Framework Core...");
        await context.Database.MigrateAsync(cancellationToken);
        _logger.LogInformation("Migraciones de base de datos aplicadas correctamente.");
    }

    private async Task AsegurarHistorialMigracionesHeredadoAsync(DbContext context, CancellationToken cancellationToken)
    {
        try
        {
            var connection = context.Database.GetDbConnection();

            // Records whether this method opened the connection, so that it closes only a
            // connection it opened and leaves one that was already open as it was.
            bool shouldClose = false;
            if (connection.State != System.Data.ConnectionState.Open)
            {
                await connection.OpenAsync(cancellationToken);
                shouldClose = true;
            }

            try
            {
                bool historyExists = false;
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='__EFMigrationsHistory';";
                    long count = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken));
                    historyExists = count > 0;
                }

                // An existing history table means EF Core already tracks this database, so nothing
                // is seeded.
                if (!historyExists)
                {
                    bool tablesExist = false;
                    using (var cmd = connection.CreateCommand())
                    {
                        // Any one of these three tables marks the database as built without a
                        // history; if none is present, MigrateAsync is left to create everything.
                        cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name IN ('Usuarios', 'Roles', 'Productos');";
                        long count = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken));
                        tablesExist = count > 0;
                    }

                    if (tablesExist)
                    {
                        _logger.LogInformation("Base de datos existente sin historial de migraciones detectada. Inicializando __EFMigrationsHistory...");

                        using (var cmd = connection.CreateCommand())
                        {
                            // This is the layout EF Core uses for its history table, and IF NOT
                            // EXISTS makes the statement a no-op if the table is already there.
                            cmd.CommandText = @"
                                CREATE TABLE IF NOT EXISTS ""__EFMigrationsHistory"" (
                                    ""MigrationId"" TEXT NOT NULL CONSTRAINT ""PK___EFMigrationsHistory"" PRIMARY KEY,
                                    ""ProductVersion"" TEXT NOT NULL
                                );
                            ";
                            await cmd.ExecuteNonQueryAsync(cancellationToken);
                        }

                        // Each ID listed here is recorded as applied without being run, so
                        // MigrateAsync runs only the migrations added after these. An entry that
                        // does not match a real migration ID leaves that migration to be run.
                        var migrations = new[]
                        {
                            "20260713010112_InitialCreate",
                            "20260720235449_V2_ModulosCompletos",
                            "20260724023936_V3_CostoAdicional_Global",
                            "20260724025844_V4_EmpresaTransporte_Global",
                            "20260724134712_V5_PlataformaProveedor",
                            "20260724143051_V6_CotizacionesCompra",
                            "20260724172947_V7_ComprasMejorasDetalle"
                        };

                        foreach (var migrationId in migrations)
                        {
                            using var cmd = connection.CreateCommand();
                            // INSERT OR IGNORE skips an ID already stored under the primary key,
                            // so a repeated run adds no duplicates; the ID is passed as a
                            // parameter.
                            cmd.CommandText = @"
                                INSERT OR IGNORE INTO ""__EFMigrationsHistory"" (""MigrationId"", ""ProductVersion"")
                                VALUES (@id, '10.0.12');
                            ";
                            var param = cmd.CreateParameter();
                            param.ParameterName = "@id";
                            param.Value = migrationId;
                            cmd.Parameters.Add(param);
                            await cmd.ExecuteNonQueryAsync(cancellationToken);
                        }

                        _logger.LogInformation("Historial de migraciones inicializado exitosamente.");
                    }
                }
            }
            finally
            {
                if (shouldClose)
                {
                    await connection.CloseAsync();
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in the check or the seeding, including failure to open the connection,
            // is only logged, and MigrateAsync still runs afterwards.
            _logger.LogWarning(ex, "Error al comprobar historial heredado de migraciones en SQLite. Continuando con la migración estándar.");
        }
    }
}
