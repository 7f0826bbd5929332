using Microsoft.EntityFrameworkCore;
using OBBETIX.StoreLogic.Data;
using ZenvaRa.Compras.Data;
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;
using ZenvaRa.Compras.Shared.Ports;

namespace OBBETIX.Desktop.Services.Compras;

/// <summary>
/// Adaptador de <see cref="IComprasRepository"/>: facturas, ordenes y devoluciones del modulo
/// Compras en sus propias tablas (ComprasDbContext, misma ObbetixLocal.db); los nombres de
/// proveedores y productos se leen del store de OBBETIX.
/// </summary>
public class StoreComprasRepository : IComprasRepository
{
    private readonly ComprasDbContext _db;
    private readonly StoreDbContext _store;

    public StoreComprasRepository(ComprasDbContext db, StoreDbContext store)
    {
        _db = db;
        _store = store;
    }

    // --- COMPRAS / FACTURAS RECIBIDAS ---
    public async Task<ResultadoPaginadoComprasDTO> BuscarComprasAsync(FiltroComprasDTO filtro, CancellationToken ct = default)
    {
        var query = _db.Compras.AsNoTracking()
            .Include(c => c.Pagos)
            .Where(c => c.IdEmpresa == filtro.IdEmpresa);

        if (filtro.TipoCompra.HasValue) query = query.Where(c => c.TipoCompra == filtro.TipoCompra.Value);
        if (filtro.IdProveedor.HasValue) query = query.Where(c => c.IdProveedor == filtro.IdProveedor.Value);
        if (!string.IsNullOrWhiteSpace(filtro.DocumentoTipo)) query = query.Where(c => c.TipoDocumento == filtro.DocumentoTipo);
        if (filtro.FechaInicio.HasValue) query = query.Where(c => c.FechaEmision >= filtro.FechaInicio.Value.Date);
        if (filtro.FechaFin.HasValue) query = query.Where(c => c.FechaEmision < filtro.FechaFin.Value.Date.AddDays(1));
        if (filtro.EstadoOrden.HasValue) query = query.Where(c => c.EstadoOrden == filtro.EstadoOrden.Value);
        if (!string.IsNullOrWhiteSpace(filtro.BusquedaTexto))
        {
            var texto = filtro.BusquedaTexto.Trim();
            query = query.Where(c => c.NumeroCompra.Contains(texto) || c.NumeroFacturaProveedor.Contains(texto));
        }

        // Pagado y pendiente se calculan desde los pagos, asi que los filtros de saldo van en memoria.
        var compras = await query.ToListAsync(ct);
        IEnumerable<Compra> filtradas = compras;
        if (filtro.EstadoPago.HasValue) filtradas = filtradas.Where(c => c.EstadoPago == filtro.EstadoPago.Value);
        if (filtro.SoloConSaldoPendiente) filtradas = filtradas.Where(c => c.MontoPendiente > 0m);
        if (filtro.SoloPagadas) filtradas = filtradas.Where(c => c.MontoPendiente <= 0m);

        filtradas = filtro.OrdenarPor switch
        {
            "Total" => filtro.OrdenDescendente ? filtradas.OrderByDescending(c => c.GranTotalLanded) : filtradas.OrderBy(c => c.GranTotalLanded),
            "Numero" => filtro.OrdenDescendente ? filtradas.OrderByDescending(c => c.NumeroCompra) : filtradas.OrderBy(c => c.NumeroCompra),
            _ => filtro.OrdenDescendente ? filtradas.OrderByDescending(c => c.FechaEmision) : filtradas.OrderBy(c => c.FechaEmision)
        };
        var lista = filtradas.ToList();

        var proveedores = await _store.Proveedores.AsNoTracking()
            .ToDictionaryAsync(p => (long)p.IdProveedor, p => p.RazonSocial, ct);

        var pagina = Math.Max(1, filtro.Pagina);
        var tamano = filtro.RegistrosPorPagina > 0 ? filtro.RegistrosPorPagina : 25;

        return new ResultadoPaginadoComprasDTO
        {
            PaginaActual = pagina,
            RegistrosPorPagina = tamano,
            Items = lista.Skip((pagina - 1) * tamano).Take(tamano).Select(c => new CompraItemDTO
            {
                IdCompra = c.IdCompra,
                NumeroCompra = c.NumeroCompra,
                NumeroFacturaProveedor = c.NumeroFacturaProveedor,
                TipoCompra = c.TipoCompra,
                IdProveedor = c.IdProveedor,
                ProveedorNombre = proveedores.GetValueOrDefault(c.IdProveedor) ?? $"Proveedor #{c.IdProveedor}",
                FechaEmision = c.FechaEmision,
                FechaRecepcion = c.FechaRecepcion,
                FechaVencimiento = c.FechaVencimiento,
                MonedaCodigo = c.MonedaCodigo,
                TasaCambio = c.TasaCambio,
                MontoTotalFactura = c.MontoTotalFactura,
                TotalCostosAdicionales = c.TotalCostosAdicionales,
                GranTotalLanded = c.GranTotalLanded,
                MontoPagado = c.MontoPagado,
                MontoPendiente = c.MontoPendiente,
                EstadoPago = c.EstadoPago,
                EstadoOrden = c.EstadoOrden,
                EmpresaTransporte = c.EmpresaTransporte,
                NumeroGuiaTracking = c.NumeroGuiaTracking
            }).ToList(),
            Totales = new VerComprasTotalesDTO
            {
                TotalFacturado = lista.Sum(c => c.MontoTotalFactura),
                TotalCostosAdicionales = lista.Sum(c => c.TotalCostosAdicionales),
                TotalLanded = lista.Sum(c => c.GranTotalLanded),
                TotalPagado = lista.Sum(c => c.MontoPagado),
                TotalPendiente = lista.Sum(c => c.MontoPendiente),
                TotalRegistros = lista.Count
            }
        };
    }

