/*
 * Implements the sales repository port over a shared EF Core context. It searches sales, loads and
 * writes sales, quotes and returns, and projects one sale's lines, payments and returns into DTOs.
 * Listing and projection reads use AsNoTracking. The by-id loads return tracked entities, so a
 * caller can change them in place and persist them with GuardarCambiosAsync or the Actualizar
 * methods. Every method works on the one injected context, so entities tracked by one call stay
 * tracked during later calls on the same instance.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Ventas.Shared.DTOs;
using ZenvaRa.Ventas.Shared.Entities;
using ZenvaRa.Ventas.Shared.Ports;

namespace ZenvaRa.Ventas.Data;

/// <summary>
/// Every write saves at once. Collection state (paid, pending) is derived from the payments, so the
/// search applies those filters and its totals in memory after the SQL filters.
/// </summary>
public class SqliteVentasRepository : IVentasRepository
{
    private readonly VentasDbContext _context;

    public SqliteVentasRepository(VentasDbContext context)
    {
        _context = context;
    }

    public async Task<ResultadoPaginadoVentasDTO> BuscarVentasAsync(FiltroVentasDTO filtro, CancellationToken ct = default)
    {
        // Only the company, concept, condition, client, receipt text and date filters are
        // translated to SQL. The payments are loaded with each sale so the in-memory filters and
        // totals below can use them.
        var query = _context.Ventas.AsNoTracking().Include(v => v.Pagos).Where(v => v.IdEmpresa == filtro.IdEmpresa);
        if (filtro.TipoConcepto.HasValue) query = query.Where(v => v.TipoConcepto == filtro.TipoConcepto.Value);
        if (filtro.CondicionVenta.HasValue) query = query.Where(v => v.CondicionVenta == filtro.CondicionVenta.Value);
        if (filtro.IdCliente.HasValue) query = query.Where(v => v.IdCliente == filtro.IdCliente.Value);
        if (!string.IsNullOrWhiteSpace(filtro.BusquedaTexto))
        {
            var texto = filtro.BusquedaTexto.Trim();
            // Matches any substring of the receipt number. For example, a search for 123 finds a
            // receipt whose number contains 123 anywhere.
            query = query.Where(v => v.NumeroComprobante.Contains(texto));
        }
        if (filtro.FechaInicio.HasValue)
        {
            // The start date loses its time part. A start given as mid-afternoon still includes
            // sales from that day's midnight onward.
            var desde = filtro.FechaInicio.Value.Date;
            query = query.Where(v => v.FechaVenta >= desde);
        }
        if (filtro.FechaFin.HasValue)
        {
            // The end date takes in the whole day.
            var hasta = filtro.FechaFin.Value.Date.AddDays(1);
            // The bound is exclusive at the next midnight. A sale late on the end day is kept,
            // while one at the following midnight is not.
            query = query.Where(v => v.FechaVenta < hasta);
        }

        // Every matching sale is loaded newest first before paging, so the totals cover the whole
        // filtered set, not just one page. Discounts and taxes are divided by TasaCambio and
        // rounded to 2 places, half away from zero: a discount of 10.00 at rate 3.75 gives 2.67.
        // Paging is 1-based, so page 3 with 20 rows skips 40. A page of 0 or less is treated as
        // page 1, and a non-positive row count yields no items.
        var ventas = (await query.OrderByDescending(v => v.FechaVenta).ToListAsync(ct))
            .Where(v => (!filtro.EstadoCobro.HasValue || v.EstadoCobro == filtro.EstadoCobro.Value)
                && (!filtro.SoloConSaldoPendiente || v.MontoPendiente > 0))
            .ToList();

        // Totals are in the base currency, as MontoPagado and MontoPendiente are.
        return new ResultadoPaginadoVentasDTO
        {
            PaginaActual = filtro.Pagina,
            RegistrosPorPagina = filtro.RegistrosPorPagina,
            Totales = new VerVentasTotalesDTO
            {
                TotalFacturado = ventas.Sum(v => v.TotalFinalMonedaBase),
                TotalDescuentos = ventas.Sum(v => Math.Round(v.TotalDescuento / v.TasaCambio, 2, MidpointRounding.AwayFromZero)),
                TotalImpuestos = ventas.Sum(v => Math.Round(v.ImpuestoTotal / v.TasaCambio, 2, MidpointRounding.AwayFromZero)),
                TotalCobrado = ventas.Sum(v => v.MontoPagado),
                TotalPendiente = ventas.Sum(v => v.MontoPendiente),
                TotalRegistros = ventas.Count
            },
            Items = ventas
                .Skip(Math.Max(filtro.Pagina - 1, 0) * Math.Max(filtro.RegistrosPorPagina, 0))
                .Take(filtro.RegistrosPorPagina)
                .Select(v => new VentaItemDTO
                {
                    IdVenta = v.IdVenta,
                    NumeroComprobante = v.NumeroComprobante,
                    TipoConcepto = v.TipoConcepto,
                    IdCliente = v.IdCliente,
                    FechaVenta = v.FechaVenta,
                    FechaVencimiento = v.FechaVencimiento,
                    SubtotalBaseImponible = v.SubtotalBaseImponible,
                    TotalDescuento = v.TotalDescuento,
                    ImpuestoTotal = v.ImpuestoTotal,
                    TotalFinal = v.TotalFinal,
                    TotalFinalMonedaBase = v.TotalFinalMonedaBase,
                    MontoPagado = v.MontoPagado,
                    MontoPendiente = v.MontoPendiente,
                    MonedaCodigo = v.MonedaCodigo,
                    CondicionVenta = v.CondicionVenta,
                    EstadoCobro = v.EstadoCobro,
                    EstadoVenta = v.EstadoVenta,
                    TipoDocumento = v.TipoDocumento
                })
                .ToList()
        };
    }

    /// <summary>
    /// Loads the lines and the payments, which the collection state is summed from.
    /// </summary>
    public async Task<Venta?> ObtenerVentaPorIdAsync(long idVenta, CancellationToken ct = default)
    {
        // Tracked load including lines, payments, and returns with their own lines. Changes made
        // to the result are written by GuardarCambiosAsync. Returns null when no sale has that id.
        return await _context.Ventas
            .Include(v => v.Detalles)
            .Include(v => v.Pagos)
            .Include(v => v.Devoluciones).ThenInclude(d => d.Detalles)
            .FirstOrDefaultAsync(v => v.IdVenta == idVenta, ct);
    }

    public async Task<Venta> CrearVentaAsync(Venta venta, CancellationToken ct = default)
    {
        // Add marks the sale and its child graph for insert. After saving, the autoincrement keys
        // are filled in on these same instances, which is why the argument itself is returned.
        _context.Ventas.Add(venta);
        await _context.SaveChangesAsync(ct);
        return venta;
    }

    /// <summary>
    /// Update attaches the whole graph: payments added to the sale without an id are inserted.
    /// </summary>
    public async Task ActualizarVentaAsync(Venta venta, CancellationToken ct = default)
    {
        // Update marks the sale and every child that has a key as modified, so all of their
        // columns are written, not only the changed ones.
        _context.Ventas.Update(venta);
        await _context.SaveChangesAsync(ct);
    }

    public async Task<List<CotizacionVenta>> ObtenerCotizacionesAsync(long idEmpresa, CancellationToken ct = default)
    {
        // Untracked, so editing these objects does nothing on GuardarCambiosAsync. They must go
        // through ActualizarCotizacionAsync to be saved.
        return await _context.CotizacionesVenta.AsNoTracking()
            .Include(c => c.Detalles)
            .Where(c => c.IdEmpresa == idEmpresa)
            .OrderByDescending(c => c.FechaEmision)
            .ToListAsync(ct);
    }

    public async Task<CotizacionVenta?> ObtenerCotizacionPorIdAsync(long idCotizacion, CancellationToken ct = default)
    {
        // Tracked load with lines, or null when the id is absent.
        return await _context.CotizacionesVenta
            .Include(c => c.Detalles)
            .FirstOrDefaultAsync(c => c.IdCotizacion == idCotizacion, ct);
    }

    public async Task<CotizacionVenta> CrearCotizacionAsync(CotizacionVenta cotizacion, CancellationToken ct = default)
    {
        // Inserts the quote and its lines in one save and fills in their generated keys.
        _context.CotizacionesVenta.Add(cotizacion);
        await _context.SaveChangesAsync(ct);
        return cotizacion;
    }

    public async Task ActualizarCotizacionAsync(CotizacionVenta cotizacion, CancellationToken ct = default)
    {
        _context.CotizacionesVenta.Update(cotizacion);
        await _context.SaveChangesAsync(ct);
    }

    public async Task<DevolucionVenta> CrearDevolucionAsync(DevolucionVenta devolucion, CancellationToken ct = default)
    {
        // Inserts the return and any lines in its graph in one save. No other table is changed
        // here.
        _context.DevolucionesVenta.Add(devolucion);
        await _context.SaveChangesAsync(ct);
        return devolucion;
    }

    public async Task<List<VerVentasDetalleProductoDTO>> ObtenerDetalleProductosAsync(long idVenta, CancellationToken ct = default)
    {
        // Projected in SQL, ordered by line id, which is the insertion order under autoincrement.
        // The stored Cantidad is exposed as CantidadUnidadesBase.
        return await _context.DetallesVenta.AsNoTracking()
            .Where(d => d.IdVenta == idVenta)
            .OrderBy(d => d.IdDetalleVenta)
            .Select(d => new VerVentasDetalleProductoDTO
            {
                IdDetalleVenta = d.IdDetalleVenta,
                EsServicio = d.EsServicio,
                Descripcion = d.DescripcionSnapshot,
                IdProducto = d.IdProducto,
                IdPresentacion = d.IdPresentacion,
                CantidadPresentacion = d.CantidadPresentacion,
                CantidadUnidadesBase = d.Cantidad,
                PrecioUnitario = d.PrecioUnitarioSnapshot,
                PorcentajeDescuento = d.PorcentajeDescuento,
                Subtotal = d.Subtotal,
                CostoUnitarioEstimado = d.CostoUnitarioEstimado
            })
            .ToListAsync(ct);
    }

    public async Task<List<VerVentasDetalleCobroDTO>> ObtenerCobrosVentaAsync(long idVenta, CancellationToken ct = default)
    {
        // Payments come back in the order they were recorded, with amounts in their own currency
        // and in base.
        return await _context.PagosVenta.AsNoTracking()
            .Where(p => p.IdVenta == idVenta)
            .OrderBy(p => p.IdPagoVenta)
            .Select(p => new VerVentasDetalleCobroDTO
            {
                IdPagoVenta = p.IdPagoVenta,
                IdMovimientoFinanzasRef = p.IdMovimientoFinanzasRef,
                FormaPago = p.FormaPago,
                Moneda = p.Moneda,
                Monto = p.Monto,
                TasaCambio = p.TasaCambio,
                MontoBase = p.MontoBase,
                MontoRecibido = p.MontoRecibido,
                MontoVuelto = p.MontoVuelto,
                MonedaVuelto = p.MonedaVuelto,
                NumeroOperacion = p.NumeroOperacion,
                FechaPago = p.FechaPago
            })
            .ToListAsync(ct);
    }

    public async Task<List<VerVentasDetalleDevolucionDTO>> ObtenerDevolucionesVentaAsync(long idVenta, CancellationToken ct = default)
    {
        // Lists a sale's returns oldest first, without their lines.
        return await _context.DevolucionesVenta.AsNoTracking()
            .Where(d => d.IdVenta == idVenta)
            .OrderBy(d => d.IdDevolucion)
            .Select(d => new VerVentasDetalleDevolucionDTO
            {
                IdDevolucion = d.IdDevolucion,
                NumeroNotaCredito = d.NumeroNotaCredito,
                FechaDevolucion = d.FechaDevolucion,
                Motivo = d.Motivo,
                MontoTotalReversado = d.MontoTotalReversado,
                IdMovimientoFinanzas = d.IdMovimientoFinanzas
            })
            .ToListAsync(ct);
    }

    /// <summary>
    /// Saves whatever the context is tracking at that moment, such as a sale loaded by
    /// ObtenerVentaPorIdAsync and then changed in place.
    /// </summary>
    public Task GuardarCambiosAsync(CancellationToken ct = default)
        => _context.SaveChangesAsync(ct);
}
