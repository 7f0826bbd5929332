/*
 * Declares the contract for a loan service, using the shared DTO and enum types: one synchronous
 * amortization simulation and asynchronous operations over loans and installment payments, each
 * taking an optional CancellationToken.
 */
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Prestamos.Shared.Enums;

namespace ZenvaRa.Prestamos.Shared.Ports;

public interface IPrestamosService
{
    /// <summary>
    /// The only member with no Task or CancellationToken, so implementations return the simulated
    /// table directly.
    /// </summary>
    TablaAmortizacionSimuladaDto SimularAmortizacion(SimularAmortizacionRequest request);
    Task<PrestamoDto> CrearPrestamoAsync(CrearPrestamoRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// The nullable result lets an implementation report an unknown id without throwing.
    /// </summary>
    Task<PrestamoDto?> ObtenerPrestamoPorIdAsync(long idPrestamo, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<PrestamoDto>> ObtenerPrestamosAsync(Guid? idEmpresa = null, EstadoPrestamo? estado = null, CancellationToken cancellationToken = default);
    Task<PagoCuotaDto> RegistrarPagoCuotaAsync(RegistrarPagoCuotaRequest request, CancellationToken cancellationToken = default);
    Task<ResumenCarteraPrestamosDto> ObtenerResumenCarteraAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default);
    Task<bool> AnularPrestamoAsync(long idPrestamo, string? motivo = null, CancellationToken cancellationToken = default);
    Task<bool> EliminarPrestamoAsync(long idPrestamo, CancellationToken cancellationToken = default);
    Task<bool> AnularPagoCuotaAsync(long idPagoCuota, string? motivo = null, CancellationToken cancellationToken = default);
}
