/*
 * Keeps the commercial records in the local database: clients, sales, extra discounts, due-date
 * extensions, document types and sales quotations. Every write goes through the private
 * SaveChangesAsync, which checks the license state before saving. Creating a sale works out its
 * payment state, saves it to get its id, then adds its lines and lowers product stock. Annulling a
 * sale asks the finance gateway and the cash repository whether the sale may still be undone, then
 * restores stock and asks finance to reverse the sale's movements before saving. Deletes of sales,
 * document types and quotations, and deletes of clients that have sales, only set a state field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Inventario;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;

namespace OBBETIX.Desktop.Services.Comercial;

/// <summary>
/// Implementación local (SQLite) de IComercialCrudService mediante StoreDbContext.
/// </summary>
public class ComercialCrudService : IComercialCrudService
{
    /// <summary>
    /// Queries here without AsNoTracking return entities tracked by this context, so any later
    /// SaveChangesAsync also saves changes made to them.
    /// </summary>
    private readonly StoreDbContext _dbContext;
    private readonly ZenvaRa.Licensing.Servicios.ILicenciaStateService _licenciaState;
    private readonly OBBETIX.StoreLogic.Services.Finanzas.IFinanzasModuleGateway _finanzas;
    private readonly ZenvaRa.Caja.Shared.Ports.ICajaRepository _cajaRepository;

    public ComercialCrudService(
        StoreDbContext dbContext,
        ZenvaRa.Licensing.Servicios.ILicenciaStateService licenciaState,
        OBBETIX.StoreLogic.Services.Finanzas.IFinanzasModuleGateway finanzas,
        ZenvaRa.Caja.Shared.Ports.ICajaRepository cajaRepository)
    {
        _dbContext = dbContext;
        _licenciaState = licenciaState;
        _finanzas = finanzas;
        _cajaRepository = cajaRepository;
    }

    /// <summary>
    /// Every write path in the class ends here, so the license check runs before each save, and
    /// whatever EnsureWritable raises stops that save.
    /// </summary>
    private async Task SaveChangesAsync()
    {
        _licenciaState.EnsureWritable();
        await _dbContext.SaveChangesAsync();
    }

    // ==========================================
    // CLIENTES (COMERCIAL)
    // ==========================================
    public async Task<List<Cliente>> GetClientesAsync()
    {
        // The list is detached through AsNoTracking. Edits to these objects are saved only by
        // passing them back through UpsertClienteAsync.
        return await _dbContext.Clientes.AsNoTracking().OrderBy(c => c.NombreCompleto).ToListAsync();
    }

    public async Task<Cliente?> GetClienteByIdAsync(int idCliente)
    {
        // The result is tracked, unlike GetClientesAsync.
        return await _dbContext.Clientes.FirstOrDefaultAsync(c => c.IdCliente == idCliente);
    }

    /// <summary>
    /// An IdCliente of 0 means a new client. Any other id updates the stored row field by field.
    /// FechaRegistro is set only on insert and is not copied on update, so the first registration
    /// date stays.
    /// </summary>
    public async Task UpsertClienteAsync(Cliente cliente)
    {
        if (cliente.IdCliente == 0)
        {
            cliente.FechaRegistro = DateTime.Now;
            _dbContext.Clientes.Add(cliente);
        }
        else
        {
            var existing = await _dbContext.Clientes.FirstOrDefaultAsync(c => c.IdCliente == cliente.IdCliente);
            if (existing != null)
            {
                existing.Documento = cliente.Documento;
                existing.NombreCompleto = cliente.NombreCompleto;
                existing.Telefono = cliente.Telefono;
                existing.Correo = cliente.Correo;
                existing.Direccion = cliente.Direccion;
                existing.Estado = cliente.Estado;
            }
            else
            {
                // An unknown non-zero id returns without saving anything.
                return;
            }
        }
        await SaveChangesAsync();
    }

    public async Task<bool> DeleteClienteAsync(int idCliente)
    {
        var cliente = await _dbContext.Clientes.FirstOrDefaultAsync(c => c.IdCliente == idCliente);
        if (cliente == null) return false;

        // Any sale counts here, whatever its Estado, so a client whose only sale is ANULADA is
        // still only deactivated.
        var hasVentasActivas = await _dbContext.Ventas.AnyAsync(v => v.IdCliente == idCliente);
        if (hasVentasActivas)
        {
            cliente.Estado = false;
        }
        else
        {
            _dbContext.Clientes.Remove(cliente);
        }

        // Returns true both for a real removal and for a deactivation, so callers cannot tell
        // which one happened.
        await SaveChangesAsync();
        return true;
    }

    // ==========================================
    // VENTAS (COMERCIAL)
    // ==========================================
    public async Task<List<Venta>> GetVentasAsync()
    {
        // Detalles is included twice so both Producto and Presentacion load for each line. Newest
        // sales come first.
        return await _dbContext.Ventas
            .AsNoTracking()
            .Include(v => v.Cliente)
            .Include(v => v.Usuario)
            .Include(v => v.Detalles).ThenInclude(d => d.Producto)
            .Include(v => v.Detalles).ThenInclude(d => d.Presentacion)
            .OrderByDescending(v => v.FechaVenta)
            .ToListAsync();
    }

    public async Task<Venta?> GetVentaByIdAsync(int idVenta)
    {
        return await _dbContext.Ventas
            .Include(v => v.Cliente)
            .Include(v => v.Usuario)
            .Include(v => v.Detalles).ThenInclude(d => d.Producto)
            .Include(v => v.Detalles).ThenInclude(d => d.Presentacion)
            .FirstOrDefaultAsync(v => v.IdVenta == idVenta);
    }

    /// <summary>
    /// Fills in the payment fields, checks that credit sales have a client, then writes the sale,
    /// its lines and the stock changes, inside its own transaction unless the caller already has
    /// one open. Returns the new IdVenta.
    /// </summary>
    public async Task<int> CrearVentaAsync(Venta venta, List<DetalleVenta> detalles)
    {
        // 1. Resolución automática del estado de pago y normalización financiera:
        if (venta.MontoPagado >= venta.TotalFinal && venta.TotalFinal > 0)
        {
            // Overpayment is capped. For example, TotalFinal 100 and MontoPagado 120 become paid
            // 100, pending 0, PAGADO.
            venta.MontoPagado = venta.TotalFinal;
            venta.MontoPendiente = 0m;
            venta.EstadoPago = "PAGADO";
        }
        else if (venta.MontoPagado > 0)
        {
            // For example, TotalFinal 100 and MontoPagado 30 give MontoPendiente 70 and PARCIAL. A
            // zero total can never reach PAGADO: with something paid it lands here, and with
            // nothing paid it falls to PENDIENTE.
            venta.MontoPendiente = Math.Max(0m, venta.TotalFinal - venta.MontoPagado);
            venta.EstadoPago = "PARCIAL";
        }
        else
        {
            venta.MontoPagado = 0m;
            venta.MontoPendiente = venta.TotalFinal;
            venta.EstadoPago = "PENDIENTE";
        }

        // 2. Trazabilidad: Las ventas pendientes o parciales deben estar vinculadas a un cliente registrado
        if ((venta.EstadoPago == "PENDIENTE" || venta.EstadoPago == "PARCIAL" || venta.MontoPendiente > 0m) && venta.IdCliente == null)
        {
            // Thrown before anything is added to the context, so a rejected sale leaves the
            // database unchanged.
            throw new InvalidOperationException("Las ventas a crédito o con saldo pendiente requieren un cliente registrado. Asigne un cliente antes de confirmar la venta.");
        }

        venta.FechaRegistro = DateTime.Now;
        venta.Estado = "COMPLETADA";
        
        // If the caller already has a transaction open, this method joins it and leaves commit or
        // rollback to the caller. Otherwise its own transaction is disposed by await using, which
        // rolls it back when an exception skips the commit.
        await using var transaccion = _dbContext.Database.CurrentTransaction == null
            ? await _dbContext.Database.BeginTransactionAsync()
            : null;
        _dbContext.Ventas.Add(venta);
        // This first save is needed so the database assigns venta.IdVenta before the detail lines
        // reference it.
        await SaveChangesAsync();

        foreach (var detalle in detalles)
        {
            detalle.IdVenta = venta.IdVenta;
            _dbContext.DetallesVenta.Add(detalle);

            // Two lines for the same product get the same tracked instance back, so their
            // quantities add up. For example, lines of 3 and 2 lower stock by 5. A missing product
            // still gets its line, but no stock change.
            var producto = await _dbContext.Productos.FirstOrDefaultAsync(p => p.IdProducto == detalle.IdProducto);
            if (producto != null)
            {
                producto.StockActual -= detalle.Cantidad;
            }
        }

        // Lines and stock decrements are saved together in this second save.
        await SaveChangesAsync();
        // Commits only a transaction this method opened itself.
        if (transaccion != null) await transaccion.CommitAsync();
        return venta.IdVenta;
    }

    /// <summary>
    /// Returns false when the sale is missing or already ANULADA. Throws when a rule forbids the
    /// annulment, and in that case nothing is changed.
    /// </summary>
    public async Task<bool> AnularVentaAsync(int idVenta)
    {
        var venta = await _dbContext.Ventas.Include(v => v.Detalles).FirstOrDefaultAsync(v => v.IdVenta == idVenta);
        if (venta == null || venta.Estado == "ANULADA") return false;

        // 1. Barrera de Integridad e Inmutabilidad: Días anteriores no pueden modificarse ni anularse
        if (venta.FechaVenta.Date < DateTime.Today)
        {
            // Only sales dated today can be annulled.
            throw new InvalidOperationException($"No se puede anular una venta de una fecha anterior ({venta.FechaVenta:dd/MM/yyyy}). Los registros contables de días pasados son inmutables.");
        }

        // 2. Protección de la Sesión de Caja:
        var movimientos = await _finanzas.ObtenerPorOrigenesAsync(ZenvaRa.Finanzas.Shared.Enums.ModuloOrigen.VENTA, idVenta);
        // Only finance movements whose Estado is true are checked. Movements that are already
        // inactive never block the annulment.
        var cobrosActivos = movimientos.Where(m => m.Estado).ToList();

        foreach (var cobro in cobrosActivos)
        {
            // Each active payment must also be from today, even when the sale itself is.
            if (cobro.Fecha.Date < DateTime.Today)
            {
                throw new InvalidOperationException($"No se puede anular la venta porque posee cobros registrados en una fecha anterior ({cobro.Fecha:dd/MM/yyyy}).");
            }

            if (cobro.IdSesion.HasValue)
            {
                var sesionPago = await _cajaRepository.ObtenerSesionAsync(cobro.IdSesion.Value);
                // A session id that returns no session does not block the annulment. Only a
                // session found in state Cerrada does.
                if (sesionPago != null && sesionPago.Estado == ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Cerrada)
                {
                    // D6 pads the session id, so session 42 shows as #000042.
                    throw new InvalidOperationException($"No se puede anular la venta porque su pago pertenece al Turno de Caja #{sesionPago.IdSesion:D6}, que ya fue CERRADO y arqueado.");
                }
            }
        }

        // This is only marked on the tracked entity. Nothing of it is saved until the single save
        // at the end, after the finance reversal.
        venta.Estado = "ANULADA";

        // 3. Devolución automática y reversión limpia de stock
        foreach (var detalle in venta.Detalles)
        {
            // Detalles were loaded by the Include on the initial query. Each line adds its
            // quantity back, mirroring the decrement made in CrearVentaAsync.
            var producto = await _dbContext.Productos.FirstOrDefaultAsync(p => p.IdProducto == detalle.IdProducto);
            if (producto != null)
            {
                producto.StockActual += detalle.Cantidad;
            }
        }

        // 4. Reverso contable automático:
        await _finanzas.AnularPorOrigenAsync(ZenvaRa.Finanzas.Shared.Enums.ModuloOrigen.VENTA, idVenta);

        // The state change and the stock restorations are saved together.
        await SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Genera una serie y correlativo dinámico robusto basado en el tipo de comprobante:
    /// FAC-000001, BOL-000001, TK-000001, REM-000001.
    /// </summary>
    public async Task<string> GenerarConsecutivoComprobanteAsync(string tipoDocumento)
    {
        // A null or blank type becomes empty and falls through to DOC. ToUpper is culture-based,
        // so "remisión" becomes "REMISIÓN" and matches the accented case.
        string tipo = (tipoDocumento ?? string.Empty).Trim().ToUpper();
        
        string prefijo = tipo switch
        {
            "FACTURA" => "FAC",
            "BOLETA" => "BOL",
            "TICKET" => "TK",
            "REMISIÓN" or "REMISION" => "REM",
            "NOTA DE VENTA" => "NV",
            "NOTA DE CRÉDITO" or "NOTA DE CREDITO" => "NC",
            _ => tipo.Length >= 3 ? tipo.Substring(0, 3) : tipo.Length > 0 ? tipo : "DOC"
        };

        // The counter is the count of all sales plus one, whatever their type, so the number is
        // shared across prefixes. With 41 sales, FACTURA gives FAC-000042 and BOLETA gives
        // BOL-000042.
        int count = await _dbContext.Ventas.CountAsync() + 1;
        return $"{prefijo}-{count:D6}";
    }

    public async Task<List<Venta>> GetVentasCreditoPendientesAsync()
    {
        // Lists unpaid and partly paid sales, with the earliest due date first.
        return await _dbContext.Ventas
            .AsNoTracking()
            .Include(v => v.Cliente)
            .Include(v => v.Usuario)
            .Where(v => v.EstadoPago == "PENDIENTE" || v.EstadoPago == "PARCIAL")
            .OrderBy(v => v.FechaVencimiento)
            .ToListAsync();
    }

    /// <summary>
    /// Sets the payment fields from the finance movements rather than from the values stored on the
    /// sale. An unknown id does nothing.
    /// </summary>
    public async Task RecalcularEstadoPagoVentaAsync(int idVenta)
    {
        var venta = await _dbContext.Ventas.FirstOrDefaultAsync(v => v.IdVenta == idVenta);
        if (venta == null) return;

        var cobros = await _finanzas.ObtenerPorOrigenesAsync(ZenvaRa.Finanzas.Shared.Enums.ModuloOrigen.VENTA, idVenta);
        // Only active INGRESO movements count. For example, active incomes of 40 and 60 on a total
        // of 100 give paid 100, pending 0, PAGADO.
        decimal totalPagado = cobros.Where(c => c.Estado && c.TipoMovimiento == TipoMovimientoFinanciero.INGRESO)
                                    .Sum(c => c.MontoTotal);

        // Unlike CrearVentaAsync, the paid amount is not capped. Receipts of 120 on a total of 100
        // store MontoPagado 120 and MontoPendiente 0.
        venta.MontoPagado = totalPagado;
        venta.MontoPendiente = Math.Max(0m, venta.TotalFinal - totalPagado);
        // Any pending amount at or below zero counts as PAGADO, so a zero-total sale becomes
        // PAGADO here, while CrearVentaAsync would mark it PENDIENTE.
        venta.EstadoPago = venta.MontoPendiente <= 0m ? "PAGADO" : (venta.MontoPagado > 0m ? "PARCIAL" : "PENDIENTE");

        await SaveChangesAsync();
    }

    // ==========================================
    // DESCUENTOS ADICIONALES (COMERCIAL)
    // ==========================================
    public async Task<DescuentoAdicional?> GetDescuentoVentaAsync(int idVenta)
    {
        // Returns the first active discount whose origin is the string "VENTA" for this sale, or
        // null when there is none.
        return await _dbContext.DescuentosAdicionales
            .Where(d => d.ModuloOrigen == "VENTA" && d.ReferenciaId == idVenta && d.Estado)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// An IdDescuento of 0 inserts the discount. Otherwise the stored row gets the new values and
    /// Estado true, which reactivates a reverted discount. An unknown id returns without saving.
    /// </summary>
    public async Task AplicarDescuentoVentaAsync(DescuentoAdicional descuento)
    {
        if (descuento.IdDescuento == 0)
        {
            _dbContext.DescuentosAdicionales.Add(descuento);
        }
        else
        {
            var existing = await _dbContext.DescuentosAdicionales.FirstOrDefaultAsync(d => d.IdDescuento == descuento.IdDescuento);
            if (existing != null)
            {
                existing.TipoDescuento = descuento.TipoDescuento;
                existing.ValorAplicado = descuento.ValorAplicado;
                existing.MontoDescontado = descuento.MontoDescontado;
                existing.MontoBase = descuento.MontoBase;
                existing.Estado = true;
            }
            else return;
        }
        await SaveChangesAsync();
    }

    public async Task RevertirDescuentoVentaAsync(int idDescuento)
    {
        var descuento = await _dbContext.DescuentosAdicionales.FirstOrDefaultAsync(d => d.IdDescuento == idDescuento);
        if (descuento == null) return;
        // Reverting only clears Estado, so GetDescuentoVentaAsync stops returning it while the row
        // stays.
        descuento.Estado = false;
        await SaveChangesAsync();
    }

    // ==========================================
    // PRÓRROGAS DE VENCIMIENTO (COMERCIAL)
    // ==========================================
    public async Task<List<Prorroga>> GetProrrogasVentaAsync(int idVenta)
    {
        // Extensions for the sale, latest FechaFinal first.
        return await _dbContext.Prórrogas
            .AsNoTracking()
            .Where(p => p.ModuloOrigen == "VENTA" && p.ReferenciaId == idVenta)
            .OrderByDescending(p => p.FechaFinal)
            .ToListAsync();
    }

    public async Task AplicarProrrogaVentaAsync(Prorroga prorroga)
    {
        // The extension row is added even when no sale matches, including when ModuloOrigen is not
        // "VENTA". It is still saved in that case.
        _dbContext.Prórrogas.Add(prorroga);
        var venta = await _dbContext.Ventas.FirstOrDefaultAsync(v => v.IdVenta == prorroga.ReferenciaId && prorroga.ModuloOrigen == "VENTA");
        if (venta != null)
        {
            // The DateOnly becomes midnight of that day, which is then the sale's new due date.
            venta.FechaVencimiento = prorroga.FechaFinal.ToDateTime(TimeOnly.MinValue);
        }
        await SaveChangesAsync();
    }

    // ==========================================
    // TIPOS DE DOCUMENTO (COMERCIAL)
    // ==========================================

    public async Task<List<TipoDocumento>> GetTiposDocumentoAsync()
    {
        // Inactive types are left out of this list, but GetTipoDocumentoByIdAsync still finds
        // them.
        return await _dbContext.TiposDocumento
            .AsNoTracking()
            .Where(t => t.Estado)
            .OrderBy(t => t.Nombre)
            .ToListAsync();
    }

    public async Task<TipoDocumento?> GetTipoDocumentoByIdAsync(int idTipoDocumento)
    {
        return await _dbContext.TiposDocumento
            .FirstOrDefaultAsync(t => t.IdTipoDocumento == idTipoDocumento);
    }

    /// <summary>
    /// Returns the object passed in. After an insert it holds the generated id. After an update it
    /// is the input, not the stored row, and an unknown id still saves with no changes.
    /// </summary>
    public async Task<TipoDocumento> UpsertTipoDocumentoAsync(TipoDocumento tipoDocumento)
    {
        if (tipoDocumento.IdTipoDocumento == 0)
        {
            tipoDocumento.FechaRegistro = DateTime.Now;
            _dbContext.TiposDocumento.Add(tipoDocumento);
        }
        else
        {
            var existing = await _dbContext.TiposDocumento
                .FirstOrDefaultAsync(t => t.IdTipoDocumento == tipoDocumento.IdTipoDocumento);
            if (existing != null)
            {
                existing.Nombre = tipoDocumento.Nombre;
                existing.Descripcion = tipoDocumento.Descripcion;
                existing.Estado = tipoDocumento.Estado;
            }
        }

        await SaveChangesAsync();
        return tipoDocumento;
    }

    public async Task<bool> DeleteTipoDocumentoAsync(int idTipoDocumento)
    {
        var tipoDocumento = await _dbContext.TiposDocumento
            .FirstOrDefaultAsync(t => t.IdTipoDocumento == idTipoDocumento);
        if (tipoDocumento == null) return false;

        // Soft delete: the row stays and is only hidden from GetTiposDocumentoAsync.
        tipoDocumento.Estado = false;

        await SaveChangesAsync();
        return true;
    }

    // ==========================================
    // COTIZACIONES DE VENTA (COMERCIAL)
    // ==========================================

    public async Task<int> GuardarCotizacionVentaAsync(CotizacionVenta cotizacion, List<DetalleCotizacionVenta> detalles)
    {
        // This sets FechaRegistro on the input object every time. On update it is not copied to
        // the stored row.
        cotizacion.FechaRegistro = DateTime.Now;
        if (cotizacion.FechaCotizacion == default)
        {
            cotizacion.FechaCotizacion = DateTime.Now;
        }
        if (string.IsNullOrWhiteSpace(cotizacion.Estado))
        {
            cotizacion.Estado = "PENDIENTE";
        }
        if (string.IsNullOrWhiteSpace(cotizacion.NumeroComprobante))
        {
            // The number is the count of all quotations plus one, so 9 existing quotations give
            // COT-000010. It is only generated when the caller leaves it blank.
            int count = await _dbContext.CotizacionesVenta.CountAsync() + 1;
            cotizacion.NumeroComprobante = $"COT-{count:D6}";
        }

        if (cotizacion.IdCotizacion == 0)
        {
            _dbContext.CotizacionesVenta.Add(cotizacion);
            // This save assigns IdCotizacion, which the detail lines below need.
            await SaveChangesAsync();

            foreach (var detalle in detalles)
            {
                detalle.IdCotizacion = cotizacion.IdCotizacion;
                detalle.FechaRegistro = DateTime.Now;
                _dbContext.DetallesCotizacionVenta.Add(detalle);
            }
        }
        else
        {
            var existing = await _dbContext.CotizacionesVenta
                .Include(c => c.Detalles)
                .FirstOrDefaultAsync(c => c.IdCotizacion == cotizacion.IdCotizacion);
            if (existing != null)
            {
                existing.IdCliente = cotizacion.IdCliente;
                existing.IdUsuario = cotizacion.IdUsuario;
                existing.TipoDocumento = cotizacion.TipoDocumento;
                existing.NumeroComprobante = cotizacion.NumeroComprobante;
                existing.FechaCotizacion = cotizacion.FechaCotizacion;
                existing.Subtotal = cotizacion.Subtotal;
                existing.TotalDescuento = cotizacion.TotalDescuento;
                existing.ImpuestoTotal = cotizacion.ImpuestoTotal;
                existing.TotalFinal = cotizacion.TotalFinal;
                existing.Observaciones = cotizacion.Observaciones;
                existing.Estado = cotizacion.Estado;

                // The old lines are removed and the new list is added, so the saved lines are
                // exactly the ones passed in.
                _dbContext.DetallesCotizacionVenta.RemoveRange(existing.Detalles);
                foreach (var detalle in detalles)
                {
                    detalle.IdCotizacion = existing.IdCotizacion;
                    detalle.FechaRegistro = DateTime.Now;
                    _dbContext.DetallesCotizacionVenta.Add(detalle);
                }
            }
        }

        await SaveChangesAsync();
        // On update this returns the id from the input, even when no stored row matched and
        // nothing changed.
        return cotizacion.IdCotizacion;
    }

    public async Task<List<CotizacionVenta>> GetCotizacionesVentaAsync(
        int? idUsuario = null,
        int? idCliente = null,
        DateTime? fechaInicio = null,
        DateTime? fechaFin = null,
        string estado = "PENDIENTE")
    {
        // The filters below all compose into one query, so each active filter narrows the result.
        var query = _dbContext.CotizacionesVenta
            .AsNoTracking()
            .Include(c => c.Cliente)
            .Include(c => c.Usuario)
            .Include(c => c.Detalles).ThenInclude(d => d.Producto)
            .Include(c => c.Detalles).ThenInclude(d => d.Presentacion)
            .AsQueryable();

        // The default shows only PENDIENTE quotations. Pass null or blank to include every state.
        if (!string.IsNullOrWhiteSpace(estado))
        {
            query = query.Where(c => c.Estado == estado);
        }

        // Ids of zero or less are treated as no filter, the same as null.
        if (idUsuario.HasValue && idUsuario.Value > 0)
        {
            query = query.Where(c => c.IdUsuario == idUsuario.Value);
        }

        if (idCliente.HasValue && idCliente.Value > 0)
        {
            query = query.Where(c => c.IdCliente == idCliente.Value);
        }

        if (fechaInicio.HasValue)
        {
            var inicio = fechaInicio.Value.Date;
            query = query.Where(c => c.FechaCotizacion >= inicio);
        }

        if (fechaFin.HasValue)
        {
            // Makes the end date inclusive up to its last tick, so any time on fechaFin still
            // matches.
            var fin = fechaFin.Value.Date.AddDays(1).AddTicks(-1);
            query = query.Where(c => c.FechaCotizacion <= fin);
        }

        return await query
            .OrderByDescending(c => c.FechaCotizacion)
            .ToListAsync();
    }

    public async Task<CotizacionVenta?> GetCotizacionVentaByIdAsync(int idCotizacion)
    {
        return await _dbContext.CotizacionesVenta
            .Include(c => c.Cliente)
            .Include(c => c.Usuario)
            .Include(c => c.Detalles).ThenInclude(d => d.Producto)
            .Include(c => c.Detalles).ThenInclude(d => d.Presentacion)
            .FirstOrDefaultAsync(c => c.IdCotizacion == idCotizacion);
    }

    /// <summary>
    /// Marks the quotation as COMPLETADO and stores the sale it became, without checking its
    /// current state. Returns false only when it does not exist.
    /// </summary>
    public async Task<bool> CompletarCotizacionVentaAsync(int idCotizacion, int idVenta)
    {
        var cotizacion = await _dbContext.CotizacionesVenta
            .FirstOrDefaultAsync(c => c.IdCotizacion == idCotizacion);
        if (cotizacion == null) return false;

        cotizacion.Estado = "COMPLETADO";
        cotizacion.IdVentaReferencia = idVenta;

        await SaveChangesAsync();
        return true;
    }

    public async Task<bool> AnularCotizacionVentaAsync(int idCotizacion)
    {
        var cotizacion = await _dbContext.CotizacionesVenta
            .FirstOrDefaultAsync(c => c.IdCotizacion == idCotizacion);
        if (cotizacion == null) return false;

        // No state check, so a COMPLETADO quotation can also be set to ANULADO.
        cotizacion.Estado = "ANULADO";
        await SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Devuelve los clientes registrados que poseen al menos una cotización con estado 'PENDIENTE'.
    /// Permite filtrar la búsqueda por Documento o Nombre.
    /// </summary>
    public async Task<List<Cliente>> GetClientesConVentasEnEsperaAsync(string? textoBusqueda = null)
    {
        // 1. Obtener los clientes con cotizaciones pendientes
        var query = _dbContext.CotizacionesVenta
            .Where(c => c.Estado == "PENDIENTE" && c.IdCliente.HasValue && c.Cliente != null)
            .Select(c => c.Cliente!);

        // Distinct leaves each client once, however many pending quotations they have.
        var clientesDistintos = query.Distinct();

        // 2. Filtrar por texto de búsqueda (Documento o Nombre)
        if (!string.IsNullOrWhiteSpace(textoBusqueda))
        {
            // Both sides are lowercased, so the match ignores case. Either Documento or
            // NombreCompleto containing the text is enough.
            var term = textoBusqueda.Trim().ToLower();
            clientesDistintos = clientesDistintos.Where(cl =>
                (cl.Documento != null && cl.Documento.ToLower().Contains(term)) ||
                (cl.NombreCompleto != null && cl.NombreCompleto.ToLower().Contains(term)));
        }

        return await clientesDistintos
            .OrderBy(cl => cl.NombreCompleto)
            .AsNoTracking()
            .ToListAsync();
    }
}