    public Task<Compra?> ObtenerCompraPorIdAsync(long idCompra, CancellationToken ct = default) =>
        _db.Compras
            .Include(c => c.Detalles)
            .Include(c => c.CostosAdicionales)
            .Include(c => c.Pagos)
            .Include(c => c.Devoluciones)
            .FirstOrDefaultAsync(c => c.IdCompra == idCompra, ct);

    public async Task<Compra> CrearCompraAsync(Compra compra, CancellationToken ct = default)
    {
        _db.Compras.Add(compra);
        await _db.SaveChangesAsync(ct);
        return compra;
    }

    public Task ActualizarCompraAsync(Compra compra, CancellationToken ct = default)
    {
        // Una compra leida sin seguimiento se adjunta; los pagos nuevos (Id 0) entran como altas.
        if (_db.Entry(compra).State == EntityState.Detached) _db.Compras.Update(compra);
        return _db.SaveChangesAsync(ct);
    }

    // --- ÓRDENES DE COMPRA PRELIMINARES ---
    public Task<List<OrdenCompra>> ObtenerOrdenesAsync(long idEmpresa, CancellationToken ct = default) =>
        _db.OrdenesCompra.Include(o => o.Detalles)
            .Where(o => o.IdEmpresa == idEmpresa)
            .OrderByDescending(o => o.FechaEmision)
            .ToListAsync(ct);

    public Task<OrdenCompra?> ObtenerOrdenPorIdAsync(long idOrden, CancellationToken ct = default) =>
        _db.OrdenesCompra.Include(o => o.Detalles).FirstOrDefaultAsync(o => o.IdOrdenCompra == idOrden, ct);

    public async Task<OrdenCompra> CrearOrdenAsync(OrdenCompra orden, CancellationToken ct = default)
    {
        _db.OrdenesCompra.Add(orden);
        await _db.SaveChangesAsync(ct);
        return orden;
    }

    public Task ActualizarOrdenAsync(OrdenCompra orden, CancellationToken ct = default)
    {
        if (_db.Entry(orden).State == EntityState.Detached) _db.OrdenesCompra.Update(orden);
        return _db.SaveChangesAsync(ct);
    }

    // --- DEVOLUCIONES DE COMPRAS ---
    public async Task<DevolucionCompra> CrearDevolucionAsync(DevolucionCompra devolucion, CancellationToken ct = default)
    {
        _db.DevolucionesCompra.Add(devolucion);
        await _db.SaveChangesAsync(ct);
        return devolucion;
    }

