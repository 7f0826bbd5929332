/*
 * Reads and writes financial movements (asientos) and their detail lines through one EF Core
 * context. Writes go through CrearAsync, ReemplazarDetallesAsync and the two annul methods. The
 * annul methods set Estado to false on a movement and its lines instead of deleting rows. Tracking
 * queries return entities bound to the shared context, so changes a caller makes to them are
 * persisted by GuardarCambiosAsync, while the AsNoTracking reports return detached copies whose
 * edits that call does not save. Report queries exclude inactive rows, while lookups by id or
 * origin and ObtenerTodosAsync also return annulled movements.
 */
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Ports;
using Microsoft.EntityFrameworkCore;

namespace ZenvaRa.Finanzas.Data.Repositories;

// Implementación EF Core de IMovimientoFinancieroRepository. Solo accede a las tablas
// MovimientosFinancieros/DetallesMovimiento/CuentasFinancieras/FormasPago, exclusivamente a través
// de FinanzasDbContext — nunca toca SesionesCaja: ExisteUsoDeFormaPagoAsync y ObtenerTiposCuentaAsync
// consultan únicamente estas tablas.
public class EfMovimientoFinancieroRepository : IMovimientoFinancieroRepository
{
    /// <summary>
    /// Every method shares this one context, so entities loaded by a tracking query stay attached
    /// and are saved by any later SaveChangesAsync on it, including GuardarCambiosAsync.
    /// </summary>
    private readonly FinanzasDbContext _db;

    public EfMovimientoFinancieroRepository(FinanzasDbContext db)
    {
        _db = db;
    }

    public async Task<MovimientoFinanciero> CrearAsync(MovimientoFinanciero movimiento, CancellationToken ct = default)
    {
        // Añade el parent + sus detalles (cascada EF: al rastrear el raíz, los Detalles recién
        // construidos pasan a Added y se insertan en el mismo SaveChanges).
        _db.MovimientosFinancieros.Add(movimiento);
        // The returned object is the same instance passed in; any store-generated keys are written
        // back onto it by the save.
        await _db.SaveChangesAsync(ct);
        return movimiento;
    }

    public Task<MovimientoFinanciero?> ObtenerPorIdAsync(int idMovimiento, CancellationToken ct = default)
    {
        // Detalles + FormaPago + CuentaFinanciera por cada detalle.
        return _db.MovimientosFinancieros
            .Include(m => m.Detalles)
                .ThenInclude(d => d.FormaPago)
            .Include(m => m.Detalles)
                .ThenInclude(d => d.CuentaFinanciera)
            .FirstOrDefaultAsync(m => m.IdMovimiento == idMovimiento, ct);
    }

    public Task<MovimientoFinanciero?> ObtenerPorOrigenAsync(
        ModuloOrigen moduloOrigen,
        int referenciaId,
        CancellationToken ct = default)
    {
        // There is no Estado filter, so an annulled movement can be returned. No ordering is
        // applied, so when several movements share the origin, which one comes back is not fixed.
        return _db.MovimientosFinancieros
            .Include(m => m.Detalles)
                .ThenInclude(d => d.FormaPago)
            .Include(m => m.Detalles)
                .ThenInclude(d => d.CuentaFinanciera)
            .FirstOrDefaultAsync(
                m => m.ModuloOrigen == moduloOrigen && m.ReferenciaId == referenciaId,
                ct);
    }

    public async Task<List<MovimientoFinanciero>> ObtenerPorOrigenesAsync(
        ModuloOrigen moduloOrigen,
        int referenciaId,
        CancellationToken ct = default)
    {
        // Returns every movement for the origin, oldest first by Fecha, including annulled ones,
        // or an empty list when none match.
        return await _db.MovimientosFinancieros
            .Include(m => m.Detalles)
                .ThenInclude(d => d.FormaPago)
            .Include(m => m.Detalles)
                .ThenInclude(d => d.CuentaFinanciera)
            .Where(m => m.ModuloOrigen == moduloOrigen && m.ReferenciaId == referenciaId)
            .OrderBy(m => m.Fecha)
            .ToListAsync(ct);
    }

