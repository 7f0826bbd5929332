using System.Collections.Generic;
using System;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.Services;

/// <summary>
/// Several members have default bodies, so implementations that do not override them get fixed
/// no-op results.
/// </summary>
public interface IMovimientoFinancieroService
{
    /// <summary>
    /// Emite una orden para registrar un movimiento de asiento contable financiero
    /// inmediato (arquitectura legacy).
    /// </summary>
    Task<MovimientoFinanciero> RegistrarAsync(MovimientoFinanciero movimiento, CancellationToken ct = default);

    /// <summary>
    /// Registra un hecho contable puro (opción limpia, aislada del modelo legacy).
    /// </summary>
    /// <param name="hecho">Hecho contable a registrar.</param>
    /// <param name="ct">Token de cancelación de la operación.</param>
    /// <returns>El identificador del hecho contable registrado.</returns>
    public Task<long> RegistrarHechoAsync(RegistrarHechoContableDTO hecho, CancellationToken ct = default)
        => Task.FromResult(0L);

    /// <summary>
    /// Anula un asiento contable por su identificador.
    /// </summary>
    /// <param name="idMovimiento">ID del movimiento a anular.</param>
    /// <param name="ct">Token de cancelación de la operación.</param>
    /// <returns><c>true</c> si el asiento fue anulado.</returns>
    public Task<bool> AnularAsientoPorIdAsync(int idMovimiento, CancellationToken ct = default)
        => Task.FromResult(false);

