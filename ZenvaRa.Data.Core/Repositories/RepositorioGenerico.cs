/*
 * Generic EF Core repository in which each write method saves the context at once, and removal
 * marks the entity inactive instead of deleting its row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Data.Core.Entities;

namespace ZenvaRa.Data.Core.Repositories;

public class RepositorioGenerico<T, TContext> : IRepositorioGenerico<T>
    where T : EntidadBase
    where TContext : DbContext
{
    protected readonly TContext _context;
    protected readonly DbSet<T> _dbSet;

    public RepositorioGenerico(TContext context)
    {
        _context = context;
        _dbSet = context.Set<T>();
    }

    public virtual async Task<List<T>> ObtenerTodosAsync()
    {
        return await _dbSet.Where(e => e.Activo).ToListAsync();
    }

    public virtual async Task<List<T>> BuscarAsync(Expression<System.Func<T, bool>> predicado)
    {
        // Unlike the other reads, this does not filter on Activo, so inactive entities are
        // returned unless the predicate excludes them.
        return await _dbSet.Where(predicado).ToListAsync();
    }

    public virtual async Task<T?> ObtenerPorIdAsync(Guid id)
    {
        // Inactive entities come back as null, so EliminarAsync on an Id that is already inactive
        // does nothing.
        return await _dbSet.FirstOrDefaultAsync(e => e.Id == id && e.Activo);
    }

    public virtual async Task AgregarAsync(T entidad)
    {
        // Replaces any FechaCreacion the caller set with the current UTC time.
        entidad.FechaCreacion = DateTime.UtcNow;
        await _dbSet.AddAsync(entidad);
        await _context.SaveChangesAsync();
    }

    public virtual async Task ActualizarAsync(T entidad)
    {
        entidad.FechaModificacion = DateTime.UtcNow;
        // Update marks every property of the entity as modified, and attaches the entity to the
        // context if it was not tracked.
        _dbSet.Update(entidad);
        await _context.SaveChangesAsync();
    }

    public virtual async Task EliminarAsync(Guid id)
    {
        T? entidad = await ObtenerPorIdAsync(id);
        if (entidad != null)
        {
            // Under EF Core's default tracking, the entity came from a tracked query, so changing
            // its fields is enough for SaveChangesAsync to write them.
            entidad.Activo = false;
            entidad.FechaModificacion = DateTime.UtcNow;
            await _context.SaveChangesAsync();
        }
    }
}
