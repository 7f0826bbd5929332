using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.Ports;

public interface IMovimientoFinancieroRepository
{
    Task<MovimientoFinanciero> CrearAsync(MovimientoFinanciero movimiento, CancellationToken ct = default);
    Task<MovimientoFinanciero?> ObtenerPorIdAsync(int idMovimiento, CancellationToken ct = default);
    /// <summary>
    /// Returns a single entry even though several can share this origin and reference; code that
    /// must act on all of them, such as voiding, needs ObtenerPorOrigenesAsync.
    /// </summary>
    Task<MovimientoFinanciero?> ObtenerPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default);

    /// <summary>
    /// Obtiene TODOS los asientos que pertenecen a un mismo hecho de negocio
    /// (múltiples formas de pago pueden generar varios asientos por la misma
    /// referencia). Usado por la anulación: sin este método solo se anulaba
    /// el primer asiento y los demás quedaban activos "huérfanos".
    /// </summary>
    Task<List<MovimientoFinanciero>> ObtenerPorOrigenesAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default);
    Task<bool> AnularAsientoPorIdAsync(int idMovimiento, CancellationToken ct = default);
    Task<int> AnularPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default);

    /// <summary>
    /// Reemplaza de forma atómica las líneas (DetalleMovimiento) de un asiento
    /// ya existente por un conjunto nuevo. Todo ocurre dentro de una única
    /// transacción (borrar las antiguas + insertar las nuevas + actualizar el
    /// total del asiento); si algo falla, hace rollback y no deja el asiento
    /// descuadrado ni con sus líneas mezcladas entre la versión vieja y la
    /// nueva.
    /// </summary>
    Task<MovimientoFinanciero> ReemplazarDetallesAsync(MovimientoFinanciero asiento, IEnumerable<DetalleMovimiento> nuevasLineas, CancellationToken ct = default);
    Task<List<MovimientoFinanciero>> ObtenerTodosAsync(CancellationToken ct = default);

    /// <summary>
    /// Default interface body: an implementation that doesn't override it returns every entry from
    /// ObtenerTodosAsync, so the date and module arguments take effect only in an override.
    /// </summary>
    public virtual Task<List<ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero>> ObtenerAsientosAsync(DateTime? desde = null, DateTime? hasta = null, ZenvaRa.Finanzas.Shared.Enums.ModuloOrigen? modulo = null, CancellationToken ct = default)
        => ObtenerTodosAsync(ct);

    /// <summary>Líneas de detalle filtradas por fecha y/o sesión de caja, con JOIN a la cabecera del asiento para poblar los filtros del reporte detallado.</summary>
    Task<List<DetalleMovimiento>> ObtenerDetallesAsync(FiltroReporteDto filtro, CancellationToken ct = default);

    /// <summary>True si la forma de pago ya fue usada en al menos una línea de detalle (histórico). Usado para proteger el inactivar/eliminar del catálogo (ST05) cuando ya hay movimientos.</summary>
    Task<bool> ExisteUsoDeFormaPagoAsync(int idFormaPago, CancellationToken ct = default);
    /// <summary>
    /// Batch lookup keyed by account id, so the type of every line of an entry, and with it
    /// AfectaCuadreDeCaja, can be resolved in one call.
    /// </summary>
    Task<Dictionary<int, TipoCuentaFinanciera>> ObtenerTiposCuentaAsync(IEnumerable<int> idsCuenta, CancellationToken ct = default);
    Task<List<CuentaFinanciera>> ObtenerCuentasActivasAsync(CancellationToken ct = default);

    /// <summary>Persiste los cambios pendientes del DbContext. Usado por Finanzas para actualizar balances/caja sin depender de EntityFrameworkCore directamente.</summary>
    Task GuardarCambiosAsync(CancellationToken ct = default);
}