    /// <inheritdoc cref="AnularPorOrigenAsync(ModuloOrigen, string, CancellationToken)"/>
    Task<int> AnularPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default);

    /// <summary>
    /// Versión con <paramref name="referenciaId"/> tipado en string. Por defecto, los
    /// identificadores numéricos se enrutan a la sobrecarga entera y los demás no anulan nada.
    /// </summary>
    /// <param name="moduloOrigen">
    /// Módulo de procedencia del/los asiento(s) (p. ej. <see cref="ModuloOrigen.Ventas"/>
    /// o <see cref="ModuloOrigen.Caja"/>).
    /// </param>
    /// <param name="referenciaId">Identificador del documento de origen.</param>
    /// <param name="ct">Token de cancelación de la operación.</param>
    /// <returns>Número de asientos anulados.</returns>
    public Task<int> AnularPorOrigenAsync(ModuloOrigen moduloOrigen, string referenciaId, CancellationToken ct = default)
    {
        // Compatibilidad: identificadores numéricos se enrutan a la sobrecarga entera.
        if (!int.TryParse(referenciaId, out var legacy))
        {
            // A non-numeric reference voids nothing and reports 0 instead of throwing.
            return Task.FromResult(0);
        }

        // Numeric strings such as "42" route to the integer overload, so implementers only need to
        // override that one.
        return AnularPorOrigenAsync(moduloOrigen, legacy, ct);
    }

    /// <summary>
    /// Actualiza el asiento contable vigente de un documento de origen in situ,
    /// reemplazando sus líneas sin dejar movimientos huérfanos en el libro diario.
    /// </summary>
    /// <param name="moduloOrigen">
    /// Módulo de procedencia del asiento (p. ej. <see cref="ModuloOrigen.Ventas"/>
    /// o <see cref="ModuloOrigen.Caja"/>).
    /// </param>
    /// <param name="referenciaId">Identificador del documento de origen.</param>
    /// <param name="datos">Plantilla del asiento que reemplaza al vigente.</param>
    /// <param name="ct">Token de cancelación de la operación.</param>
    /// <returns>
    /// El asiento operativo actualizado in situ, o <c>null</c> si el documento no
    /// tenía un asiento operativo vigente para actualizarse (no se crea uno nuevo).
    /// </returns>
    Task<MovimientoFinanciero?> ActualizarPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, MovimientoFinanciero datos, CancellationToken ct = default);

    /// <summary>
    /// Recalcula el monto total de un movimiento sumando sus detalles.
    /// </summary>
    /// <param name="idMovimiento">ID del movimiento a recalcular.</param>
    /// <param name="ct">Token de cancelación.</param>
    /// <returns>Tarea completada.</returns>
    Task RecalcularMontoTotalAsync(int idMovimiento, CancellationToken ct = default);

    /// <summary>
    /// Verifica los invariantes contables y de integridad de los asientos y sus líneas.
    /// </summary>
    /// <param name="ct">Token de cancelación de la operación.</param>
    /// <returns>Lista de inconsistencias detectadas (vacía si los datos son coherentes).</returns>
    Task<List<InconsistenciaContable>> AuditarInconsistenciasAsync(CancellationToken ct = default);

    /// <summary>
    /// Calcula el total esperado en caja física para una sesión basándose en su apertura
    /// y los movimientos asociados al cuadre.
    /// </summary>
    /// <param name="idSesion">ID de la sesión de caja.</param>
    /// <param name="ct">Token de cancelación.</param>
    /// <returns>Total esperado en moneda base.</returns>
    Task<decimal> CalcularTotalEsperadoCajaAsync(int idSesion, CancellationToken ct = default);

    /// <summary>
    /// Calcula el Balance General a una fecha de corte consolidado en moneda base.
    /// </summary>
    /// <param name="fechaCorte">Fecha de corte para el cálculo contable.</param>
    /// <param name="ct">Token de cancelación.</param>
    /// <returns>Resumen del Balance General a la fecha de corte.</returns>
    Task<ZenvaRa.Finanzas.Shared.DTOs.BalanceGeneralDto> ObtenerBalanceGeneralAsync(DateTime fechaCorte, CancellationToken ct = default);

    /// <summary>
    /// Calcula el Estado de Resultados en un rango de fechas consolidado en moneda base.
    /// </summary>
    /// <param name="inicio">Fecha de inicio del rango.</param>
    /// <param name="fin">Fecha de fin del rango.</param>
    /// <param name="ct">Token de cancelación.</param>
    /// <returns>Resumen del Estado de Resultados (P&amp;L).</returns>
    Task<ZenvaRa.Finanzas.Shared.DTOs.EstadoResultadosDto> ObtenerEstadoResultadosAsync(DateTime inicio, DateTime fin, CancellationToken ct = default);

    /// <summary>
    /// Convierte y suma una lista de montos en diferentes monedas a moneda base.
    /// </summary>
    /// <param name="montos">Montos a convertir y sumar.</param>
    /// <param name="ct">Token de cancelación.</param>
    /// <returns>Total en moneda base.</returns>
    Task<decimal> SumarEnMonedaBaseAsync(IEnumerable<MontoMonedaDto> montos, CancellationToken ct = default);

    /// <summary>
    /// Consolida los montos de los detalles de un movimiento a su moneda base.
    /// </summary>
    /// <param name="idMovimiento">ID del movimiento a desglosar.</param>
    /// <param name="ct">Token de cancelación.</param>
    /// <returns>Desglose consolidado en moneda base.</returns>
    Task<DesgloseMonedaBaseDto> DesglosarAsync(int idMovimiento, CancellationToken ct = default);

    /// <summary>
    /// Devuelve el Libro Diario de asientos contables de <b>solo lectura</b>
    /// (sin escrituras) con líneas y monto en moneda base.
    /// </summary>
    /// <param name="desde">Filtro opcional de fecha inicial (inclusiva).</param>
    /// <param name="hasta">Filtro opcional de fecha final (inclusiva).</param>
    /// <param name="modulo">Filtro opcional por módulo de origen; null = todos.</param>
    /// <param name="ct">Token de cancelación de la operación.</param>
    /// <returns>Lista de asientos del Libro Diario en modo de solo lectura.</returns>
    Task<List<AsientoContableDto>> ObtenerLibroDiarioAsync(
        DateTime? desde = null,
        DateTime? hasta = null,
        ModuloOrigen? modulo = null,
        CancellationToken ct = default)
        => Task.FromResult(new List<AsientoContableDto>());
}
