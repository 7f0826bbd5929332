/*
 * Declares the ledger persistence port: entries are created, read by id or by source module and
 * reference, voided, have their detail lines replaced, and are listed, alongside lookups for
 * detail lines by report filter, payment method use, account types and active accounts. Only
 * ObtenerAsientosAsync has a body, and it ignores its date and module arguments unless an
 * implementation overrides it.
 */
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.Ports;

/// <summary>
/// Puerto — Repositorio Contable Universal.
/// </summary>
public interface IMovimientoFinancieroRepository
{
    Task<MovimientoFinanciero> CrearAsync(MovimientoFinanciero movimiento, CancellationToken ct = default);

    Task<MovimientoFinanciero?> ObtenerPorIdAsync(int idMovimiento, CancellationToken ct = default);

    Task<MovimientoFinanciero?> ObtenerPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default);

    /// <summary>
    /// Same module and reference key as ObtenerPorOrigenAsync, but returns the matching entries as
    /// a list rather than one nullable entry.
    /// </summary>
    Task<List<MovimientoFinanciero>> ObtenerPorOrigenesAsync(
        ModuloOrigen moduloOrigen,
        int referenciaId,
        CancellationToken ct = default);

    Task<bool> AnularAsientoPorIdAsync(int idMovimiento, CancellationToken ct = default);

    Task<int> AnularPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default);

    Task<MovimientoFinanciero> ReemplazarDetallesAsync(
        MovimientoFinanciero asiento,
        IEnumerable<DetalleMovimiento> nuevasLineas,
        CancellationToken ct = default);

    Task<List<MovimientoFinanciero>> ObtenerTodosAsync(CancellationToken ct = default);

    /// <summary>
    /// Alias que acepta filtros opcionales; por defecto delega en ObtenerTodosAsync.
    /// </summary>
    Task<List<MovimientoFinanciero>> ObtenerAsientosAsync(
        DateTime? desde = null,
        DateTime? hasta = null,
        ModuloOrigen? modulo = null,
        CancellationToken ct = default)
        => ObtenerTodosAsync(ct);

    Task<List<DetalleMovimiento>> ObtenerDetallesAsync(
        FiltroReporteDto filtro,
        CancellationToken ct = default);

    Task<bool> ExisteUsoDeFormaPagoAsync(int idFormaPago, CancellationToken ct = default);

    /// <summary>
    /// Keyed by account id, so repeated ids in the input map to at most one entry each.
    /// </summary>
    Task<Dictionary<int, TipoCuentaFinanciera>> ObtenerTiposCuentaAsync(
        IEnumerable<int> idsCuenta,
        CancellationToken ct = default);

    Task<List<CuentaFinanciera>> ObtenerCuentasActivasAsync(CancellationToken ct = default);

    Task GuardarCambiosAsync(CancellationToken ct = default);
}
