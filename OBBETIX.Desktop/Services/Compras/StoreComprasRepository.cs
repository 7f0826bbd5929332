/*
 * Maps the purchases module's repository calls onto two EF Core contexts. Reads of invoices,
 * lines, additional costs and payments come from the store side, while orders, returns and
 * CrearCompraAsync write to the module side. Listing loads the filtered store purchases, attaches
 * each one's summed additional costs, maps them to list items and then filters, sorts, pages and
 * totals in memory. Updates run in a fixed order: voiding first and alone, then reception, then
 * each new payment. The two contexts save separately, and GuardarCambiosAsync saves only the
 * module context.
 */
using Microsoft.EntityFrameworkCore;
using OBBETIX.Desktop.Services.Abastecimiento;
using OBBETIX.Desktop.Services.Seguridad;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Services.Abastecimiento;
using ZenvaRa.Compras.Data;
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;
using ZenvaRa.Compras.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Ports;
using ZenvaRa.Licensing.Servicios;
using ZenvaRa.Moneda.Shared.Ports;
using StoreCompra = OBBETIX.StoreLogic.Entities.Abastecimiento.Compra;
using StoreDetallePagoDTO = OBBETIX.StoreLogic.DTOs.Abastecimiento.DetallePagoCompraDTO;
using StorePagoDTO = OBBETIX.StoreLogic.DTOs.Abastecimiento.RegistrarPagoCompraDTO;

namespace OBBETIX.Desktop.Services.Compras;

/// <summary>
/// Adaptador de <see cref="IComprasRepository"/>: las compras son las que OBBETIX registra en su store
/// (StoreDbContext); pagos y recepcion pasan por el <see cref="ICompraService"/> del store, la anulacion por
/// <see cref="IAbastecimientoCrudService"/>.
/// Ordenes y devoluciones van en las tablas del modulo (ComprasDbContext, misma ObbetixLocal.db); las
/// devoluciones llevan el IdCompra del store.
/// </summary>
public class StoreComprasRepository : IComprasRepository
{
    /// <summary>
    /// Module context: orders, returns and CrearCompraAsync go here, and it is the only context
    /// GuardarCambiosAsync saves.
    /// </summary>
    private readonly ComprasDbContext _db;
    /// <summary>
    /// Store context: read for purchases, lines, costs and products; the only write through it is
    /// the stock change in CrearDevolucionAsync.
    /// </summary>
    private readonly StoreDbContext _store;
    private readonly ICompraService _compras;
    private readonly IConversorMoneda _conversor;
    private readonly IFormaPagoRepository _formasPago;
    private readonly IUserSessionService _sesion;
    private readonly IAuthorizationPermissionService _permisos;
    private readonly ILicenciaStateService _licencia;
    private readonly IAbastecimientoCrudService _abastecimiento;

    public StoreComprasRepository(ComprasDbContext db, StoreDbContext store, ICompraService compras, IConversorMoneda conversor,
        IFormaPagoRepository formasPago, IUserSessionService sesion, IAuthorizationPermissionService permisos, ILicenciaStateService licencia,
        IAbastecimientoCrudService abastecimiento)
    {
        _db = db;
        _store = store;
        _compras = compras;
        _conversor = conversor;
        _formasPago = formasPago;
        _sesion = sesion;
        _permisos = permisos;
        _licencia = licencia;
        _abastecimiento = abastecimiento;
    }

