/*
 * Persists fixed-asset categories, assets and depreciation history through one EF Core context and
 * reads them back. Every write method calls SaveChangesAsync itself, so each call commits on its
 * own. Guardar methods insert when the key is zero and update otherwise. Queries add each filter
 * only when its argument is given. Depreciation history is matched by year and month, never by the
 * exact day.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.ActivosFijos.Data.Data;
using ZenvaRa.ActivosFijos.Shared.Entities;
using ZenvaRa.ActivosFijos.Shared.Ports;

namespace ZenvaRa.ActivosFijos.Data.Repositories;

/// <summary>
/// Repositorio SQLite para Activos Fijos — GHAF.
/// </summary>
public class SqliteActivosFijosRepository : IActivosFijosRepository
{
    /// <summary>
    /// Single context shared by all methods; every entity passed to a save method stays tracked by
    /// it after the call returns.
    /// </summary>
    private readonly ActivosFijosDbContext _context;

    /// <summary>
    /// Inicializa una nueva instancia del repositorio SQLite.
    /// </summary>
    /// <param name="context">DbContext de Activos Fijos.</param>
    public SqliteActivosFijosRepository(ActivosFijosDbContext context)
    {
        _context = context;
    }

    /// <inheritdoc />
    public async Task<CategoriaActivoFijo> GuardarCategoriaAsync(CategoriaActivoFijo categoria, CancellationToken cancellationToken = default)
    {
        // A zero key means a new row, so EF assigns the generated key during the save and the
        // returned category carries it; any other key is treated as an existing row.
        if (categoria.IdCategoria == 0)
        {
            _context.Categorias.Add(categoria);
        }
        else
        {
            // Update marks every property as modified, so the whole row is overwritten with the
            // values in the passed object.
            _context.Categorias.Update(categoria);
        }

        await _context.SaveChangesAsync(cancellationToken);
        return categoria;
    }

    /// <inheritdoc />
    public async Task<CategoriaActivoFijo?> ObtenerCategoriaPorIdAsync(long idCategoria, CancellationToken cancellationToken = default)
    {
        return await _context.Categorias.FirstOrDefaultAsync(c => c.IdCategoria == idCategoria, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<CategoriaActivoFijo>> ObtenerCategoriasAsync(Guid? idEmpresa = null, bool soloActivos = true, CancellationToken cancellationToken = default)
    {
        // Unfiltered base query; each optional filter below narrows it only when its argument is
        // set.
        var consulta = _context.Categorias.AsQueryable();

        if (idEmpresa.HasValue)
        {
            consulta = consulta.Where(c => c.IdEmpresa == idEmpresa.Value);
        }

        // With the default true, inactive categories are left out; pass false to include them.
        if (soloActivos)
        {
            consulta = consulta.Where(c => c.Activo);
        }

        // Sorted by name so callers get a stable alphabetical list.
        return await consulta.OrderBy(c => c.Nombre).ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ActivoFijo> GuardarActivoAsync(ActivoFijo activo, CancellationToken cancellationToken = default)
    {
        // Same insert-or-update rule as categories: zero key inserts, any other key updates.
        if (activo.IdActivo == 0)
        {
            _context.Activos.Add(activo);
        }
        else
        {
            _context.Activos.Update(activo);
        }

        await _context.SaveChangesAsync(cancellationToken);
        return activo;
    }

    /// <inheritdoc />
    public async Task<ActivoFijo?> ObtenerActivoPorIdAsync(long idActivo, CancellationToken cancellationToken = default)
    {
        // Loads the category and the full depreciation history along with the asset, so callers
        // can read both without further queries.
        return await _context.Activos
            .Include(a => a.Categoria)
            .Include(a => a.HistoricoDepreciaciones)
            .FirstOrDefaultAsync(a => a.IdActivo == idActivo, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ActivoFijo>> ObtenerActivosAsync(Guid? idEmpresa = null, long? idCategoria = null, Shared.Enums.EstadoActivoFijo? estado = null, CancellationToken cancellationToken = default)
    {
        // Every returned asset carries its category and history, which can make large result sets
        // heavy.
        var consulta = _context.Activos
            .Include(a => a.Categoria)
            .Include(a => a.HistoricoDepreciaciones)
            .AsQueryable();

        if (idEmpresa.HasValue)
        {
            consulta = consulta.Where(a => a.IdEmpresa == idEmpresa.Value);
        }

        if (idCategoria.HasValue)
        {
            consulta = consulta.Where(a => a.IdCategoria == idCategoria.Value);
        }

        if (estado.HasValue)
        {
            // Compares the enum's underlying integer values.
            consulta = consulta.Where(a => (int)a.Estado == (int)estado.Value);
        }

        // Newest acquisitions come first.
        return await consulta.OrderByDescending(a => a.FechaAdquisicion).ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ActivoFijo> ActualizarActivoAsync(ActivoFijo activo, CancellationToken cancellationToken = default)
    {
        // Stamps the UTC modification time before saving; GuardarActivoAsync does not set this
        // field.
        activo.FechaModificacionUtc = DateTime.UtcNow;
        _context.Activos.Update(activo);
        await _context.SaveChangesAsync(cancellationToken);
        return activo;
    }

    /// <inheritdoc />
    public async Task<HistoricoDepreciacion> RegistrarDepreciacionAsync(HistoricoDepreciacion historico, CancellationToken cancellationToken = default)
    {
        _context.HistoricosDepreciacion.Add(historico);
        await _context.SaveChangesAsync(cancellationToken);
        return historico;
    }

    /// <inheritdoc />
    public async Task RegistrarDepreciacionesLoteAsync(IEnumerable<HistoricoDepreciacion> historicos, CancellationToken cancellationToken = default)
    {
        // The whole batch is committed by one SaveChangesAsync call, so all entries are written
        // together.
        _context.HistoricosDepreciacion.AddRange(historicos);
        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> ExisteDepreciacionPeriodoAsync(long idActivo, DateTime periodoFecha, CancellationToken cancellationToken = default)
    {
        // Normalizar al día 1 del mes por seguridad, aunque en BD se guarda fecha completa
        var fechaNormalizada = new DateTime(periodoFecha.Year, periodoFecha.Month, 1);
        // The day is ignored. A period given on day 15 matches a history row stored on day 1 of
        // the same month and year, so this works as a once-per-month check for an asset.
        return await _context.HistoricosDepreciacion.AnyAsync(
            h => h.IdActivo == idActivo && 
                 h.PeriodoFecha.Year == fechaNormalizada.Year && 
                 h.PeriodoFecha.Month == fechaNormalizada.Month, 
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<HistoricoDepreciacion>> ObtenerHistoricoPorActivoAsync(long idActivo, CancellationToken cancellationToken = default)
    {
        return await _context.HistoricosDepreciacion
            .Where(h => h.IdActivo == idActivo)
            .OrderByDescending(h => h.PeriodoFecha)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<HistoricoDepreciacion>> ObtenerHistoricoPorPeriodoAsync(DateTime periodoFecha, Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        // Only the year and month are used in the filter, so any day within the month selects the
        // same period.
        var fechaNormalizada = new DateTime(periodoFecha.Year, periodoFecha.Month, 1);
        var consulta = _context.HistoricosDepreciacion
            .Include(h => h.Activo)
            .Where(h => h.PeriodoFecha.Year == fechaNormalizada.Year && h.PeriodoFecha.Month == fechaNormalizada.Month);

        if (idEmpresa.HasValue)
        {
            // Filters on the related asset's company; rows without a loaded asset are excluded.
            consulta = consulta.Where(h => h.Activo != null && h.Activo.IdEmpresa == idEmpresa.Value);
        }

        // No ordering is applied, so callers must not rely on row order.
        return await consulta.ToListAsync(cancellationToken);
    }
}
