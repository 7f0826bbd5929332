/*
 * Applies validation and ordering rules to payment methods, while IFormaPagoRepository does all
 * storage. Saving trims the name, checks its length and uniqueness, and then either creates or
 * updates the record. Deleting a record that is in use only deactivates it. Moving swaps a record
 * with its neighbour and rewrites the whole order through the repository's reorder call.
 */
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Ports;

namespace ZenvaRa.Finanzas.Shared.Services;

/// <inheritdoc cref="IFormaPagoService"/>
public class FormaPagoService : IFormaPagoService
{
    private readonly IFormaPagoRepository _repo;
    /// <summary>
    /// The limit applies after trimming, so surrounding spaces don't count but a trimmed name of 51
    /// characters throws.
    /// </summary>
    private const int LargoMaximoNombre = 50;

    public FormaPagoService(IFormaPagoRepository repo)
    {
        _repo = repo;
    }

    /// <inheritdoc/>
    public Task<List<FormaPago>> ObtenerTodasAsync(CancellationToken ct = default)
        => _repo.ObtenerTodasAsync(ct);

    /// <inheritdoc/>
    public Task<FormaPago?> ObtenerPorIdAsync(int idFormaPago, CancellationToken ct = default)
        => _repo.ObtenerPorIdAsync(idFormaPago, ct);

    /// <inheritdoc/>
    public async Task<FormaPago> GuardarAsync(FormaPago formaPago, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(formaPago);

        var nombre = (formaPago.Nombre ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(nombre))
            throw new InvalidOperationException("El nombre de la forma de pago es obligatorio.");
        if (nombre.Length > LargoMaximoNombre)
            throw new InvalidOperationException($"El nombre de la forma de pago no puede superar los {LargoMaximoNombre} caracteres.");

        // A new record (id 0) checks the name against every record; editing id 5 passes 5, so the
        // record doesn't clash with its own name.
        var idExcluir = formaPago.IdFormaPago != 0 ? formaPago.IdFormaPago : (int?)null;
        if (await _repo.ExisteNombreAsync(nombre, idExcluir, ct))
            throw new InvalidOperationException($"Ya existe una forma de pago con el nombre '{nombre}'.");

        formaPago.Nombre = nombre;

        if (formaPago.IdFormaPago == 0)
        {
            // Only a zero or negative Orden is replaced with the repository's next value; a
            // positive value from the caller is kept.
            if (formaPago.Orden <= 0)
                formaPago.Orden = await _repo.ObtenerSiguienteOrdenAsync(ct);
            return await _repo.CrearAsync(formaPago, ct);
        }

        // Edición: EFECTIVO siempre mantiene su relación física.
        var actual = await _repo.ObtenerPorIdAsync(formaPago.IdFormaPago, ct);
        // When the stored record has financial account 1, the incoming values of both account
        // fields are overwritten, so an edit cannot relink it.
        if (actual?.IdCuentaFinanciera == 1)
        {
            formaPago.IdCuentaFinanciera = 1;
            formaPago.IdCuentaBancaria = null;
        }

        var ok = await _repo.ActualizarAsync(formaPago, ct);
        // A false result from the update becomes KeyNotFoundException, whereas delete and move
        // report failure as false.
        if (!ok)
            throw new KeyNotFoundException($"No se encontró la forma de pago {formaPago.IdFormaPago}.");
        return formaPago;
    }

    /// <inheritdoc/>
    public async Task<bool> EliminarAsync(int idFormaPago, CancellationToken ct = default)
    {
        var existente = await _repo.ObtenerPorIdAsync(idFormaPago, ct);
        if (existente == null) return false;

        // EFECTIVO es la forma de pago del sistema y no se puede eliminar nunca.
        if (existente.IdCuentaFinanciera == 1)
            throw new InvalidOperationException(
                "La forma de pago EFECTIVO es del sistema y no se puede eliminar.");

        // Si está en uso por documentos/cajas se desactiva para mantener integridad referencial e histórico.
        if (await _repo.ExisteEnUsoAsync(idFormaPago, ct))
        {
            // An in-use record is only switched off, and the method still returns false, the same
            // value it returns for a missing id.
            existente.Estado = false;
            await _repo.ActualizarAsync(existente, ct);
            return false;
        }

        return await _repo.EliminarAsync(idFormaPago, ct);
    }

    /// <inheritdoc/>
    public async Task<bool> MoverAsync(int idFormaPago, bool subir, CancellationToken ct = default)
    {
        var todas = await _repo.ObtenerTodasAsync(ct);
        // The repository's list order is taken as the current order. Example: with ids [4,7,9],
        // moving 7 up finds index 1 and neighbour 0, so [7,4,9] is sent; moving 4 up or 9 down
        // returns false.
        var indice = todas.FindIndex(f => f.IdFormaPago == idFormaPago);
        if (indice < 0) return false;

        var indiceVecino = subir ? indice - 1 : indice + 1;
        if (indiceVecino < 0 || indiceVecino >= todas.Count) return false;

        // Intercambio del par en memoria y reordenado completo para garantizar orden 1..N.
        (todas[indice], todas[indiceVecino]) = (todas[indiceVecino], todas[indice]);

        var ids = todas.Select(f => f.IdFormaPago).ToList();
        await _repo.ReordenarAsync(ids, ct);
        return true;
    }

    /// <inheritdoc/>
    public async Task<bool> ReordenarAsync(IReadOnlyList<int> idsOrdenados, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(idsOrdenados);
        // The ids are passed through without checks; an empty list is the only input refused.
        if (idsOrdenados.Count == 0) return false;

        await _repo.ReordenarAsync(idsOrdenados, ct);
        return true;
    }
}
