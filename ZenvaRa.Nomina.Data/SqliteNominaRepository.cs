/*
 * Stores and reads payroll data through one EF Core context: employees with their contract, salary
 * history, payroll novelties, payroll periods with their receipts and receipt details, and final
 * settlements. Reads load related navigation properties with Include and do their filtering and
 * sorting in the database, so callers get filled-in objects. Each write calls SaveChangesAsync
 * before returning, apart from a delete whose novelty is not found. SaveRecibosAsync replaces a
 * period's receipts using two separate saves.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Nomina.Shared.Entities;
using ZenvaRa.Nomina.Shared.Ports;

namespace ZenvaRa.Nomina.Data;

public class SqliteNominaRepository : INominaRepository
{
    /// <summary>
    /// All methods share this one context instance, so entities loaded by one call stay tracked and
    /// are seen by later calls on the same instance.
    /// </summary>
    private readonly NominaDbContext _context;

    public SqliteNominaRepository(NominaDbContext context)
    {
        _context = context;
    }

    // --- Empleados & Contratos ---
    public async Task<List<Empleado>> GetEmpleadosAsync(bool soloActivos = false)
    {
        // AsQueryable keeps the variable typed as IQueryable so the optional filter can be
        // reassigned onto it; the filter and the name ordering both run in SQL.
        var query = _context.Empleados.Include(e => e.Contrato).AsQueryable();
        if (soloActivos) query = query.Where(e => e.EstadoActivo);
        return await query.OrderBy(e => e.NombreCompleto).ToListAsync();
    }

    public async Task<Empleado?> GetEmpleadoByIdAsync(long idEmpleado)
    {
        return await _context.Empleados.Include(e => e.Contrato).FirstOrDefaultAsync(e => e.IdEmpleado == idEmpleado);
    }

    public async Task<Empleado?> GetEmpleadoByDocumentoAsync(string documento)
    {
        return await _context.Empleados.Include(e => e.Contrato).FirstOrDefaultAsync(e => e.DocumentoIdentidad == documento);
    }

    public async Task<Empleado> AddEmpleadoAsync(Empleado empleado)
    {
        _context.Empleados.Add(empleado);
        await _context.SaveChangesAsync();
        return empleado;
    }

    public async Task<Empleado> UpdateEmpleadoAsync(Empleado empleado)
    {
        // Update attaches the whole reachable graph and marks entities with a set key as modified,
        // so every column is written, not only the changed ones.
        _context.Empleados.Update(empleado);
        await _context.SaveChangesAsync();
        return empleado;
    }

    public async Task<ContratoLaboral?> GetContratoByEmpleadoIdAsync(long idEmpleado)
    {
        return await _context.ContratosLaborales.FirstOrDefaultAsync(c => c.IdEmpleado == idEmpleado);
    }

    public async Task<ContratoLaboral> SaveContratoAsync(ContratoLaboral contrato)
    {
        // A key of 0 is the default for an entity that was never stored, so it is inserted; for
        // example IdContrato 0 is added, while IdContrato 7 is updated in place.
        if (contrato.IdContrato == 0)
        {
            _context.ContratosLaborales.Add(contrato);
        }
        else
        {
            _context.ContratosLaborales.Update(contrato);
        }
        await _context.SaveChangesAsync();
        return contrato;
    }

    public async Task<List<HistorialSalario>> GetHistorialSalariosAsync(long idEmpleado)
    {
        return await _context.HistorialSalarios
            .Where(h => h.IdEmpleado == idEmpleado)
            .OrderByDescending(h => h.FechaVigencia)
            .ToListAsync();
    }

    public async Task<HistorialSalario> AddHistorialSalarioAsync(HistorialSalario historial)
    {
        _context.HistorialSalarios.Add(historial);
        await _context.SaveChangesAsync();
        return historial;
    }

    // --- Novedades ---
    public async Task<List<NovedadNomina>> GetNovedadesByPeriodoAsync(long idPeriodo)
    {
        // Novelties with a null IdPeriodo are pending, so they appear in the result for every
        // period as well as in that period's own list.
        return await _context.NovedadesNomina
            .Include(n => n.Empleado)
            .Where(n => n.IdPeriodo == idPeriodo || n.IdPeriodo == null)
            .OrderBy(n => n.IdNovedad)
            .ToListAsync();
    }

    public async Task<List<NovedadNomina>> GetNovedadesPendientesAsync(long idEmpleado)
    {
        // Unlike the other novelty reads, this one has no Include, so Empleado is not loaded by
        // this query.
        return await _context.NovedadesNomina
            .Where(n => n.IdEmpleado == idEmpleado && n.IdPeriodo == null)
            .ToListAsync();
    }

    public async Task<List<NovedadNomina>> GetAllNovedadesAsync()
    {
        return await _context.NovedadesNomina
            .Include(n => n.Empleado)
            .OrderByDescending(n => n.FechaRegistroUtc)
            .ToListAsync();
    }

    public async Task<NovedadNomina> AddNovedadAsync(NovedadNomina novedad)
    {
        _context.NovedadesNomina.Add(novedad);
        await _context.SaveChangesAsync();
        return novedad;
    }

    public async Task<NovedadNomina> UpdateNovedadAsync(NovedadNomina novedad)
    {
        _context.NovedadesNomina.Update(novedad);
        await _context.SaveChangesAsync();
        return novedad;
    }

    public async Task DeleteNovedadAsync(long idNovedad)
    {
        // FindAsync looks in the context's tracked entities before querying; an unknown id does
        // nothing and saves nothing.
        var novedad = await _context.NovedadesNomina.FindAsync(idNovedad);
        if (novedad != null)
        {
            _context.NovedadesNomina.Remove(novedad);
            await _context.SaveChangesAsync();
        }
    }

    // --- Planilla & Recibos ---
    public async Task<List<PeriodoNomina>> GetPeriodosAsync()
    {
        return await _context.PeriodosNomina
            .Include(p => p.Recibos)
            .OrderByDescending(p => p.FechaHasta)
            .ToListAsync();
    }

    public async Task<PeriodoNomina?> GetPeriodoByIdAsync(long idPeriodo)
    {
        // ThenInclude also loads each receipt's details, which GetPeriodosAsync leaves unloaded.
        return await _context.PeriodosNomina
            .Include(p => p.Recibos)
            .ThenInclude(r => r.Detalles)
            .FirstOrDefaultAsync(p => p.IdPeriodo == idPeriodo);
    }

    public async Task<PeriodoNomina> AddPeriodoAsync(PeriodoNomina periodo)
    {
        _context.PeriodosNomina.Add(periodo);
        await _context.SaveChangesAsync();
        return periodo;
    }

    public async Task<PeriodoNomina> UpdatePeriodoAsync(PeriodoNomina periodo)
    {
        _context.PeriodosNomina.Update(periodo);
        await _context.SaveChangesAsync();
        return periodo;
    }

    public async Task<List<ReciboNomina>> GetRecibosByPeriodoAsync(long idPeriodo)
    {
        return await _context.RecibosNomina
            .Include(r => r.Empleado)
            .Include(r => r.Detalles)
            .Where(r => r.IdPeriodo == idPeriodo)
            .OrderBy(r => r.Empleado != null ? r.Empleado.NombreCompleto : "")
            .ToListAsync();
    }

    public async Task<ReciboNomina?> GetReciboByIdAsync(long idRecibo)
    {
        return await _context.RecibosNomina
            .Include(r => r.Empleado)
            .Include(r => r.Detalles)
            .FirstOrDefaultAsync(r => r.IdRecibo == idRecibo);
    }

    public async Task<ReciboNomina> UpdateReciboAsync(ReciboNomina recibo)
    {
        _context.RecibosNomina.Update(recibo);
        await _context.SaveChangesAsync();
        return recibo;
    }

    public async Task SaveRecibosAsync(long idPeriodo, IEnumerable<ReciboNomina> recibos)
    {
        // Eliminar los recibos viejos del periodo si se está re-calculando
        var oldRecibos = await _context.RecibosNomina
            .Include(r => r.Detalles)
            .Where(r => r.IdPeriodo == idPeriodo)
            .ToListAsync();

        // idPeriodo only selects the receipts to delete; the new receipts are added as given and
        // must carry their own period link. An empty sequence just clears the period. The deletion
        // is saved before the insert, so if the second save throws, the old receipts are already
        // gone.
        if (oldRecibos.Any())
        {
            _context.RecibosNomina.RemoveRange(oldRecibos);
            await _context.SaveChangesAsync();
        }

        _context.RecibosNomina.AddRange(recibos);
        await _context.SaveChangesAsync();
    }

    // --- Liquidaciones ---
    public async Task<List<LiquidacionFiniquito>> GetLiquidacionesAsync()
    {
        // Settlements are listed with the latest exit date first.
        return await _context.LiquidacionesFiniquitos
            .Include(l => l.Empleado)
            .OrderByDescending(l => l.FechaEgresoUtc)
            .ToListAsync();
    }

    public async Task<LiquidacionFiniquito?> GetLiquidacionByIdAsync(long idLiquidacion)
    {
        return await _context.LiquidacionesFiniquitos
            .Include(l => l.Empleado)
            .FirstOrDefaultAsync(l => l.IdLiquidacion == idLiquidacion);
    }

    public async Task<LiquidacionFiniquito> AddLiquidacionAsync(LiquidacionFiniquito liquidacion)
    {
        _context.LiquidacionesFiniquitos.Add(liquidacion);
        await _context.SaveChangesAsync();
        return liquidacion;
    }

    public async Task<LiquidacionFiniquito> UpdateLiquidacionAsync(LiquidacionFiniquito liquidacion)
    {
        // Like the other updates, this marks every column of the settlement and its reachable
        // graph as modified.
        _context.LiquidacionesFiniquitos.Update(liquidacion);
        await _context.SaveChangesAsync();
        return liquidacion;
    }
}
