/*
 * Contract for moving amounts between a currency and the base one: two synchronous calls take a
 * rate directly, and async calls look up the base, the active list or a rate by code.
 */
using ZenvaRa.Moneda.Shared.Entities;

namespace ZenvaRa.Moneda.Shared.Ports;

public interface IConversorMoneda
{
    decimal ConvertirConTasa(decimal monto, decimal tasaCambio);

    decimal ConvertirDesdeMonedaBase(
        decimal montoBase,
        decimal tasaCambio,
        int decimales = 2);

    Task<Divisa> ObtenerMonedaBaseAsync(CancellationToken ct = default);

    Task<List<Divisa>> ObtenerMonedasActivasAsync(CancellationToken ct = default);

    Task<decimal> ObtenerTasaCambioAsync(string codigoMoneda, CancellationToken ct = default);

    Task<decimal> ConvertirAMonedaBaseAsync(
        decimal monto,
        string codigoMoneda,
        CancellationToken ct = default);
}