    public async Task<int> AnularPorOrigenAsync(
        ModuloOrigen moduloOrigen,
        int referenciaId,
        CancellationToken ct = default)
    {
        // Only active movements are loaded, so a second call for the same origin finds nothing and
        // returns 0. Detalles is included so each line's Estado can be cleared along with its
        // parent.
        var movimientos = await _db.MovimientosFinancieros
            .Include(m => m.Detalles)
            .Where(m => m.ModuloOrigen == moduloOrigen && m.ReferenciaId == referenciaId && m.Estado)
            .ToListAsync(ct);

        foreach (var mov in movimientos)
        {
            mov.Estado = false;
            foreach (var detalle in mov.Detalles)
            {
                detalle.Estado = false;
            }
        }

        // Skips the database round trip when nothing matched.
        if (movimientos.Count > 0)
        {
            await _db.SaveChangesAsync(ct);
        }

        return movimientos.Count;
    }

    public async Task<bool> AnularAsientoPorIdAsync(int idMovimiento, CancellationToken ct = default)
    {
        // There is no Estado check, so an already annulled movement still yields true and is saved
        // again.
        var asiento = await _db.MovimientosFinancieros
            .Include(m => m.Detalles)
            .FirstOrDefaultAsync(m => m.IdMovimiento == idMovimiento, ct);

        // False is returned only when the id does not exist.
        if (asiento == null)
            return false;

        asiento.Estado = false;
        foreach (var detalle in asiento.Detalles)
        {
            detalle.Estado = false;
        }

        await _db.SaveChangesAsync(ct);
        return true;
    }

    public async Task<List<MovimientoFinanciero>> ObtenerTodosAsync(CancellationToken ct = default)
    {
        // Returns every movement, active or not, with its lines but without their FormaPago or
        // CuentaFinanciera loaded.
        return await _db.MovimientosFinancieros
            .AsNoTracking()
            .Include(m => m.Detalles)
            .ToListAsync(ct);
    }

    public async Task<List<MovimientoFinanciero>> ObtenerAsientosAsync(
        DateTime? desde = null,
        DateTime? hasta = null,
        ModuloOrigen? modulo = null,
        CancellationToken ct = default)
    {
        var query = _db.MovimientosFinancieros
            .AsNoTracking()
            .Include(m => m.Detalles)
                .ThenInclude(d => d.CuentaFinanciera)
            .Include(m => m.Detalles)
                .ThenInclude(d => d.FormaPago)
            .Where(m => m.Estado);

        if (desde.HasValue)
        {
            var desdeFecha = desde.Value.Date;
            query = query.Where(m => m.Fecha >= desdeFecha);
        }

        if (hasta.HasValue)
        {
            // Widens hasta to the last tick of its day, so any time on day D becomes D at
            // 23:59:59.9999999 and later movements that day are included; desde is likewise cut to
            // midnight.
            var hastaFecha = hasta.Value.Date.AddDays(1).AddTicks(-1);
            query = query.Where(m => m.Fecha <= hastaFecha);
        }

        if (modulo.HasValue)
        {
            query = query.Where(m => m.ModuloOrigen == modulo.Value);
        }

        // Newest movements come first.
        return await query.OrderByDescending(m => m.Fecha).ToListAsync(ct);
    }

    public async Task<List<DetalleMovimiento>> ObtenerDetallesAsync(FiltroReporteDto filtro, CancellationToken ct = default)
    {
        // Identity resolution makes lines of the same movement share one Movimiento instance even
        // though nothing is tracked. Both the line and its parent must be active.
        var query = _db.DetallesMovimiento
            .AsNoTrackingWithIdentityResolution()
            .Include(d => d.CuentaFinanciera)
            .Include(d => d.FormaPago)
            .Include(d => d.Movimiento)
            .Where(d => d.Estado && d.Movimiento.Estado);

        if (filtro.Desde.HasValue)
            query = query.Where(d => d.Movimiento.Fecha >= filtro.Desde.Value);

        // Hasta is compared as given, with no end-of-day widening, so a value at midnight excludes
        // the rest of that day.
        if (filtro.Hasta.HasValue)
            query = query.Where(d => d.Movimiento.Fecha <= filtro.Hasta.Value);

        if (filtro.IdSesion.HasValue)
            query = query.Where(d => d.Movimiento.IdSesion == filtro.IdSesion.Value);

        return await query.ToListAsync(ct);
    }

