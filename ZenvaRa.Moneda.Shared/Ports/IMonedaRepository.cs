/*
 * Storage contract that the converter and the catalog service work through. Lookups by id, code or
 * base flag return null when nothing matches, and create hands back a record.
 */
using ZenvaRa.Moneda.Shared.Entities;

namespace ZenvaRa.Moneda.Shared.Ports;

public interface IMonedaRepository
{
    Task<List<Divisa>> ObtenerTodasAsync(CancellationToken ct = default);
    Task<List<Divisa>> ObtenerActivasAsync(CancellationToken ct = default);
    Task<Divisa?> ObtenerPorIdAsync(int idMoneda, CancellationToken ct = default);
    Task<Divisa?> ObtenerPorCodigoAsync(string codigo, CancellationToken ct = default);
    Task<Divisa?> ObtenerMonedaBaseAsync(CancellationToken ct = default);
    Task<Divisa> CrearAsync(Divisa divisa, CancellationToken ct = default);
    Task ActualizarAsync(Divisa divisa, CancellationToken ct = default);
    Task EliminarAsync(int idMoneda, CancellationToken ct = default);
}
