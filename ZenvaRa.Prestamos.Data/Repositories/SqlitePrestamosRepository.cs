/*
 * Stores and reads loans, their installments and their payments through EF Core, all through one
 * injected PrestamosDbContext. Each write method ends with its own SaveChangesAsync, so every call
 * commits on its own. Entities read through this repository stay tracked by the shared context.
 * The update methods rely on that: they attach only detached instances, and otherwise let change
 * detection find the edited columns. Read methods eager-load related collections to different
 * depths, so callers should check which navigations a given method fills.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Prestamos.Data.Data;
using ZenvaRa.Prestamos.Shared.Entities;
using ZenvaRa.Prestamos.Shared.Enums;
using ZenvaRa.Prestamos.Shared.Ports;

namespace ZenvaRa.Prestamos.Data.Repositories;

public class SqlitePrestamosRepository : IPrestamosRepository
{
    private readonly PrestamosDbContext _context;

    public SqlitePrestamosRepository(PrestamosDbContext context)
    {
        _context = context;
    }

    public async Task<Prestamo> GuardarPrestamoAsync(Prestamo prestamo, CancellationToken cancellationToken = default)
    {
        // An IdPrestamo of 0 means the loan is inserted. Any other value is attached with Update,
        // which marks the entity as modified so all its columns are written.
        if (prestamo.IdPrestamo == 0)
        {
            _context.Prestamos.Add(prestamo);
        }
        else
        {
            _context.Prestamos.Update(prestamo);
        }
        // The same instance is returned, carrying any values EF Core sets on it during the save.
        await _context.SaveChangesAsync(cancellationToken);
        return prestamo;
    }

    /// <summary>
    /// Loads the loan with its installments, each installment's payments, and the loan's own
    /// payments. Returns null when no row matches.
    /// </summary>
    public async Task<Prestamo?> ObtenerPrestamoPorIdAsync(long idPrestamo, CancellationToken cancellationToken = default)
        => await _context.Prestamos
            .Include(p => p.Cuotas)
                .ThenInclude(c => c.Pagos)
            .Include(p => p.Pagos)
            .FirstOrDefaultAsync(p => p.IdPrestamo == idPrestamo, cancellationToken);

    /// <summary>
    /// Null filters are skipped and set filters combine with AND. For example, with idEmpresa set
    /// and estado null, every state for that company is returned, with the latest disbursement
    /// first.
    /// </summary>
    public async Task<IReadOnlyList<Prestamo>> ObtenerPrestamosAsync(
        Guid? idEmpresa = null,
        EstadoPrestamo? estado = null,
        CancellationToken cancellationToken = default)
    {
        // Unlike ObtenerPrestamoPorIdAsync, this query does not load the installments' payments.
        var query = _context.Prestamos
            .Include(p => p.Cuotas)
            .Include(p => p.Pagos)
            .AsQueryable();

        if (idEmpresa.HasValue)
            query = query.Where(p => p.IdEmpresa == idEmpresa.Value);

        if (estado.HasValue)
            query = query.Where(p => p.Estado == estado.Value);

        return await query
            .OrderByDescending(p => p.FechaDesembolsoUtc)
            .ToListAsync(cancellationToken);
    }

    public async Task<Prestamo?> ActualizarPrestamoAsync(Prestamo prestamo, CancellationToken cancellationToken = default)
    {
        // The timestamp is set before the save, whether the instance is tracked or not.
        prestamo.FechaModificacionUtc = DateTime.UtcNow;
        // Calling Update on an already tracked instance would mark every column modified. So only
        // detached instances are attached, and tracked ones rely on change detection.
        if (_context.Entry(prestamo).State == EntityState.Detached)
            _context.Prestamos.Update(prestamo);
        await _context.SaveChangesAsync(cancellationToken);
        return prestamo;
    }

    public async Task<bool> EliminarPrestamoAsync(long idPrestamo, CancellationToken cancellationToken = default)
    {
        var prestamo = await _context.Prestamos
            .Include(p => p.Cuotas)
            .Include(p => p.Pagos)
            .FirstOrDefaultAsync(p => p.IdPrestamo == idPrestamo, cancellationToken);
        if (prestamo is null)
            return false;

        // Payments and installments are loaded and removed explicitly, so they are deleted in the
        // same save as the loan.
        if (prestamo.Pagos.Any())
            _context.PagosCuotas.RemoveRange(prestamo.Pagos);
        if (prestamo.Cuotas.Any())
            _context.Cuotas.RemoveRange(prestamo.Cuotas);

        _context.Prestamos.Remove(prestamo);
        await _context.SaveChangesAsync(cancellationToken);
        return true;
    }

    /// <summary>
    /// Loads the installment with its payments and its parent loan; returns null if the installment
    /// is not found.
    /// </summary>
    public async Task<CuotaAmortizacion?> ObtenerCuotaPorIdAsync(long idCuota, CancellationToken cancellationToken = default)
        => await _context.Cuotas
            .Include(c => c.Pagos)
            .Include(c => c.Prestamo)
            .FirstOrDefaultAsync(c => c.IdCuota == idCuota, cancellationToken);

    /// <summary>
    /// Results are in ascending NumeroCuota order; the list is empty when the loan has no
    /// installments.
    /// </summary>
    public async Task<IReadOnlyList<CuotaAmortizacion>> ObtenerCuotasPorPrestamoAsync(long idPrestamo, CancellationToken cancellationToken = default)
        => await _context.Cuotas
            .Include(c => c.Pagos)
            .Where(c => c.IdPrestamo == idPrestamo)
            .OrderBy(c => c.NumeroCuota)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// This follows the same attach rule as ActualizarPrestamoAsync, but sets no modification
    /// timestamp.
    /// </summary>
    public async Task<CuotaAmortizacion?> ActualizarCuotaAsync(CuotaAmortizacion cuota, CancellationToken cancellationToken = default)
    {
        if (_context.Entry(cuota).State == EntityState.Detached)
            _context.Cuotas.Update(cuota);
        await _context.SaveChangesAsync(cancellationToken);
        return cuota;
    }

    /// <summary>
    /// The payment is always inserted, with no key check like the one in GuardarPrestamoAsync.
    /// </summary>
    public async Task<PagoCuotaPrestamo> GuardarPagoAsync(PagoCuotaPrestamo pago, CancellationToken cancellationToken = default)
    {
        _context.PagosCuotas.Add(pago);
        await _context.SaveChangesAsync(cancellationToken);
        return pago;
    }

    /// <summary>
    /// No navigations are loaded, and the newest payment comes first.
    /// </summary>
    public async Task<IReadOnlyList<PagoCuotaPrestamo>> ObtenerPagosPorPrestamoAsync(long idPrestamo, CancellationToken cancellationToken = default)
        => await _context.PagosCuotas
            .Where(p => p.IdPrestamo == idPrestamo)
            .OrderByDescending(p => p.FechaPagoUtc)
            .ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<PagoCuotaPrestamo>> ObtenerPagosPorCuotaAsync(long idCuota, CancellationToken cancellationToken = default)
        => await _context.PagosCuotas
            .Where(p => p.IdCuota == idCuota)
            .OrderByDescending(p => p.FechaPagoUtc)
            .ToListAsync(cancellationToken);

    public async Task<PagoCuotaPrestamo?> ObtenerPagoPorIdAsync(long idPagoCuota, CancellationToken cancellationToken = default)
        => await _context.PagosCuotas
            .Include(p => p.Cuota)
            .Include(p => p.Prestamo)
            .FirstOrDefaultAsync(p => p.IdPagoCuota == idPagoCuota, cancellationToken);

    /// <summary>
    /// Only the payment row is removed; the method returns false when no payment has that id.
    /// </summary>
    public async Task<bool> EliminarPagoAsync(long idPagoCuota, CancellationToken cancellationToken = default)
    {
        var pago = await _context.PagosCuotas.FirstOrDefaultAsync(p => p.IdPagoCuota == idPagoCuota, cancellationToken);
        if (pago is null)
            return false;
        _context.PagosCuotas.Remove(pago);
        await _context.SaveChangesAsync(cancellationToken);
        return true;
    }
}
