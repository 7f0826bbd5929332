/*
 * Application-facing port for loan operations. It offers a synchronous amortization simulation,
 * plus asynchronous creation, lookup, payment recording, portfolio summary, annulment and
 * deletion, returning DTOs or bool outcomes instead of entities.
 */
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Prestamos.Shared.Enums;

namespace ZenvaRa.Prestamos.Shared.Ports;

public interface IPrestamosService
{
    /// <summary>
    /// Simulation is the only synchronous member here and takes no cancellation token.
    /// </summary>
    TablaAmortizacionSimuladaDto SimularAmortizacion(SimularAmortizacionRequest request);

    Task<PrestamoDto> CrearPrestamoAsync(CrearPrestamoRequest request, CancellationToken cancellationToken = default);
    Task<PrestamoDto> ObtenerPrestamoPorIdAsync(long idPrestamo, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<PrestamoDto>> ObtenerPrestamosAsync(Guid? idEmpresa = null, EstadoPrestamo? estado = null, CancellationToken cancellationToken = default);

    Task<PagoCuotaDto> RegistrarPagoCuotaAsync(RegistrarPagoCuotaRequest request, CancellationToken cancellationToken = default);

    Task<ResumenCarteraPrestamosDto> ObtenerResumenCarteraAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Annulling a loan or a payment accepts an optional reason, which plain deletion does not.
    /// </summary>
    Task<bool> AnularPrestamoAsync(long idPrestamo, string? motivo = null, CancellationToken cancellationToken = default);

    Task<bool> EliminarPrestamoAsync(long idPrestamo, CancellationToken cancellationToken = default);

    Task<bool> AnularPagoCuotaAsync(long idPagoCuota, string? motivo = null, CancellationToken cancellationToken = default);
}
