/*
 * Declares the entity-level persistence contract for treasury: querying, creating and updating
 * bank accounts, computing an account balance, and listing, reading, recording and voiding
 * treasury movements. The account listing can be narrowed by an optional company id and an
 * active-only flag that defaults to true.
 */
using ZenvaRa.Tesoreria.Shared.Entities;

namespace ZenvaRa.Tesoreria.Shared.Ports;

/// <summary>
/// Repositorio de Tesorería: cuentas bancarias y movimientos criticos. 1.5 P4.
/// </summary>
public interface ITesoreriaRepository
{
    Task<IReadOnlyList<CuentaBancaria>> ObtenerCuentasAsync(Guid? idEmpresa = null, bool soloActivas = true, CancellationToken cancellationToken = default);
    Task<CuentaBancaria?> ObtenerCuentaPorIdAsync(long idCuenta, CancellationToken cancellationToken = default);
    Task<CuentaBancaria> CrearCuentaAsync(CuentaBancaria cuenta, CancellationToken cancellationToken = default);
    Task<CuentaBancaria> ActualizarCuentaAsync(CuentaBancaria cuenta, CancellationToken cancellationToken = default);
    /// <summary>
    /// The balance is returned as decimal, which keeps monetary amounts free of binary
    /// floating-point rounding.
    /// </summary>
    Task<decimal> CalcularSaldoCuentaAsync(long idCuenta, CancellationToken cancellationToken = default);

    /// <summary>
    /// The date bounds and the pending-reconciliation flag are all optional and default to null.
    /// </summary>
    Task<IReadOnlyList<MovimientoTesoreria>> ObtenerMovimientosAsync(long idCuenta, DateTime? desde = null, DateTime? hasta = null, bool? soloPendientesConciliar = null, CancellationToken cancellationToken = default);
    Task<MovimientoTesoreria?> ObtenerMovimientoPorIdAsync(long idMovimiento, CancellationToken cancellationToken = default);
    Task<MovimientoTesoreria> RegistrarMovimientoAsync(MovimientoTesoreria movimiento, CancellationToken cancellationToken = default);
    Task<bool> AnularMovimientoAsync(long idMovimiento, CancellationToken cancellationToken = default);
}
