/*
 * Data access contract for entities derived from EntidadBase, covering reads, predicate search,
 * adding, updating and removal by Id; the implementation's removal only marks an entity inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ZenvaRa.Data.Core.Entities;

namespace ZenvaRa.Data.Core.Repositories;

public interface IRepositorioGenerico<T> where T : EntidadBase
{
    Task<List<T>> ObtenerTodosAsync();
    Task<List<T>> BuscarAsync(Expression<System.Func<T, bool>> predicado);
    Task<T?> ObtenerPorIdAsync(Guid id);
    Task AgregarAsync(T entidad);
    Task ActualizarAsync(T entidad);
    Task EliminarAsync(Guid id);
}
