/*
 * Stores imported bank statements and their lines through EF Core and links each statement line to
 * one treasury movement. Reads return either tracked entities or untracked lists. Linking and
 * unlinking update both sides of the pair, reload the owning statement with its lines to recount
 * reconciled lines and set its status, then commit everything in one SaveChangesAsync call.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Tesoreria.Data.Data;
using ZenvaRa.Tesoreria.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Tesoreria.Data.Repositories;

public class SqliteConciliacionRepository : IConciliacionRepository
{
    /// <summary>
    /// Injected context shared by every method; entities found through it stay tracked until saved,
    /// which the recount in the link methods relies on.
    /// </summary>
    private readonly TesoreriaDbContext _context;

    public SqliteConciliacionRepository(TesoreriaDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Adds the statement together with any lines already attached to it, saves at once, and
    /// returns the same instance the caller passed in.
    /// </summary>
    public async Task<ExtractoBancario> CrearExtractoAsync(ExtractoBancario extracto, CancellationToken cancellationToken = default)
    {
        _context.Extractos.Add(extracto);
        await _context.SaveChangesAsync(cancellationToken);
        return extracto;
    }

    /// <summary>
    /// Returns a tracked statement with its lines loaded, or null when the id does not exist, so
    /// later changes to it can be saved through this context.
    /// </summary>
    public async Task<ExtractoBancario?> ObtenerExtractoPorIdAsync(long idExtracto, CancellationToken cancellationToken = default)
    {
        return await _context.Extractos
            .Include(e => e.Lineas)
            .FirstOrDefaultAsync(e => e.IdExtracto == idExtracto, cancellationToken);
    }

    /// <summary>
    /// Lines are not loaded and results are untracked; the most recent import comes first.
    /// </summary>
    public async Task<IReadOnlyList<ExtractoBancario>> ObtenerExtractosPorCuentaAsync(long idCuenta, CancellationToken cancellationToken = default)
    {
        return await _context.Extractos
            .AsNoTracking()
            .Where(e => e.IdCuenta == idCuenta)
            .OrderByDescending(e => e.FechaImportacionUtc)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<LineaExtracto>> ObtenerLineasExtractoAsync(long idExtracto, bool? soloPendientes = null, CancellationToken cancellationToken = default)
    {
        var query = _context.LineasExtracto
            .AsNoTracking()
            .Where(l => l.IdExtracto == idExtracto);

        // Null returns every line; true keeps only lines with EstaConciliada false, and false
        // keeps only reconciled ones.
        if (soloPendientes.HasValue)
        {
            query = query.Where(l => l.EstaConciliada == !soloPendientes.Value);
        }

        return await query.OrderBy(l => l.FechaOperacion).ToListAsync(cancellationToken);
    }

    public async Task<LineaExtracto?> ObtenerLineaPorIdAsync(long idLinea, CancellationToken cancellationToken = default)
    {
        // FindAsync looks among tracked entities before querying, so a line already loaded in this
        // scope comes back as that same instance.
        return await _context.LineasExtracto.FindAsync(new object[] { idLinea }, cancellationToken);
    }

    public async Task<bool> VincularConciliacionAsync(long idLineaExtracto, long idMovimientoTesoreria, CancellationToken cancellationToken = default)
    {
        var linea = await _context.LineasExtracto.FindAsync(new object[] { idLineaExtracto }, cancellationToken);
        var movimiento = await _context.Movimientos.FindAsync(new object[] { idMovimientoTesoreria }, cancellationToken);

        // If either side is missing, nothing is changed and false is returned.
        if (linea == null || movimiento == null)
        {
            return false;
        }

        linea.EstaConciliada = true;
        linea.IdMovimientoTesoreriaMatch = idMovimientoTesoreria;

        movimiento.EstaConciliado = true;
        movimiento.FechaConciliacion = DateTime.UtcNow;
        movimiento.IdLineaExtractoRef = idLineaExtracto;

        // Actualizar contadores del extracto
        var extracto = await _context.Extractos
            .Include(e => e.Lineas)
            .FirstOrDefaultAsync(e => e.IdExtracto == linea.IdExtracto, cancellationToken);

        if (extracto != null)
        {
            // The tracked line found above is the same instance that appears in Lineas, so its new
            // EstaConciliada value is counted here even though nothing has been saved yet.
            extracto.LineasConciliadas = extracto.Lineas.Count(l => l.EstaConciliada);
            // A statement with TotalLineas 0 can never enter this path; with 3 of 3 lines it
            // becomes ConciliadoTotal, with 1 of 3 ConciliadoParcial.
            if (extracto.LineasConciliadas == extracto.TotalLineas)
            {
                extracto.Estado = EstadoExtracto.ConciliadoTotal;
            }
            else if (extracto.LineasConciliadas > 0)
            {
                extracto.Estado = EstadoExtracto.ConciliadoParcial;
            }
        }

        // One save commits the line, movement and statement changes together; a missing statement
        // still lets the link be saved.
        await _context.SaveChangesAsync(cancellationToken);
        return true;
    }

    public async Task<bool> DesvincularConciliacionAsync(long idLineaExtracto, CancellationToken cancellationToken = default)
    {
        var linea = await _context.LineasExtracto.FindAsync(new object[] { idLineaExtracto }, cancellationToken);
        // Only a missing line returns false; a line with no match is still cleared, recounted and
        // saved, and true is returned.
        if (linea == null)
        {
            return false;
        }

        if (linea.IdMovimientoTesoreriaMatch.HasValue)
        {
            var movimiento = await _context.Movimientos
                .FindAsync(new object[] { linea.IdMovimientoTesoreriaMatch.Value }, cancellationToken);
            
            // A movement that no longer exists is skipped, and the line is still released.
            if (movimiento != null)
            {
                movimiento.EstaConciliado = false;
                movimiento.FechaConciliacion = null;
                movimiento.IdLineaExtractoRef = null;
            }
        }

        linea.EstaConciliada = false;
        linea.IdMovimientoTesoreriaMatch = null;

        // Actualizar contadores del extracto
        var extracto = await _context.Extractos
            .Include(e => e.Lineas)
            .FirstOrDefaultAsync(e => e.IdExtracto == linea.IdExtracto, cancellationToken);

        if (extracto != null)
        {
            // As in linking, the tracked line already shows EstaConciliada false, so the count
            // excludes it before anything is saved.
            extracto.LineasConciliadas = extracto.Lineas.Count(l => l.EstaConciliada);
            // Dropping to zero resets the statement to Pendiente; at 2 of 3 it becomes
            // ConciliadoParcial. If the count still equals TotalLineas the status is left as
            // is.
            if (extracto.LineasConciliadas == 0)
            {
                extracto.Estado = EstadoExtracto.Pendiente;
            }
            else if (extracto.LineasConciliadas < extracto.TotalLineas)
            {
                extracto.Estado = EstadoExtracto.ConciliadoParcial;
            }
        }

        await _context.SaveChangesAsync(cancellationToken);
        return true;
    }
}
