/*
 * The service contract for payment methods. It covers reading, saving and deleting them, and
 * reordering them either by moving a single item up or down or by passing the full sequence of
 * ids.
 */
using ZenvaRa.Finanzas.Shared.Entities;

namespace ZenvaRa.Finanzas.Shared.Services;

public interface IFormaPagoService
{
    Task<List<FormaPago>> ObtenerTodasAsync(CancellationToken ct = default);
    Task<FormaPago?> ObtenerPorIdAsync(int idFormaPago, CancellationToken ct = default);
    Task<FormaPago> GuardarAsync(FormaPago formaPago, CancellationToken ct = default);
    Task<bool> EliminarAsync(int idFormaPago, CancellationToken ct = default);

    Task<bool> MoverAsync(int idFormaPago, bool subir, CancellationToken ct = default);
    Task<bool> ReordenarAsync(IReadOnlyList<int> idsOrdenados, CancellationToken ct = default);
}
