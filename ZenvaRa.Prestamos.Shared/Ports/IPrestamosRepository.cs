/*
 * Persistence port for loans, their amortization installments and installment payments, each
 * addressed by a long id. Every member is asynchronous and takes an optional cancellation token.
 */
using ZenvaRa.Prestamos.Shared.Entities;
using ZenvaRa.Prestamos.Shared.Enums;

namespace ZenvaRa.Prestamos.Shared.Ports;

public interface IPrestamosRepository
{
    /// <summary>
    /// Loans support save, fetch, filtered listing, update and delete, and each delete reports its
    /// outcome as a bool.
    /// </summary>
    Task<Prestamo> GuardarPrestamoAsync(Prestamo prestamo, CancellationToken cancellationToken = default);
    Task<Prestamo> ObtenerPrestamoPorIdAsync(long idPrestamo, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Prestamo>> ObtenerPrestamosAsync(Guid? idEmpresa = null, EstadoPrestamo? estado = null, CancellationToken cancellationToken = default);
    Task<Prestamo> ActualizarPrestamoAsync(Prestamo prestamo, CancellationToken cancellationToken = default);
    Task<bool> EliminarPrestamoAsync(long idPrestamo, CancellationToken cancellationToken = default);

    /// <summary>
    /// Installments can only be fetched, singly or per loan, and updated; this port offers no way
    /// to add or remove them.
    /// </summary>
    Task<CuotaAmortizacion> ObtenerCuotaPorIdAsync(long idCuota, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<CuotaAmortizacion>> ObtenerCuotasPorPrestamoAsync(long idPrestamo, CancellationToken cancellationToken = default);
    Task<CuotaAmortizacion> ActualizarCuotaAsync(CuotaAmortizacion cuota, CancellationToken cancellationToken = default);

    Task<PagoCuotaPrestamo> GuardarPagoAsync(PagoCuotaPrestamo pago, CancellationToken cancellationToken = default);
    Task<PagoCuotaPrestamo> ObtenerPagoPorIdAsync(long idPagoCuota, CancellationToken cancellationToken = default);
    Task<bool> EliminarPagoAsync(long idPagoCuota, CancellationToken cancellationToken = default);
}
