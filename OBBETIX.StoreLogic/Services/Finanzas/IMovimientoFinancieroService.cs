using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using OBBETIX.StoreLogic.Entities.Finanzas;
using ZenvaRa.Finanzas.Shared.Enums;

namespace OBBETIX.StoreLogic.Services.Finanzas;

/// <summary>
/// Local service that stores financial movements together with their detail lines.
/// </summary>
public interface IMovimientoFinancieroService
{
    /// <summary>
    /// Registra un movimiento financiero y sus respectivos detalles en la base de datos.
    /// </summary>
    /// <param name="movimiento">Cabecera del movimiento (origen, motivo, fecha, anulacion)</param>
    /// <param name="detalles">Lista de detalles contables/financieros</param>
    /// <param name="ct">Token de cancelación asíncrona</param>
    /// <returns>ID del movimiento registrado</returns>
    Task<int> RegistrarMovimientoAsync(MovimientoFinanciero movimiento, IEnumerable<DetalleMovimiento> detalles, CancellationToken ct = default);

    /// <summary>
    /// Anula un movimiento para un módulo y ID de referencia específicos.
    /// </summary>
    /// <param name="moduloOrigen">Módulo que generó el movimiento</param>
    /// <param name="referenciaId">ID de referencia del documento origen</param>
    /// <param name="ct">Token de cancelación asíncrona</param>
    /// <returns>Número de filas afectadas (movimientos anulados)</returns>
    Task<int> AnularPorOrigenAsync(string moduloOrigen, int referenciaId, CancellationToken ct = default);
}