    // --- LECTURAS (READ-ONLY) PARA LA VISTA / MODAL ---
    public async Task<List<VerComprasDetalleProductoDTO>> ObtenerDetalleProductosAsync(long idCompra, CancellationToken ct = default)
    {
        var detalles = await _db.Set<DetalleCompra>().AsNoTracking()
            .Where(d => d.IdCompra == idCompra)
            .OrderBy(d => d.IdDetalleCompra)
            .ToListAsync(ct);

        var idsProducto = detalles.Where(d => d.IdProducto.HasValue).Select(d => d.IdProducto!.Value).Distinct().ToList();
        var productos = await _store.Productos.AsNoTracking()
            .Include(p => p.Presentaciones)
            .Where(p => idsProducto.Contains(p.IdProducto))
            .ToDictionaryAsync(p => p.IdProducto, ct);

        return detalles.Select(d =>
        {
            var producto = d.IdProducto.HasValue ? productos.GetValueOrDefault(d.IdProducto.Value) : null;
            var presentacion = producto?.Presentaciones.FirstOrDefault(p => p.IdPresentacion == d.IdPresentacion);
            return new VerComprasDetalleProductoDTO
            {
                IdDetalleCompra = d.IdDetalleCompra,
                IdProducto = d.IdProducto,
                IdPresentacion = d.IdPresentacion,
                CodigoProducto = producto?.Codigo ?? string.Empty,
                ProductoNombre = producto?.NombreProducto ?? d.DescripcionItem,
                PresentacionDescripcion = presentacion?.Descripcion ?? string.Empty,
                CantidadPresentacion = d.CantidadPresentacion,
                UnidadesPorPresentacion = presentacion?.Unidades > 0 ? presentacion.Unidades : 1,
                CantidadUnidadesBase = d.Cantidad,
                CostoUnitarioFactura = d.CostoUnitarioFactura,
                Subtotal = d.Subtotal,
                Cbm = d.Cbm,
                PesoKg = d.PesoKg,
                CostoProrrateado = d.CostoProrrateado,
                CostoUnitarioRealLanded = d.CostoUnitarioRealLanded
            };
        }).ToList();
    }

    public Task<List<VerComprasDetalleCostoDTO>> ObtenerCostosCompraAsync(long idCompra, CancellationToken ct = default) =>
        _db.CostosAdicionalesCompra.AsNoTracking()
            .Where(c => c.IdCompra == idCompra)
            .OrderBy(c => c.IdCosto)
            .Select(c => new VerComprasDetalleCostoDTO
            {
                IdCosto = c.IdCosto,
                Concepto = c.Concepto,
                Monto = c.Monto,
                CategoriaCosto = c.CategoriaCosto,
                MetodoProrrateo = c.MetodoProrrateo,
                IdMovimientoFinanzasRef = c.IdMovimientoFinanzasRef
            })
            .ToListAsync(ct);

    public Task<List<VerComprasDetallePagoDTO>> ObtenerPagosCompraAsync(long idCompra, CancellationToken ct = default) =>
        _db.PagosCompra.AsNoTracking()
            .Where(p => p.IdCompra == idCompra)
            .OrderBy(p => p.FechaPago)
            .Select(p => new VerComprasDetallePagoDTO
            {
                IdPagoCompra = p.IdPagoCompra,
                IdMovimientoFinanzasRef = p.IdMovimientoFinanzasRef,
                FormaPago = p.FormaPago,
                Moneda = p.Moneda,
                Monto = p.Monto,
                TasaCambio = p.TasaCambio,
                MontoBase = p.MontoBase,
                ReferenciaOperacion = p.ReferenciaOperacion,
                FechaPago = p.FechaPago,
                MontoRetencionFiscal = p.MontoRetencionFiscal
            })
            .ToListAsync(ct);

    public Task<List<VerComprasDetalleDevolucionDTO>> ObtenerDevolucionesCompraAsync(long idCompra, CancellationToken ct = default) =>
        _db.DevolucionesCompra.AsNoTracking()
            .Where(d => d.IdCompra == idCompra)
            .OrderBy(d => d.FechaDevolucion)
            .Select(d => new VerComprasDetalleDevolucionDTO
            {
                IdDevolucion = d.IdDevolucion,
                NumeroNotaCreditoProveedor = d.NumeroNotaCreditoProveedor,
                FechaDevolucion = d.FechaDevolucion,
                Motivo = d.Motivo,
                MontoTotalReversado = d.MontoTotalReversado,
                IdMovimientoFinanzas = d.IdMovimientoFinanzas
            })
            .ToListAsync(ct);

    // --- TRX GLOBAL ---
    public Task GuardarCambiosAsync(CancellationToken ct = default) => _db.SaveChangesAsync(ct);
}
