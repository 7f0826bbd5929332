/*
 * Copies payment methods from a separate SQLite file into the module's context, skipping rows
 * whose trimmed name already exists, ignoring case. LeerLegacyAsync first reads with the Orden
 * column and falls back to a read without it. A missing, blank-path or unreadable source yields no
 * rows and no save. Added rows are numbered after the current maximum Orden, and one
 * SaveChangesAsync commits them only when at least one was added.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Finanzas.Shared.Entities;

namespace ZenvaRa.Finanzas.Data;

public static class FormaPagoImportadorLegacy
{
    public static async Task<ResultadoImportacionFormaPago> ImportarAsync(
        FinanzasDbContext modulo,
        string rutaDbLegacy,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(modulo);

        var filas = await LeerLegacyAsync(rutaDbLegacy, ct);
        if (filas.Count == 0)
        {
            return new(0, 0);
        }

        // Stored names are trimmed in memory into a case-insensitive set, and each imported name
        // is added to the same set, so repeats inside the source file are also skipped.
        var nombresExistentes = (await modulo.FormasPago
            .AsNoTracking()
            .Select(f => f.Nombre)
            .ToListAsync(ct))
            .Select(Normalizar)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // The nullable cast makes an empty table give null, so numbering starts at 1; with a
        // current maximum of 4, imports get 5, 6, and so on.
        int siguienteOrden = (await modulo.FormasPago.MaxAsync(f => (int?)f.Orden, ct) ?? 0) + 1;
        int importadas = 0;
        int omitidas = 0;

        // Rows with a positive source Orden come first in that order. Rows with Orden 0, including
        // those read without the column, go last. Ties are broken by source id.
        foreach (var fila in filas.OrderBy(f => f.Orden > 0 ? f.Orden : int.MaxValue).ThenBy(f => f.IdFormaPago))
        {
            if (!nombresExistentes.Add(Normalizar(fila.Nombre)))
            {
                omitidas++;
                continue;
            }

            modulo.FormasPago.Add(new FormaPago
            {
                Nombre = fila.Nombre.Trim(),
                RequiereReferencia = fila.RequiereReferencia,
                Orden = siguienteOrden++,
                Estado = fila.Estado
            });
            importadas++;
        }

        if (importadas > 0)
        {
            await modulo.SaveChangesAsync(ct);
        }

        return new(importadas, omitidas);
    }

    private static string Normalizar(string? nombre) => (nombre ?? string.Empty).Trim();

    private static async Task<List<FilaFormaPagoLegacy>> LeerLegacyAsync(
        string? rutaDbLegacy,
        CancellationToken ct)
    {
        // A blank path or absent file counts as nothing to import rather than an error.
        if (string.IsNullOrWhiteSpace(rutaDbLegacy) || !File.Exists(rutaDbLegacy))
        {
            return [];
        }

        try
        {
            return await LeerAsync(rutaDbLegacy, conOrden: true, ct);
        }
        catch (SqliteException)
        {
            // BD creada por una versión anterior del script, sin columna Orden.
        }

        try
        {
            return await LeerAsync(rutaDbLegacy, conOrden: false, ct);
        }
        catch (SqliteException)
        {
            // BD sin la tabla FormasPago (legacy incompleto) - no hay nada que importar.
            return [];
        }
    }

    private static async Task<List<FilaFormaPagoLegacy>> LeerAsync(
        string rutaDb,
        bool conOrden,
        CancellationToken ct)
    {
        string columnas = conOrden
            ? "IdFormaPago, Nombre, RequiereReferencia, Orden, Estado"
            : "IdFormaPago, Nombre, RequiereReferencia, Estado";

        var filas = new List<FilaFormaPagoLegacy>();
        // Read-only mode leaves the source file unchanged, and with pooling off, disposing the
        // connection really closes it.
        var cadenaConexion = new SqliteConnectionStringBuilder
        {
            DataSource = rutaDb,
            Mode = SqliteOpenMode.ReadOnly,
            Pooling = false
        };
        await using var conexion = new SqliteConnection(cadenaConexion.ToString());
        await conexion.OpenAsync(ct);

        await using var comando = conexion.CreateCommand();
        comando.CommandText = $"SELECT {columnas} FROM FormasPago";

        await using var lector = await comando.ExecuteReaderAsync(ct);
        while (await lector.ReadAsync(ct))
        {
            var nombre = lector.IsDBNull(1) ? string.Empty : lector.GetString(1);
            // Blank-named rows are dropped here, so they count as neither imported nor omitted.
            if (string.IsNullOrWhiteSpace(nombre))
            {
                continue;
            }

            // Indexes shift by one when Orden is absent. A null id or Orden reads as 0, a null
            // RequiereReferencia as false, and a null Estado as true.
            filas.Add(new(
                lector.IsDBNull(0) ? 0 : lector.GetInt32(0),
                nombre,
                !lector.IsDBNull(2) && lector.GetBoolean(2),
                conOrden && !lector.IsDBNull(3) ? lector.GetInt32(3) : 0,
                lector.IsDBNull(conOrden ? 4 : 3) || lector.GetBoolean(conOrden ? 4 : 3)));
        }

        return filas;
    }

    private sealed record FilaFormaPagoLegacy(
        int IdFormaPago,
        string Nombre,
        bool RequiereReferencia,
        int Orden,
        bool Estado);
}

/// <summary>
/// OmitidasPorNombre counts only name duplicates. RealizoCambios is true exactly when rows were
/// saved.
/// </summary>
public sealed record ResultadoImportacionFormaPago(int Importadas, int OmitidasPorNombre)
{
    public bool RealizoCambios => Importadas > 0;
}