    // --- COMPRAS / FACTURAS RECIBIDAS ---
    public async Task<ResultadoPaginadoComprasDTO> BuscarComprasAsync(FiltroComprasDTO filtro, CancellationToken ct = default)
    {
        // No tracking, since rows are only mapped; Proveedor and Usuario are included because
        // MapearItem reads the supplier and user names, falling back when they are null.
        var query = _store.Compras.AsNoTracking()
            .Include(c => c.Proveedor)
            .Include(c => c.Usuario)
            .AsQueryable();

        // Las compras del store son todas de mercancia.
        if (filtro.TipoCompra.HasValue && filtro.TipoCompra != TipoCompra.MERCANCIA) query = query.Where(c => false);
        if (filtro.IdProveedor.HasValue) query = query.Where(c => c.IdProveedor == filtro.IdProveedor.Value);
        if (!string.IsNullOrWhiteSpace(filtro.DocumentoTipo)) query = query.Where(c => c.TipoDocumento == filtro.DocumentoTipo);
        // FechaInicio counts from the start of its day and FechaFin up to the end of its day: a
        // FechaFin of day D at 15:30 becomes FechaRegistro < D+1 00:00, so all of day D is kept.
        if (filtro.FechaInicio.HasValue) query = query.Where(c => c.FechaRegistro >= filtro.FechaInicio.Value.Date);
        if (filtro.FechaFin.HasValue) query = query.Where(c => c.FechaRegistro < filtro.FechaFin.Value.Date.AddDays(1));
        // ANULADA keeps only rows with that text; any other value keeps every non-annulled row,
        // matching MapearItem, which shows each of them as RECIBIDA.
        if (filtro.EstadoOrden.HasValue) query = filtro.EstadoOrden == EstadoFacturaCompra.ANULADA
            ? query.Where(c => c.EstadoOrden == "ANULADA")
            : query.Where(c => c.EstadoOrden != "ANULADA");

        // Store amounts are not converted, so the base currency code labels every item and the
        // totals.
        var moneda = (await _conversor.ObtenerMonedaBaseAsync(ct)).Codigo;
        // Sums additional costs of module COMPRA per ReferenciaId in the database. A purchase with
        // costs 40 and 10 gets 50, and one with none gets 0 through GetValueOrDefault; its landed
        // total is the invoice plus that sum.
        var costos = await _store.CostosAdicionales.AsNoTracking()
            .Where(c => c.ModuloOrigen == "COMPRA")
            .GroupBy(c => c.ReferenciaId)
            .Select(g => new { IdCompra = g.Key, Total = g.Sum(c => c.Monto) })
            .ToDictionaryAsync(x => x.IdCompra, x => x.Total, ct);

        // Numero, estado de pago y saldo salen del mapeo, asi que esos filtros van en memoria.
        IEnumerable<CompraItemDTO> filtradas = (await query.ToListAsync(ct))
            .Select(c => MapearItem(c, costos.GetValueOrDefault(c.IdCompra), moneda));
        // Text search looks at the built number such as OC-000123 and at the supplier's invoice
        // number, ignoring case, so '123' matches OC-000123.
        if (!string.IsNullOrWhiteSpace(filtro.BusquedaTexto))
        {
            var texto = filtro.BusquedaTexto.Trim();
            filtradas = filtradas.Where(c => c.NumeroCompra.Contains(texto, StringComparison.OrdinalIgnoreCase)
                || c.NumeroFacturaProveedor.Contains(texto, StringComparison.OrdinalIgnoreCase));
        }
        // The payment state and pending-balance filters drop annulled purchases; SoloPagadas keeps
        // anything with pending at or below 0 and does not check the order state.
        if (filtro.EstadoPago.HasValue) filtradas = filtradas.Where(c => c.EstadoPago == filtro.EstadoPago.Value && c.EstadoOrden != EstadoFacturaCompra.ANULADA);
        if (filtro.SoloConSaldoPendiente) filtradas = filtradas.Where(c => c.MontoPendiente > 0m && c.EstadoOrden != EstadoFacturaCompra.ANULADA);
        if (filtro.SoloPagadas) filtradas = filtradas.Where(c => c.MontoPendiente <= 0m);

        // Claves de orden de VerComprasTabla.
        Func<CompraItemDTO, object> clave = filtro.OrdenarPor switch
        {
            "Proveedor" => c => c.ProveedorNombre,
            "TotalLanded" => c => c.GranTotalLanded,
            "Pendiente" => c => c.MontoPendiente,
            _ => c => c.FechaEmision
        };
        // Sorting runs on the whole filtered list before paging. An unknown or null OrdenarPor
        // sorts by FechaEmision, and each key branch yields a single comparable type (string,
        // decimal or DateTime), so the object comparer works.
        var lista = (filtro.OrdenDescendente ? filtradas.OrderByDescending(clave) : filtradas.OrderBy(clave)).ToList();

        // Page is at least 1 and a size of 0 or less becomes 25; page 3 at 25 per page skips 50
        // rows and takes the next 25.
        var pagina = Math.Max(1, filtro.Pagina);
        var tamano = filtro.RegistrosPorPagina > 0 ? filtro.RegistrosPorPagina : 25;

        // Totals cover the whole filtered list, not just the returned page, and TotalRegistros is
        // its count.
        return new ResultadoPaginadoComprasDTO
        {
            PaginaActual = pagina,
            RegistrosPorPagina = tamano,
            Items = lista.Skip((pagina - 1) * tamano).Take(tamano).ToList(),
            Totales = new VerComprasTotalesDTO
            {
                TotalFacturado = lista.Sum(c => c.MontoTotalFactura),
                TotalCostosAdicionales = lista.Sum(c => c.TotalCostosAdicionales),
                TotalLanded = lista.Sum(c => c.GranTotalLanded),
                TotalPagado = lista.Sum(c => c.MontoPagado),
                TotalPendiente = lista.Sum(c => c.MontoPendiente),
                MonedaBase = moneda,
                TotalRegistros = lista.Count
            }
        };
    }

