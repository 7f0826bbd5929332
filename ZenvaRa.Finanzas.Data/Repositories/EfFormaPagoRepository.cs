/*
 * Implements IFormaPagoRepository on the scoped FinanzasDbContext. The list read is untracked,
 * while lookups by id return tracked entities. Because of that, updates, deletes and reordering
 * modify loaded rows and save immediately. Edits to an entity from ObtenerPorIdAsync persist when
 * GuardarCambiosAsync flushes the context. New rows without a positive Orden get the current
 * maximum plus one.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Ports;

namespace ZenvaRa.Finanzas.Data.Repositories;

public class EfFormaPagoRepository : IFormaPagoRepository
{
    private readonly FinanzasDbContext _db;

    public EfFormaPagoRepository(FinanzasDbContext db)
    {
        _db = db;
    }

    public async Task<List<FormaPago>> ObtenerTodasAsync(CancellationToken ct = default)
    {
        return await _db.FormasPago
            .AsNoTracking()
            .OrderBy(f => f.Orden)
            .ThenBy(f => f.Nombre)
            .ToListAsync(ct);
    }

    public Task<FormaPago?> ObtenerPorIdAsync(int idFormaPago, CancellationToken ct = default)
    {
        return _db.FormasPago.FirstOrDefaultAsync(f => f.IdFormaPago == idFormaPago, ct);
    }

    public async Task<FormaPago> CrearAsync(FormaPago formaPago, CancellationToken ct = default)
    {
        // Zero or negative Orden is treated as unassigned, so the row is placed after the last
        // one.
        if (formaPago.Orden <= 0)
        {
            formaPago.Orden = await ObtenerSiguienteOrdenAsync(ct);
        }

        _db.FormasPago.Add(formaPago);
        await _db.SaveChangesAsync(ct);
        return formaPago;
    }

    public async Task<bool> ActualizarAsync(FormaPago formaPago, CancellationToken ct = default)
    {
        // Copies every editable field, including Orden as given without renumbering other rows.
        // Returns false when the id does not exist.
        var existente = await _db.FormasPago
            .FirstOrDefaultAsync(f => f.IdFormaPago == formaPago.IdFormaPago, ct);
        if (existente is null)
        {
            return false;
        }

        existente.Nombre = formaPago.Nombre;
        existente.RequiereReferencia = formaPago.RequiereReferencia;
        existente.Orden = formaPago.Orden;
        existente.Estado = formaPago.Estado;
        existente.IdCuentaBancaria = formaPago.IdCuentaBancaria;
        existente.IdCuentaFinanciera = formaPago.IdCuentaFinanciera;

        await _db.SaveChangesAsync(ct);
        return true;
    }

    public async Task<bool> EliminarAsync(int idFormaPago, CancellationToken ct = default)
    {
        var existente = await _db.FormasPago
            .FirstOrDefaultAsync(f => f.IdFormaPago == idFormaPago, ct);
        if (existente is null)
        {
            return false;
        }

        _db.FormasPago.Remove(existente);
        await _db.SaveChangesAsync(ct);
        return true;
    }

    public async Task<bool> ExisteNombreAsync(string nombre, int? exceptoIdFormaPago = null, CancellationToken ct = default)
    {
        // Both sides are lowercased, and the stored name is not trimmed. exceptoIdFormaPago leaves
        // out the row being edited, so keeping its own name is not a conflict. A blank name never
        // counts as existing.
        var normalizado = (nombre ?? string.Empty).Trim().ToLower();
        if (normalizado.Length == 0)
        {
            return false;
        }

        return await _db.FormasPago.AnyAsync(f =>
            f.Nombre.ToLower() == normalizado &&
            (!exceptoIdFormaPago.HasValue || f.IdFormaPago != exceptoIdFormaPago.Value), ct);
    }

    public Task<bool> ExisteEnUsoAsync(int idFormaPago, CancellationToken ct = default)
    {
        // A payment method is in use when any movement detail references its id.
        return _db.DetallesMovimiento.AnyAsync(d => d.IdFormaPago == idFormaPago, ct);
    }

    public async Task<int> ObtenerSiguienteOrdenAsync(CancellationToken ct = default)
    {
        // Casting to int? makes MaxAsync return null on an empty table instead of failing, giving
        // 1.
        return (await _db.FormasPago.MaxAsync(f => (int?)f.Orden, ct) ?? 0) + 1;
    }

    public async Task ReordenarAsync(IReadOnlyList<int> idsOrdenadosEnSecuencia, CancellationToken ct = default)
    {
        if (idsOrdenadosEnSecuencia.Count == 0)
        {
            return;
        }

        // Example: ids [7, 3, 9] get Orden 1, 2, 3. An id not found is skipped but still uses its
        // position, a repeated id keeps its last position, and unlisted rows keep their Orden.
        var ids = idsOrdenadosEnSecuencia.ToList();
        var formas = await _db.FormasPago
            .Where(f => ids.Contains(f.IdFormaPago))
            .ToListAsync(ct);

        for (var i = 0; i < ids.Count; i++)
        {
            var forma = formas.FirstOrDefault(f => f.IdFormaPago == ids[i]);
            if (forma is not null)
            {
                forma.Orden = i + 1;
            }
        }

        await _db.SaveChangesAsync(ct);
    }

    public Task GuardarCambiosAsync(CancellationToken ct = default) => _db.SaveChangesAsync(ct);
}
