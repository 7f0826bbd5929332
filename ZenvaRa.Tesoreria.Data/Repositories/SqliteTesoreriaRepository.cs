/*
 * Reads and writes bank accounts and treasury movements through EF Core and derives an account
 * balance from its movements. Queries add optional filters one at a time and return untracked
 * lists, while lookups by id return tracked entities. Each write saves at once, and cancelling a
 * movement deletes its row, so it drops out of later balances and listings.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Tesoreria.Data.Data;
using ZenvaRa.Tesoreria.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Tesoreria.Data.Repositories;

public class SqliteTesoreriaRepository : ITesoreriaRepository
{
    private readonly TesoreriaDbContext _context;

    public SqliteTesoreriaRepository(TesoreriaDbContext context)
    {
        _context = context;
    }

    public async Task<IReadOnlyList<CuentaBancaria>> ObtenerCuentasAsync(Guid? idEmpresa = null, bool soloActivas = true, CancellationToken cancellationToken = default)
    {
        var query = _context.Cuentas.AsNoTracking();

        // A null company returns accounts of all companies; soloActivas defaults to true, so
        // inactive accounts are hidden unless false is passed.
        if (idEmpresa.HasValue)
        {
            query = query.Where(c => c.IdEmpresa == idEmpresa.Value);
        }

        if (soloActivas)
        {
            query = query.Where(c => c.Activo);
        }

        return await query.OrderBy(c => c.Banco).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns a tracked account, or null when the id is unknown.
    /// </summary>
    public async Task<CuentaBancaria?> ObtenerCuentaPorIdAsync(long idCuenta, CancellationToken cancellationToken = default)
    {
        return await _context.Cuentas.FindAsync(new object[] { idCuenta }, cancellationToken);
    }

    public async Task<CuentaBancaria> CrearCuentaAsync(CuentaBancaria cuenta, CancellationToken cancellationToken = default)
    {
        _context.Cuentas.Add(cuenta);
        await _context.SaveChangesAsync(cancellationToken);
        return cuenta;
    }

    /// <summary>
    /// Update attaches a detached instance and marks it as modified, so all of its columns are
    /// written, not only the ones that changed.
    /// </summary>
    public async Task<CuentaBancaria> ActualizarCuentaAsync(CuentaBancaria cuenta, CancellationToken cancellationToken = default)
    {
        _context.Cuentas.Update(cuenta);
        await _context.SaveChangesAsync(cancellationToken);
        return cuenta;
    }

    public async Task<decimal> CalcularSaldoCuentaAsync(long idCuenta, CancellationToken cancellationToken = default)
    {
        // Traemos movimientos y sumamos en memoria para soportar múltiples motores (SQLite) y evitar missmatch de decimales
        var movimientos = await _context.Movimientos
            .AsNoTracking()
            .Where(m => m.IdCuenta == idCuenta)
            .ToListAsync(cancellationToken);

        // An account with no movements yields 0.
        decimal saldo = 0;
        foreach (var mov in movimientos)
        {
            // Ingreso and Ajuste add, Egreso and ComisionBancaria subtract, and any other type is ignored.
            // Example: Ingreso 100, Egreso 30 and Ajuste 10 give 80.
            if (mov.Tipo == TipoMovimientoTesoreria.Ingreso)
            {
                saldo += mov.Monto;
            }
            else if (mov.Tipo == TipoMovimientoTesoreria.Egreso || mov.Tipo == TipoMovimientoTesoreria.ComisionBancaria)
            {
                saldo -= mov.Monto;
            }
            else if (mov.Tipo == TipoMovimientoTesoreria.Ajuste) // Ajuste puede ser ingreso o egreso, pero lo asumimos ingreso por convención temporal
            {
                saldo += mov.Monto;
            }
        }

        return saldo;
    }

    public async Task<IReadOnlyList<MovimientoTesoreria>> ObtenerMovimientosAsync(
        long idCuenta,
        DateTime? desde = null,
        DateTime? hasta = null,
        bool? soloPendientesConciliar = null,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Movimientos.AsNoTracking();

        // An id of zero or below skips the account filter and returns movements from every
        // account.
        if (idCuenta > 0)
        {
            query = query.Where(m => m.IdCuenta == idCuenta);
        }

        // Both date bounds are inclusive, and either may be left null to leave that side open.
        if (desde.HasValue)
        {
            query = query.Where(m => m.FechaOperacion >= desde.Value);
        }

        if (hasta.HasValue)
        {
            query = query.Where(m => m.FechaOperacion <= hasta.Value);
        }

        // True keeps only unreconciled movements, false only reconciled ones, and null keeps all
        // of them.
        if (soloPendientesConciliar.HasValue)
        {
            query = query.Where(m => m.EstaConciliado == !soloPendientesConciliar.Value);
        }

        // Newest operation date first; on equal dates the higher id comes first, which keeps the
        // order fixed between calls.
        return await query
            .OrderByDescending(m => m.FechaOperacion)
            .ThenByDescending(m => m.IdMovimientoTesoreria)
            .ToListAsync(cancellationToken);
    }

    public async Task<MovimientoTesoreria?> ObtenerMovimientoPorIdAsync(long idMovimiento, CancellationToken cancellationToken = default)
    {
        return await _context.Movimientos.FindAsync(new object[] { idMovimiento }, cancellationToken);
    }

    /// <summary>
    /// Adds the movement and saves at once, returning the instance passed in.
    /// </summary>
    public async Task<MovimientoTesoreria> RegistrarMovimientoAsync(MovimientoTesoreria movimiento, CancellationToken cancellationToken = default)
    {
        _context.Movimientos.Add(movimiento);
        await _context.SaveChangesAsync(cancellationToken);
        return movimiento;
    }

    /// <summary>
    /// Removes the row outright instead of flagging it, and returns false when the id is unknown.
    /// </summary>
    public async Task<bool> AnularMovimientoAsync(long idMovimiento, CancellationToken cancellationToken = default)
    {
        var movimiento = await _context.Movimientos.FindAsync(new object[] { idMovimiento }, cancellationToken);
        if (movimiento == null)
        {
            return false;
        }

        _context.Movimientos.Remove(movimiento);
        await _context.SaveChangesAsync(cancellationToken);
        return true;
    }
}