    /// <summary>
    /// Montos, estados y saldo como los guarda el CompraService del store: el saldo es la factura
    /// menos lo pagado; los costos adicionales suman al total landed.
    /// </summary>
    private static CompraItemDTO MapearItem(StoreCompra c, decimal costos, string moneda) => new()
    {
        IdCompra = c.IdCompra,
        NumeroCompra = $"OC-{c.IdCompra:D6}",
        NumeroFacturaProveedor = c.NumeroDocumento,
        TipoCompra = TipoCompra.MERCANCIA,
        IdProveedor = c.IdProveedor,
        ProveedorNombre = c.Proveedor?.RazonSocial ?? $"Proveedor #{c.IdProveedor}",
        Origen = string.IsNullOrWhiteSpace(c.PaisOrigen) ? "Nacional" : c.PaisOrigen,
        FechaEmision = c.FechaRegistro,
        FechaRecepcion = c.FechaRecepcion ?? c.FechaRegistro,
        FechaVencimiento = c.FechaVencimiento,
        MonedaCodigo = moneda,
        MonedaBase = moneda,
        TasaCambio = 1m,
        MontoTotalFactura = c.MontoTotalFactura,
        TotalCostosAdicionales = costos,
        GranTotalLanded = c.MontoTotalFactura + costos,
        MontoPagado = c.MontoPagado,
        MontoPendiente = c.MontoPendiente,
        EstadoPago = c.EstadoPago == "Pagado" ? EstadoPagoCompra.PAGADO : c.EstadoPago == "Parcial" ? EstadoPagoCompra.PARCIAL : EstadoPagoCompra.PENDIENTE,
        EstadoOrden = c.EstadoOrden == "ANULADA" ? EstadoFacturaCompra.ANULADA : EstadoFacturaCompra.RECIBIDA,
        EstadoLogistico = c.EstadoOrden,
        UsuarioNombre = c.Usuario?.NombreCompleto ?? string.Empty,
        EmpresaTransporte = c.EmpresaEnvio,
        NumeroGuiaTracking = c.NumeroGuiaSeguimiento
    };

    /// <summary>
    /// La compra del store con sus lineas, sin pagos: los que ComprasService agrega llegan nuevos a
    /// <see cref="ActualizarCompraAsync"/>. FechaRecepcion queda en default mientras no se recibe.
    /// </summary>
    public async Task<Compra?> ObtenerCompraPorIdAsync(long idCompra, CancellationToken ct = default)
    {
        // The product is included only for each line's description; the long id is compared
        // against the store's int key.
        var c = await _store.Compras.AsNoTracking()
            .Include(x => x.Detalles).ThenInclude(d => d.Producto)
            .FirstOrDefaultAsync(x => x.IdCompra == idCompra, ct);
        // An unknown id gives null rather than throwing.
        if (c == null) return null;

        // Line subtotals are recomputed as presentations times invoice price, e.g. 4 × 25.00 =
        // 100.00, and lines keep IdDetalleCompra order; the base currency code is fetched for
        // MonedaCodigo.
        return new Compra
        {
            IdCompra = c.IdCompra,
            NumeroCompra = $"OC-{c.IdCompra:D6}",
            NumeroFacturaProveedor = c.NumeroDocumento,
            TipoDocumento = c.TipoDocumento,
            IdProveedor = c.IdProveedor,
            IdUsuario = c.IdUsuario,
            FechaEmision = c.FechaRegistro,
            FechaRecepcion = c.FechaRecepcion ?? default,
            FechaVencimiento = c.FechaVencimiento,
            MonedaCodigo = (await _conversor.ObtenerMonedaBaseAsync(ct)).Codigo,
            MontoTotalFactura = c.MontoTotalFactura,
            EstadoOrden = c.EstadoOrden == "ANULADA" ? EstadoFacturaCompra.ANULADA : EstadoFacturaCompra.RECIBIDA,
            Detalles = c.Detalles.OrderBy(d => d.IdDetalleCompra).Select(d => new DetalleCompra
            {
                IdDetalleCompra = d.IdDetalleCompra,
                IdCompra = d.IdCompra,
                IdProducto = d.IdProducto,
                IdPresentacion = d.IdPresentacion,
                DescripcionItem = d.Producto?.NombreProducto ?? $"Producto #{d.IdProducto}",
                CantidadPresentacion = d.CantidadPresentacion,
                Cantidad = d.Cantidad,
                CostoUnitarioFactura = d.PrecioCompraFactura,
                Subtotal = d.CantidadPresentacion * d.PrecioCompraFactura,
                CostoProrrateado = d.CostoProrrateado,
                CostoUnitarioRealLanded = d.CostoLandedTotalUnitario
            }).ToList()
        };
    }

