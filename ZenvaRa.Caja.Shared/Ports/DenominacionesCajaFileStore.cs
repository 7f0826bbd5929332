/*
 * Builds denomination lists per currency by merging built-in defaults with custom values kept in a
 * JSON file. Reads go to the file on every call with no caching. Additions load the whole file,
 * merge into it, and write it all back. The one semaphore keeps writes from overlapping within
 * this instance. A file that is missing or cannot be read counts as having no custom values. Write
 * failures are ignored, so a failed save leaves only the values from before it.
 */
using System.Text.Json;

namespace ZenvaRa.Caja.Shared.Ports;

/// <summary>
/// Almacén local de denominaciones reales de billetes y monedas por moneda (código),
/// persistiendo los datos en un archivo JSON local.
/// </summary>
public class DenominacionesCajaFileStore : IDenominacionesCajaStore
{
    /// <summary>
    /// Denominaciones de fábrica en sus valores reales.
    /// </summary>
    private static readonly Dictionary<string, decimal[]> DenominacionesPorDefecto =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["COP"] = new[] {
                100000m, 50000m, 20000m, 10000m, 5000m, 2000m, 1000m, 500m, 200m, 100m, 50m
            },
            ["USD"] = new[] {
                100m, 50m, 20m, 10m, 5m, 2m, 1m
            },
            ["EUR"] = new[] {
                500m, 200m, 100m, 50m, 20m, 10m, 5m, 2m, 1m
            },
            ["VES"] = new[] {
                100m, 50m, 20m, 10m, 5m, 2m, 1m, 0.50m
            },
            ["BS"] = new[] {
                100m, 50m, 20m, 10m, 5m, 2m, 1m, 0.50m
            }
        };

    /// <summary>
    /// Used for any code without built-in defaults; for example, "GBP" starts from 100 down to 1.
    /// </summary>
    private static readonly decimal[] FallbackGeneral = new[] { 100m, 50m, 20m, 10m, 5m, 2m, 1m };

    /// <summary>
    /// Resolved once per process under the current user's local application data folder.
    /// </summary>
    private static readonly string ArchivoPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZenvaRa",
        "denominaciones_caja.json"
    );

    /// <summary>
    /// Held only by the two Guardar methods. ObtenerDenominacionesAsync never takes it, so
    /// GuardarDenominacionAsync can call it while holding this non-reentrant semaphore without
    /// deadlocking.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);

    /// <summary>
    /// The HashSet drops values that appear in both sources, and decimal equality treats 0.5 and
    /// 0.50 as equal. For example, COP with a saved 25000 yields 100000, 50000, 25000, 20000, and
    /// so on down to 50.
    /// </summary>
    public async Task<List<decimal>> ObtenerDenominacionesAsync(string codigoMoneda, CancellationToken ct = default)
    {
        var codigo = NormalizarCodigo(codigoMoneda);
        var personalizadas = await CargarDesdeArchivoAsync(ct);
        var combinadas = new HashSet<decimal>();

        // Añadir las denominaciones por defecto si existen para esta moneda.
        // Si la moneda no es estándar, añadimos al menos el set general de fallback.
        if (DenominacionesPorDefecto.TryGetValue(codigo, out var porDefecto))
        {
            foreach (var d in porDefecto)
                combinadas.Add(d);
        }
        else
        {
            foreach (var d in FallbackGeneral)
                combinadas.Add(d);
        }

        // Unir con denominaciones personalizadas/guardadas del archivo
        if (personalizadas.TryGetValue(codigo, out var extra))
        {
            foreach (var d in extra)
                combinadas.Add(d);
        }

        return combinadas.OrderByDescending(d => d).ToList();
    }

    public async Task<bool> GuardarDenominacionAsync(string codigoMoneda, decimal denominacion, CancellationToken ct = default)
    {
        // Zero or negative values return false before the lock or the file is touched.
        if (denominacion <= 0) return false;

        var codigo = NormalizarCodigo(codigoMoneda);

        await _lock.WaitAsync(ct);
        try
        {
            // Keys written by this class are always normalized to uppercase, so lookups with a
            // normalized code match even after deserialization.
            var dict = await CargarDesdeArchivoAsync(ct);

            if (!dict.TryGetValue(codigo, out var lista))
            {
                lista = new List<decimal>();
                dict[codigo] = lista;
            }

            // Obtener el listado actual de denominaciones aceptadas (defaults ∪ custom)
            var todas = await ObtenerDenominacionesAsync(codigo, ct);

            // Si ya existe, no añadir duplicados
            if (todas.Contains(denominacion))
            {
                // Returns false when the value is already a default or a saved value, such as
                // 50000 for COP. Any empty entry created just above is not written to the file.
                return false;
            }

            // The list lives inside dict, so adding to it changes what gets serialized.
            lista.Add(denominacion);
            await GuardarEnArchivoAsync(dict, ct);
            return true;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Duplicates are checked only against the saved list, not the defaults.
    /// ObtenerDenominacionesAsync removes any overlap when it merges.
    /// </summary>
    public async Task GuardarDenominacionesAsync(string codigoMoneda, IEnumerable<decimal> denominaciones, CancellationToken ct = default)
    {
        var codigo = NormalizarCodigo(codigoMoneda);
        var validas = denominaciones.Where(d => d > 0).ToList();
        // An input with no positive values returns without taking the lock.
        if (validas.Count == 0) return;

        await _lock.WaitAsync(ct);
        try
        {
            var dict = await CargarDesdeArchivoAsync(ct);
            if (!dict.TryGetValue(codigo, out var lista))
            {
                lista = new List<decimal>();
                dict[codigo] = lista;
            }

            bool huboCambios = false;
            foreach (var d in validas)
            {
                // Values are appended to lista as they go, so repeats within the input are added
                // once.
                if (!lista.Contains(d))
                {
                    lista.Add(d);
                    huboCambios = true;
                }
            }

            // The file is rewritten only when at least one new value was added.
            if (huboCambios)
            {
                await GuardarEnArchivoAsync(dict, ct);
            }
        }
        finally
        {
            _lock.Release();
        }
    }

    private static string NormalizarCodigo(string? codigo)
    {
        // Null or blank input becomes "COP"; " usd " becomes "USD".
        return string.IsNullOrWhiteSpace(codigo) ? "COP" : codigo.Trim().ToUpperInvariant();
    }

    // ── Métodos Auxiliares de Persistencia en Archivo ──────────────────────

    private static async Task<Dictionary<string, List<decimal>>> CargarDesdeArchivoAsync(CancellationToken ct)
    {
        try
        {
            if (!File.Exists(ArchivoPath))
            {
                return new Dictionary<string, List<decimal>>(StringComparer.OrdinalIgnoreCase);
            }

            var json = await File.ReadAllTextAsync(ArchivoPath, ct);
            // JSON content of null deserializes to null, which falls back to an empty dictionary.
            var data = JsonSerializer.Deserialize<Dictionary<string, List<decimal>>>(json);
            return data ?? new Dictionary<string, List<decimal>>(StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            // Catches every exception, including cancellation, so a cancelled read returns an
            // empty dictionary instead of throwing.
            return new Dictionary<string, List<decimal>>(StringComparer.OrdinalIgnoreCase);
        }
    }

    private static async Task GuardarEnArchivoAsync(Dictionary<string, List<decimal>> dict, CancellationToken ct)
    {
        try
        {
            var dir = Path.GetDirectoryName(ArchivoPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var json = JsonSerializer.Serialize(dict, new JsonSerializerOptions
            {
                WriteIndented = true
            });
            // Overwrites the whole file with the complete dictionary.
            await File.WriteAllTextAsync(ArchivoPath, json, ct);
        }
        catch
        {
            // Ignorar errores de persistencia en archivo local para mantener la operativa en mostrador
        }
    }
}
