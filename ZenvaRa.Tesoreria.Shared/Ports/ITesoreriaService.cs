using ZenvaRa.Tesoreria.Shared.DTOs;

namespace ZenvaRa.Tesoreria.Shared.Ports;

/// <summary>
/// Servicio de aplicación para Tesorería: cuentas bancarias y movimientos.
/// 1.5 P4.
/// </summary>
public interface ITesoreriaService
{
    /// <summary>
    /// Same defaults as the repository's ObtenerCuentasAsync, so only active accounts are listed by
    /// default.
    /// </summary>
    Task<IReadOnlyList<CuentaBancariaDto>> ObtenerCuentasAsync(Guid? idEmpresa = null, bool soloActivas = true, CancellationToken cancellationToken = default);
    Task<CuentaBancariaDto?> ObtenerCuentaPorIdAsync(long idCuenta, CancellationToken cancellationToken = default);
    Task<CuentaBancariaDto> CrearCuentaAsync(CrearCuentaBancariaDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike CrearCuentaAsync, this returns a nullable DTO, so callers must handle getting no
    /// account back.
    /// </summary>
    Task<CuentaBancariaDto?> ActualizarCuentaAsync(long idCuenta, ActualizarCuentaBancariaDto dto, CancellationToken cancellationToken = default);
    Task<decimal> ObtenerSaldoCalculadoAsync(long idCuenta, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MovimientoTesoreriaDto>> ObtenerMovimientosAsync(long idCuenta, DateTime? desde = null, DateTime? hasta = null, bool? soloPendientesConciliar = null, CancellationToken cancellationToken = default);
    /// <summary>Transferir fondos entre cuentas (dos movimientos vinculados). 1.5 P8.</summary>
    Task<(MovimientoTesoreriaDto Origen, MovimientoTesoreriaDto Destino)> TransferirFondosAsync(TransferenciaFondosDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Obtiene o crea la cuenta bancaria que representa la caja/efectivo del sistema para una empresa. 1.5 P7.
    /// Si no existe para la empresa, la crea con un nombre por defecto.
    /// </summary>
    Task<CuentaBancariaDto> ObtenerOAsegurarCuentaEfectivoEmpresaAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// The motivo is required here even though the repository's annulment method has no parameter
    /// for it, so the reason has to be handled at this level.
    /// </summary>
    Task<bool> AnularMovimientoAsync(long idMovimiento, string motivo, CancellationToken cancellationToken = default);
}