    /// <summary>
    /// Any detail line counts, active or annulled, so a payment method used only on annulled
    /// movements still reports as used.
    /// </summary>
    public Task<bool> ExisteUsoDeFormaPagoAsync(int idFormaPago, CancellationToken ct = default)
    {
        // La tabla de detalle es la única fuente — nunca SesionesCaja/Ventas.
        return _db.DetallesMovimiento.AnyAsync(d => d.IdFormaPago == idFormaPago, ct);
    }

    public async Task<Dictionary<int, TipoCuentaFinanciera>> ObtenerTiposCuentaAsync(
        IEnumerable<int> idsCuenta,
        CancellationToken ct = default)
    {
        // Inactive accounts are included. Ids with no matching account are simply absent from the
        // result, and an empty input yields an empty dictionary.
        return await _db.CuentasFinancieras
            .Where(c => idsCuenta.Contains(c.Id))
            .ToDictionaryAsync(c => c.Id, c => c.TipoCuenta, ct);
    }

    public async Task<List<CuentaFinanciera>> ObtenerCuentasActivasAsync(CancellationToken ct = default)
    {
        // These accounts are untracked, so edits to them are not saved by GuardarCambiosAsync.
        return await _db.CuentasFinancieras
            .AsNoTracking()
            .Where(c => c.Estado)
            .ToListAsync(ct);
    }

    public Task GuardarCambiosAsync(CancellationToken ct = default)
    {
        // Persists every pending change in the shared context, not only changes to movements.
        return _db.SaveChangesAsync(ct);
    }

    public async Task<MovimientoFinanciero> ReemplazarDetallesAsync(
        MovimientoFinanciero asiento,
        IEnumerable<DetalleMovimiento> nuevasLineas,
        CancellationToken ct = default)
    {
        // Reloads the stored movement with tracking and throws KeyNotFoundException when the id is
        // missing. The argument only supplies values, and the returned instance is the tracked
        // one, which may differ from it.
        var tracked = await _db.MovimientosFinancieros
            .Include(m => m.Detalles)
            .FirstOrDefaultAsync(m => m.IdMovimiento == asiento.IdMovimiento, ct)
            ?? throw new KeyNotFoundException($"No se encontró el asiento {asiento.IdMovimiento} en el Libro Mayor.");

        // Header fields are copied one by one, so the key, ModuloOrigen and ReferenciaId keep
        // their stored values.
        tracked.IdSesion = asiento.IdSesion;
        tracked.IdUsuario = asiento.IdUsuario;
        tracked.Fecha = asiento.Fecha;
        tracked.Descripcion = asiento.Descripcion;
        tracked.MontoTotal = asiento.MontoTotal;
        tracked.MontoRecibido = asiento.MontoRecibido;
        tracked.Vuelto = asiento.Vuelto;
        tracked.MonedaVuelto = asiento.MonedaVuelto;
        tracked.TasaVuelto = asiento.TasaVuelto;
        tracked.TipoMovimiento = asiento.TipoMovimiento;
        tracked.Estado = asiento.Estado;

        // Old lines are marked Deleted rather than annulled, so they are physically removed by the
        // save below.
        _db.DetallesMovimiento.RemoveRange(tracked.Detalles);

        foreach (var linea in nuevasLineas)
        {
            // Resetting the key to 0 lets EF assign a new one on insert, so each line becomes a
            // new row tied to this movement rather than reusing a previous id.
            linea.IdDetalleMovimiento = 0;
            linea.IdMovimiento = tracked.IdMovimiento;
            tracked.Detalles.Add(linea);
        }

        // Header updates, deletions and inserts are sent together in this single SaveChanges call.
        await _db.SaveChangesAsync(ct);

        return tracked;
    }
}
