/*
 * Declares the DTO-level contract for bank reconciliation: importing a statement, listing
 * statements per account and lines per statement, matching lines automatically by reference and
 * amount, and linking or unlinking one line by hand. All calls are asynchronous and take an
 * optional cancellation token.
 */
using ZenvaRa.Tesoreria.Shared.DTOs;

namespace ZenvaRa.Tesoreria.Shared.Ports;

/// <summary>
/// Servicio de aplicación para conciliación bancaria. 1.5 P4.
/// </summary>
public interface IConciliacionBancariaService
{
    Task<ExtractoBancarioDto> ImportarExtractoAsync(ImportarExtractoRequest request, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ExtractoBancarioDto>> ObtenerExtractosPorCuentaAsync(long idCuenta, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LineaExtractoDto>> ObtenerLineasExtractoAsync(long idExtracto, bool? soloPendientes = null, CancellationToken cancellationToken = default);
    Task<ResultadoConciliacionDto> AutoConciliarPorReferenciaYMontoAsync(long idExtracto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Each call names one statement line and one treasury movement by id.
    /// </summary>
    Task<bool> ConciliarManualmenteAsync(long idLineaExtracto, long idMovimientoTesoreria, CancellationToken cancellationToken = default);
    Task<bool> DesconciliarAsync(long idLineaExtracto, CancellationToken cancellationToken = default);
}
