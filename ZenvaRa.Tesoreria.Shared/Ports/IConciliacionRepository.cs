/*
 * Declares the entity-level persistence contract behind reconciliation: creating and reading bank
 * statements, listing statements per account and lines per statement, and setting or clearing the
 * treasury movement link on a single line. Lookups by id return a nullable entity.
 */
using ZenvaRa.Tesoreria.Shared.Entities;

namespace ZenvaRa.Tesoreria.Shared.Ports;

/// <summary>
/// Repositorio para conciliación bancaria: extractos y líneas. 1.5 P4.
/// </summary>
public interface IConciliacionRepository
{
    Task<ExtractoBancario> CrearExtractoAsync(ExtractoBancario extracto, CancellationToken cancellationToken = default);
    Task<ExtractoBancario?> ObtenerExtractoPorIdAsync(long idExtracto, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ExtractoBancario>> ObtenerExtractosPorCuentaAsync(long idCuenta, CancellationToken cancellationToken = default);
    /// <summary>
    /// The nullable soloPendientes filter defaults to null. It has the same shape as the service
    /// method of the same name, so that method can pass its argument straight through.
    /// </summary>
    Task<IReadOnlyList<LineaExtracto>> ObtenerLineasExtractoAsync(long idExtracto, bool? soloPendientes = null, CancellationToken cancellationToken = default);
    Task<LineaExtracto?> ObtenerLineaPorIdAsync(long idLinea, CancellationToken cancellationToken = default);
    /// <summary>Asigna IdMovimientoTesoreria a la línea (conciliar).</summary>
    Task<bool> VincularConciliacionAsync(long idLineaExtracto, long idMovimientoTesoreria, CancellationToken cancellationToken = default);
    /// <summary>Quita la vinculación (desconciliar).</summary>
    Task<bool> DesvincularConciliacionAsync(long idLineaExtracto, CancellationToken cancellationToken = default);
}