    /// <summary>
    /// Adds to the module context and saves at once, so EF Core sets any generated key on the
    /// returned instance; the store's purchases are not touched.
    /// </summary>
    public async Task<Compra> CrearCompraAsync(Compra compra, CancellationToken ct = default)
    {
        _db.Compras.Add(compra);
        await _db.SaveChangesAsync(ct);
        return compra;
    }

    /// <summary>
    /// Lleva al store lo que ComprasService cambio: la anulacion por AbastecimientoCrudService y los
    /// pagos nuevos (Id 0) por el CompraService del store (stock, libro mayor y tesoreria con sus
    /// reglas); una FechaRecepcion puesta a una compra sin recibir la marca RECIBIDA.
    /// </summary>
    public async Task ActualizarCompraAsync(Compra compra, CancellationToken ct = default)
    {
        // Module ids are long while store ids are int. FirstAsync throws when the purchase does
        // not exist, and the current state is read untracked to see what changed.
        var idCompra = (int)compra.IdCompra;
        var actual = await _store.Compras.AsNoTracking().FirstAsync(c => c.IdCompra == idCompra, ct);
        // Voiding acts only on a change from non-annulled to ANULADA. It checks the permission,
        // then that the licence is writable, then voids and returns, so reception or payments sent
        // in the same call are not applied.
        if (compra.EstadoOrden == EstadoFacturaCompra.ANULADA && actual.EstadoOrden != "ANULADA")
        {
            if (!_permisos.HasPermission("Compras.Ordenes.Anular"))
                throw new InvalidOperationException("No tiene permiso para anular compras.");
            _licencia.EnsureWritable();
            await _abastecimiento.AnularCompraAsync(idCompra);
            return;
        }
        // ObtenerCompraPorIdAsync leaves FechaRecepcion at default while the store has none, so a
        // non-default date here against a null in the store triggers the RECIBIDA change; the date
        // value itself is not passed on.
        if (compra.FechaRecepcion != default && actual.FechaRecepcion == null)
            await _compras.CambiarEstadoOrdenAsync(idCompra, "RECIBIDA", ct);

        // Payment methods are loaded once and matched by Nombre for every new payment.
        var formas = await _formasPago.ObtenerTodasAsync(ct);
        // Only payments with IdPagoCompra 0 are sent, and those with a nonzero id are skipped;
        // each one goes as its own call with a single detail line.
        foreach (var pago in compra.Pagos.Where(p => p.IdPagoCompra == 0))
        {
            // Usuario_Id falls back to 1 when no user is signed in; MontoTotal takes the base
            // amount while the detail carries the original amount, currency, rate and operation
            // number.
            await _compras.RegistrarPagoCompraAsync(idCompra, new StorePagoDTO
            {
                Usuario_Id = _sesion.CurrentUser?.IdUsuario ?? 1,
                Descripcion = $"Pago compra {compra.NumeroFacturaProveedor}",
                MontoTotal = pago.MontoBase,
                Detalles =
                {
                    new StoreDetallePagoDTO
                    {
                        // First uses exact, case-sensitive name equality and throws when no method
                        // matches; payments already registered by earlier iterations stay
                        // registered.
                        FormaPago_Id = formas.First(f => f.Nombre == pago.FormaPago).IdFormaPago,
                        Monto = pago.Monto,
                        Moneda = pago.Moneda,
                        TasaCambio = pago.TasaCambio,
                        NumeroOperacion = pago.ReferenciaOperacion
                    }
                }
            }, ct);
        }
    }

