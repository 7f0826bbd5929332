using ZenvaRa.Finanzas.Shared.Entities;

namespace ZenvaRa.Finanzas.Shared.Ports;

public interface IFormaPagoRepository
{
    Task<List<FormaPago>> ObtenerTodasAsync(CancellationToken ct = default);
    Task<FormaPago?> ObtenerPorIdAsync(int idFormaPago, CancellationToken ct = default);
    Task<FormaPago> CrearAsync(FormaPago formaPago, CancellationToken ct = default);
    Task<bool> ActualizarAsync(FormaPago formaPago, CancellationToken ct = default);
    Task<bool> EliminarAsync(int idFormaPago, CancellationToken ct = default);
    /// <summary>
    /// exceptoIdFormaPago lets an update skip the record being edited so it does not clash with its
    /// own name.
    /// </summary>
    Task<bool> ExisteNombreAsync(string nombre, int? exceptoIdFormaPago = null, CancellationToken ct = default);
    /// <summary>
    /// Meant to be checked before EliminarAsync, as a payment method referenced by entry lines
    /// cannot lose its identity.
    /// </summary>
    Task<bool> ExisteEnUsoAsync(int idFormaPago, CancellationToken ct = default);

    // ── Ordenamiento ─────────────────────────────────────────────────────────

    /// <summary>
    /// Devuelve el próximo valor de Orden disponible (MAX + 1).
    /// Usado al insertar para que la nueva forma de pago quede al final.
    /// </summary>
    Task<int> ObtenerSiguienteOrdenAsync(CancellationToken ct = default);

    /// <summary>
    /// Actualiza el campo Orden para múltiples formas de pago en una sola operación atómica.
    /// Recibe la lista de IDs en el orden deseado (posición = valor de Orden).
    /// </summary>
    Task ReordenarAsync(IReadOnlyList<int> idsOrdenadosEnSecuencia, CancellationToken ct = default);

    /// <summary>
    /// Separate from the other calls so changes can be committed together in one save.
    /// </summary>
    Task GuardarCambiosAsync(CancellationToken ct = default);
}
