/*
 * Reads and writes Divisa rows in the context's Monedas set through EF Core. Reads use
 * AsNoTracking and return detached objects. CrearAsync and ActualizarAsync save and then detach
 * the entity, so the shared context keeps no tracked copy between calls. ActualizarAsync and
 * EliminarAsync first check the context's Local cache, so that a second instance with the same key
 * is never attached.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;

namespace ZenvaRa.Moneda.Data.Repositories;

public class EfMonedaRepository : IMonedaRepository
{
    /// <summary>
    /// One context instance serves every method, so Local reflects entities left tracked by earlier
    /// calls on this repository.
    /// </summary>
    private readonly MonedaDbContext _db;

    public EfMonedaRepository(MonedaDbContext db) => _db = db;

    public async Task<List<Divisa>> ObtenerTodasAsync(CancellationToken ct = default)
    {
        // AsNoTracking: evita llenar el ChangeTracker
        return await _db.Monedas
            .AsNoTracking()
            .OrderBy(m => m.OrdenVisual)
            .ToListAsync(ct);
    }

    public async Task<List<Divisa>> ObtenerActivasAsync(CancellationToken ct = default)
    {
        // Solo monedas activas (filtro server-side)
        return await _db.Monedas
            .AsNoTracking()
            .Where(m => m.Estado)
            .OrderBy(m => m.OrdenVisual)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Returns null when no row has this id; the same holds for the code and base-currency lookups
    /// below.
    /// </summary>
    public Task<Divisa?> ObtenerPorIdAsync(int idMoneda, CancellationToken ct = default)
        => _db.Monedas
            .AsNoTracking()
            .FirstOrDefaultAsync(m => m.IdMoneda == idMoneda, ct);

    public Task<Divisa?> ObtenerPorCodigoAsync(string codigo, CancellationToken ct = default)
        => _db.Monedas
            .AsNoTracking()
            .FirstOrDefaultAsync(m => m.Codigo == codigo, ct);

    /// <summary>
    /// The query has no ordering, so if several rows have EsMonedaBase set, the database decides
    /// which one comes back.
    /// </summary>
    public Task<Divisa?> ObtenerMonedaBaseAsync(CancellationToken ct = default)
        => _db.Monedas
            .AsNoTracking()
            .FirstOrDefaultAsync(m => m.EsMonedaBase, ct);

    public async Task<Divisa> CrearAsync(Divisa divisa, CancellationToken ct = default)
    {
        _db.Monedas.Add(divisa);
        await _db.SaveChangesAsync(ct);
        // Detach para que siguientes fetches no vean el tracked instance
        _db.Entry(divisa).State = EntityState.Detached;
        // The caller gets back the same instance it passed in, now untracked.
        return divisa;
    }

    public async Task ActualizarAsync(Divisa divisa, CancellationToken ct = default)
    {
        // Reutiliza cualquier instancia tracked con el mismo key
        var tracked = _db.Monedas.Local.FirstOrDefault(m => m.IdMoneda == divisa.IdMoneda);
        // Three cases: a different tracked instance, the same instance already tracked, or nothing
        // tracked.
        if (tracked != null)
        {
            if (tracked != divisa)
            {
                // Detached distinto: copiar valores al tracked
                _db.Entry(tracked).CurrentValues.SetValues(divisa);
            }
            else
            {
                _db.Entry(tracked).State = EntityState.Modified;
            }
        }
        else
        {
            _db.Monedas.Update(divisa);
        }
        await _db.SaveChangesAsync(ct);

        // Detach después para que siguientes fetches no vean el tracked instance
        var stillTracked = _db.Monedas.Local.FirstOrDefault(m => m.IdMoneda == divisa.IdMoneda);
        if (stillTracked != null)
        {
            _db.Entry(stillTracked).State = EntityState.Detached;
        }
    }

    public async Task EliminarAsync(int idMoneda, CancellationToken ct = default)
    {
        // Uses a tracked instance if one exists, otherwise loads one; an unknown id leaves the
        // method without error.
        var entity = _db.Monedas.Local.FirstOrDefault(m => m.IdMoneda == idMoneda)
            ?? await _db.Monedas.FirstOrDefaultAsync(m => m.IdMoneda == idMoneda, ct);
        if (entity != null)
        {
            _db.Monedas.Remove(entity);
            await _db.SaveChangesAsync(ct);
        }
    }
}
