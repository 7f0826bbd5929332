using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvaRa.Caja.Shared.Ports;

/// <summary>
/// Puerto para obtener denominaciones personalizadas por moneda.
/// </summary>
public interface IDenominacionesCajaStore
{
    /// <summary>
    /// Obtiene la lista combinada de denominaciones por defecto y personalizadas para la moneda.
    /// La lista se entrega ordenada de mayor a menor.
    /// </summary>
    Task<List<decimal>> ObtenerDenominacionesAsync(string codigoMoneda, CancellationToken ct = default);

    /// <summary>
    /// Guarda una nueva denominación para la moneda si no existe.
    /// Retorna true si se agregó, false si ya existía o es inválida.
    /// </summary>
    Task<bool> GuardarDenominacionAsync(string codigoMoneda, decimal denominacion, CancellationToken ct = default);

    /// <summary>
    /// Guarda una colección de denominaciones para la moneda evitando duplicados.
    /// </summary>
    Task GuardarDenominacionesAsync(string codigoMoneda, IEnumerable<decimal> denominaciones, CancellationToken ct = default);
}