    // --- ÓRDENES DE COMPRA PRELIMINARES ---
    public Task<List<OrdenCompra>> ObtenerOrdenesAsync(long idEmpresa, CancellationToken ct = default) =>
        _db.OrdenesCompra.Include(o => o.Detalles)
            .Where(o => o.IdEmpresa == idEmpresa)
            .OrderByDescending(o => o.FechaEmision)
            .ToListAsync(ct);

    /// <summary>
    /// Tracked query, so a later ActualizarOrdenAsync on the same instance saves its changes
    /// without calling Update.
    /// </summary>
    public Task<OrdenCompra?> ObtenerOrdenPorIdAsync(long idOrden, CancellationToken ct = default) =>
        _db.OrdenesCompra.Include(o => o.Detalles).FirstOrDefaultAsync(o => o.IdOrdenCompra == idOrden, ct);

    /// <summary>
    /// Saves immediately; the order and its details go in one SaveChanges.
    /// </summary>
    public async Task<OrdenCompra> CrearOrdenAsync(OrdenCompra orden, CancellationToken ct = default)
    {
        _db.OrdenesCompra.Add(orden);
        await _db.SaveChangesAsync(ct);
        return orden;
    }

    public Task ActualizarOrdenAsync(OrdenCompra orden, CancellationToken ct = default)
    {
        // A detached order, e.g. one built by the caller, is attached with Update, which marks its
        // whole graph; an attached one already has its changes tracked.
        if (_db.Entry(orden).State == EntityState.Detached) _db.OrdenesCompra.Update(orden);
        return _db.SaveChangesAsync(ct);
    }

    // --- DEVOLUCIONES DE COMPRAS ---
    /// <summary>
    /// Guarda la devolucion sobre la compra del store; si la compra ya sumo su stock (recibida), la
    /// devolucion lo resta como lo hace la anulacion del store.
    /// </summary>
    public async Task<DevolucionCompra> CrearDevolucionAsync(DevolucionCompra devolucion, CancellationToken ct = default)
    {
        // Licence writability is checked before anything is read or changed.
        _licencia.EnsureWritable();
        // Read untracked only for its state; throws when the purchase id is missing.
        var compra = await _store.Compras.AsNoTracking().FirstAsync(c => c.IdCompra == devolucion.IdCompra, ct);
        // Stock is reduced only in states RECIBIDA or LIQUIDADA; in other states the return is
        // stored without touching stock.
        if (compra.EstadoOrden is "RECIBIDA" or "LIQUIDADA")
        {
            foreach (var detalle in devolucion.Detalles)
            {
                // Tracked, so the decrement is saved by the store SaveChanges below; a missing
                // product is skipped and its line still stays in the return.
                var producto = await _store.Productos.FirstOrDefaultAsync(p => p.IdProducto == detalle.IdProducto, ct);
                if (producto != null) producto.StockActual -= detalle.CantidadDevuelta;
            }
        }
        // The module context is saved first, then the store, in two separate saves; if the second
        // fails, the return row is already stored.
        _db.DevolucionesCompra.Add(devolucion);
        await _db.SaveChangesAsync(ct);
        await _store.SaveChangesAsync(ct);
        return devolucion;
    }

