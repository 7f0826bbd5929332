/*
 * Stores and reads per-company tax data through an Entity Framework Core context: the fiscal
 * configuration, tax rates, withholding vouchers with their detail lines, declarations and fiscal
 * book rows. Each write method adds or updates the given entity, saves at once and returns the
 * same instance it received. Monthly periods are normalized to the first day of their month before
 * any comparison, so callers may pass any day within the month. Most reads filter by company id,
 * but the lookups by numeric id do not.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Impuestos.Shared.Entities;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Impuestos.Shared.Ports;

namespace ZenvaRa.Impuestos.Data;

public class SqliteImpuestosRepository : IImpuestosRepository
{
    /// <summary>
    /// One context is shared by every method, so each SaveChangesAsync call writes all changes the
    /// context is tracking, not only the entity passed in.
    /// </summary>
    private readonly ImpuestosDbContext _context;

    public SqliteImpuestosRepository(ImpuestosDbContext context)
    {
        _context = context;
    }

    // ==================== CONFIG FISCAL ====================

    public async Task<ConfiguracionFiscal?> GetConfiguracionAsync(Guid idEmpresa)
    {
        return await _context.ConfiguracionesFiscales.FirstOrDefaultAsync(c => c.IdEmpresa == idEmpresa);
    }

    public async Task<ConfiguracionFiscal> SaveConfiguracionAsync(ConfiguracionFiscal config)
    {
        // A zero IdConfiguracion marks a configuration that has not been stored yet and is
        // inserted. Any other value, such as 7, is sent as an update of the existing row.
        if (config.IdConfiguracion == 0)
        {
            _context.ConfiguracionesFiscales.Add(config);
        }
        else
        {
            _context.ConfiguracionesFiscales.Update(config);
        }
        await _context.SaveChangesAsync();
        return config;
    }

    // ==================== TASAS IMPOSITIVAS ====================

    public async Task<List<TasaImpositiva>> GetTasasAsync(Guid idEmpresa, bool soloActivas = true)
    {
        var query = _context.TasasImpositivas.Where(t => t.IdEmpresa == idEmpresa);
        if (soloActivas)
        {
            query = query.Where(t => t.Activo);
        }
        // Results are sorted by Tipo first, then by Porcentaje within each Tipo.
        return await query.OrderBy(t => t.Tipo).ThenBy(t => t.Porcentaje).ToListAsync();
    }

    public async Task<TasaImpositiva?> GetTasaByCodigoAsync(Guid idEmpresa, string codigo)
    {
        // Both sides are upper-cased, so the code match ignores case. For example, "iva" finds a
        // rate stored as "IVA".
        return await _context.TasasImpositivas
            .FirstOrDefaultAsync(t => t.IdEmpresa == idEmpresa && t.Codigo.ToUpper() == codigo.ToUpper());
    }

    public async Task<TasaImpositiva?> GetTasaByIdAsync(long idTasa)
    {
        // FindAsync returns an entity the context already tracks before it queries the database.
        // The result is not restricted to any company.
        return await _context.TasasImpositivas.FindAsync(idTasa);
    }

    public async Task<TasaImpositiva> AddTasaAsync(TasaImpositiva tasa)
    {
        _context.TasasImpositivas.Add(tasa);
        await _context.SaveChangesAsync();
        return tasa;
    }

    public async Task<TasaImpositiva> UpdateTasaAsync(TasaImpositiva tasa)
    {
        _context.TasasImpositivas.Update(tasa);
        await _context.SaveChangesAsync();
        return tasa;
    }

    // ==================== COMPROBANTES DE RETENCIÓN ====================

    public async Task<List<ComprobanteRetencion>> GetComprobantesAsync(Guid idEmpresa, DateTime? periodo = null, TipoOperacionRetencion? operacion = null)
    {
        // Detalles is loaded eagerly, so each returned voucher carries its detail lines.
        var query = _context.ComprobantesRetencion
            .Include(c => c.Detalles)
            .Where(c => c.IdEmpresa == idEmpresa);

        if (periodo.HasValue)
        {
            // A period on the 17th of a month becomes the 1st of that month. This matches
            // PeriodoFecha values stored in normalized form.
            var pNorm = new DateTime(periodo.Value.Year, periodo.Value.Month, 1);
            query = query.Where(c => c.PeriodoFecha == pNorm);
        }

        if (operacion.HasValue)
        {
            // Both enum values are compared through their integer values.
            query = query.Where(c => (int)c.TipoOperacion == (int)operacion.Value);
        }

        // Newest FechaEmision comes first.
        return await query.OrderByDescending(c => c.FechaEmision).ToListAsync();
    }

    public async Task<ComprobanteRetencion?> GetComprobanteByIdAsync(long idComprobante)
    {
        // Detail lines are included here too, as in the list query.
        return await _context.ComprobantesRetencion
            .Include(c => c.Detalles)
            .FirstOrDefaultAsync(c => c.IdComprobanteRetencion == idComprobante);
    }

    public async Task<ComprobanteRetencion?> GetComprobanteByNumeroAsync(Guid idEmpresa, string numero)
    {
        return await _context.ComprobantesRetencion
            .Include(c => c.Detalles)
            .FirstOrDefaultAsync(c => c.IdEmpresa == idEmpresa && c.NumeroComprobanteFiscal == numero);
    }

    public async Task<ComprobanteRetencion> AddComprobanteAsync(ComprobanteRetencion comprobante)
    {
        _context.ComprobantesRetencion.Add(comprobante);
        await _context.SaveChangesAsync();
        return comprobante;
    }

    public async Task<ComprobanteRetencion> UpdateComprobanteAsync(ComprobanteRetencion comprobante)
    {
        _context.ComprobantesRetencion.Update(comprobante);
        await _context.SaveChangesAsync();
        return comprobante;
    }

    public async Task<int> ObtenerSiguienteCorrelativoAsync(Guid idEmpresa, DateTime periodoFecha)
    {
        var pNorm = new DateTime(periodoFecha.Year, periodoFecha.Month, 1);
        // The count covers every voucher of the company in the normalized month. With 4 existing
        // vouchers the next correlative is 5; with none it is 1.
        var count = await _context.ComprobantesRetencion
            .CountAsync(c => c.IdEmpresa == idEmpresa && c.PeriodoFecha == pNorm);
        return count + 1;
    }

    // ==================== DECLARACIONES FISCALES ====================

    public async Task<List<DeclaracionFiscal>> GetDeclaracionesAsync(Guid idEmpresa, int? anio = null)
    {
        var query = _context.DeclaracionesFiscales.Where(d => d.IdEmpresa == idEmpresa);
        if (anio.HasValue)
        {
            // The filter uses only the year part of PeriodoFecha, so all months of that year are
            // returned.
            query = query.Where(d => d.PeriodoFecha.Year == anio.Value);
        }
        // Latest period first.
        return await query.OrderByDescending(d => d.PeriodoFecha).ToListAsync();
    }

    public async Task<DeclaracionFiscal?> GetDeclaracionByIdAsync(long idDeclaracion)
    {
        return await _context.DeclaracionesFiscales.FindAsync(idDeclaracion);
    }

    public async Task<DeclaracionFiscal?> GetDeclaracionPeriodoAsync(Guid idEmpresa, DateTime periodoFecha, TipoImpuestoDeclaracion tipo, int? quincena = null)
    {
        var pNorm = new DateTime(periodoFecha.Year, periodoFecha.Month, 1);
        // Quincena is matched exactly. With EF Core's null handling, a null quincena matches only
        // declarations whose Quincena is also null, so monthly and half-month declarations stay
        // apart.
        return await _context.DeclaracionesFiscales.FirstOrDefaultAsync(d =>
            d.IdEmpresa == idEmpresa &&
            d.PeriodoFecha == pNorm &&
            (int)d.TipoImpuesto == (int)tipo &&
            d.Quincena == quincena);
    }

    public async Task<DeclaracionFiscal> AddDeclaracionAsync(DeclaracionFiscal declaracion)
    {
        _context.DeclaracionesFiscales.Add(declaracion);
        await _context.SaveChangesAsync();
        return declaracion;
    }

    public async Task<DeclaracionFiscal> UpdateDeclaracionAsync(DeclaracionFiscal declaracion)
    {
        _context.DeclaracionesFiscales.Update(declaracion);
        await _context.SaveChangesAsync();
        return declaracion;
    }

    // ==================== LIBROS FISCALES ====================

    public async Task<List<LibroFiscalRegistro>> GetLibroFiscalAsync(Guid idEmpresa, DateTime periodoFecha, bool esLibroVentas)
    {
        var pNorm = new DateTime(periodoFecha.Year, periodoFecha.Month, 1);
        // Only rows whose EsLibroVentas equals the flag are returned, ordered by NumeroOperacion
        // for the given month.
        return await _context.LibrosFiscales
            .Where(l => l.IdEmpresa == idEmpresa && l.PeriodoFecha == pNorm && l.EsLibroVentas == esLibroVentas)
            .OrderBy(l => l.NumeroOperacion)
            .ToListAsync();
    }

    public async Task AddRegistrosLibroAsync(IEnumerable<LibroFiscalRegistro> registros)
    {
        // All rows are queued first and then written by a single SaveChangesAsync call. An empty
        // sequence adds nothing.
        _context.LibrosFiscales.AddRange(registros);
        await _context.SaveChangesAsync();
    }
}