    // --- LECTURAS (READ-ONLY) PARA LA VISTA / MODAL ---
    public async Task<List<VerComprasDetalleProductoDTO>> ObtenerDetalleProductosAsync(long idCompra, CancellationToken ct = default)
    {
        var moneda = (await _conversor.ObtenerMonedaBaseAsync(ct)).Codigo;
        var detalles = await _store.DetallesCompra.AsNoTracking()
            .Include(d => d.Producto)
            .Include(d => d.Presentacion)
            .Where(d => d.IdCompra == idCompra)
            .OrderBy(d => d.IdDetalleCompra)
            .ToListAsync(ct);

        // The base unit cost spreads the line's invoice amount over its base units: 2
        // presentations × 60 = 120 over 24 units gives 5, and with zero units it falls back to the
        // invoice price. A missing presentation reads as 'Unidad' with 1 unit, and zero prorated
        // or landed costs become null.
        return detalles.Select(d => new VerComprasDetalleProductoDTO
        {
            IdDetalleCompra = d.IdDetalleCompra,
            IdProducto = d.IdProducto,
            IdPresentacion = d.IdPresentacion,
            CodigoProducto = d.Producto?.Codigo ?? string.Empty,
            ProductoNombre = d.Producto?.NombreProducto ?? $"Producto #{d.IdProducto}",
            PresentacionDescripcion = d.Presentacion?.Descripcion ?? "Unidad",
            LinkAnuncio = d.LinkAnuncio,
            CantidadPresentacion = d.CantidadPresentacion,
            UnidadesPorPresentacion = d.Presentacion?.Unidades ?? 1,
            CantidadUnidadesBase = d.Cantidad,
            CostoUnitarioFactura = d.PrecioCompraFactura,
            CostoBaseUnitarioFactura = d.Cantidad > 0 ? d.CantidadPresentacion * d.PrecioCompraFactura / d.Cantidad : d.PrecioCompraFactura,
            Subtotal = d.CantidadPresentacion * d.PrecioCompraFactura,
            MonedaBase = moneda,
            Cbm = d.CBM,
            CostoProrrateado = d.CostoProrrateado > 0 ? d.CostoProrrateado : null,
            CostoUnitarioRealLanded = d.CostoLandedTotalUnitario > 0 ? d.CostoLandedTotalUnitario : null
        }).ToList();
    }

    public async Task<List<VerComprasDetalleCostoDTO>> ObtenerCostosCompraAsync(long idCompra, CancellationToken ct = default)
    {
        var moneda = (await _conversor.ObtenerMonedaBaseAsync(ct)).Codigo;
        // The purchase's default method is read once; it is null when the purchase is absent.
        var metodoCompra = await _store.Compras.Where(c => c.IdCompra == idCompra).Select(c => c.MetodoProrrateoPredeterminado).FirstOrDefaultAsync(ct);
        var costos = await _store.CostosAdicionales.AsNoTracking()
            .Where(c => c.ModuloOrigen == "COMPRA" && c.ReferenciaId == idCompra)
            .OrderBy(c => c.IdCostoAdicional)
            .ToListAsync(ct);

        // Parsing ignores case; a value that does not parse, such as a null default, falls back to
        // VALOR.
        return costos.Select(c => new VerComprasDetalleCostoDTO
        {
            IdCosto = c.IdCostoAdicional,
            IdGasto = c.IdGasto,
            Concepto = c.Concepto,
            Descripcion = c.Descripcion,
            Monto = c.Monto,
            MonedaBase = moneda,
            CategoriaCosto = c.CategoriaCosto,
            // AUTOMATICO reparte con el metodo de la compra.
            MetodoProrrateo = Enum.TryParse<MetodoProrrateo>(c.MetodoProrrateo == "AUTOMATICO" ? metodoCompra : c.MetodoProrrateo, true, out var metodo) ? metodo : MetodoProrrateo.VALOR,
            FechaRegistro = c.FechaRegistro
        }).ToList();
    }

    /// <summary>Los pagos son los movimientos de Finanzas que el CompraService del store asento para la compra.</summary>
    public async Task<List<VerComprasDetallePagoDTO>> ObtenerPagosCompraAsync(long idCompra, CancellationToken ct = default) =>
        (await _compras.ObtenerPagosCompraAsync((int)idCompra, ct)).Select(p => new VerComprasDetallePagoDTO
        {
            IdMovimiento = p.IdMovimiento,
            FormaPago = p.FormaPago,
            Moneda = p.MonedaOriginal,
            MonedaBase = p.MonedaBase,
            Monto = p.MontoOriginal,
            TasaCambio = p.TasaCambio,
            MontoBase = p.MontoBase,
            ReferenciaOperacion = p.NumeroOperacion,
            FechaPago = p.FechaPago
        }).ToList();

    /// <summary>
    /// Returns come from the module tables by the store's purchase id, oldest first, projected in
    /// the query.
    /// </summary>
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
