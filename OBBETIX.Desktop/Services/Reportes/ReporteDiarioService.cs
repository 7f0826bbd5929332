/*
 * Builds a read-only consolidated report for the calendar day of a given date by querying sales,
 * purchases, financial movements, operating expenses, additional purchase costs, inventory losses
 * and cash sessions, and filling one ReporteDiarioConsolidadoDTO. All work runs in one async
 * method in a fixed order against three sources: the store DbContext, the finance gateway and the
 * cash repository. The product dictionary loaded first is reused to cost sales and describe
 * losses. The entry and exit totals computed in the movements section are copied into the cash
 * session section, so that section must stay after them.
 */
using Microsoft.EntityFrameworkCore;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.Desktop.Models.Reportes;
using OBBETIX.StoreLogic.Services.Finanzas;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Entities;
using ZenvaRa.Caja.Shared.Ports;

namespace OBBETIX.Desktop.Services.Reportes;

/// <summary>
/// Implements IReporteDiarioService; holds no state between calls beyond the injected data sources.
/// </summary>
public class ReporteDiarioService : IReporteDiarioService
{
    /// <summary>
    /// Source for sales, purchases, products, users, expenses, additional costs and losses; every
    /// query here uses AsNoTracking, so nothing loaded is tracked for saving.
    /// </summary>
    private readonly StoreDbContext _dbContext;
    /// <summary>
    /// Supplies financial movements with their accounting detail lines, either by date range or by
    /// origin module and id.
    /// </summary>
    private readonly IFinanzasModuleGateway _finanzas;
    /// <summary>
    /// Supplies cash register sessions filtered by date range.
    /// </summary>
    private readonly ICajaRepository _cajaRepository;

    public ReporteDiarioService(StoreDbContext dbContext, IFinanzasModuleGateway finanzas, ICajaRepository cajaRepository)
    {
        _dbContext    = dbContext;
        _finanzas     = finanzas;
        _cajaRepository = cajaRepository;
    }

    /// <summary>
    /// Produces the report for the day containing fecha; the time of day in fecha is ignored.
    /// </summary>
    public async Task<ReporteDiarioConsolidadoDTO> GenerarReporteDiarioAsync(DateTime fecha)
    {
        var inicioDia = fecha.Date;
        // One tick before the next midnight, so the inclusive <= comparisons below cover the whole
        // day without catching the next day's midnight.
        var finDia    = fecha.Date.AddDays(1).AddTicks(-1);
        var reporte   = new ReporteDiarioConsolidadoDTO { Fecha = fecha.Date };

        // Loads every product, not only those sold today, so later lookups by id can find products
        // referenced by sales and losses.
        var productosDb = await _dbContext.Productos
            .Include(p => p.Categoria)
            .Include(p => p.Presentaciones)
            .AsNoTracking()
            .ToListAsync();
        // Keyed by IdProducto; the TryGetValue lookups below fall back to placeholder labels when
        // a product is absent.
        var productosDict = productosDb.ToDictionary(p => p.IdProducto);

        // 1. Ventas
        var ventasDb = await _dbContext.Ventas
            .Include(v => v.Cliente).Include(v => v.Usuario)
            .Include(v => v.Detalles).ThenInclude(d => d.Producto).ThenInclude(p => p.Categoria)
            .Include(v => v.Detalles).ThenInclude(d => d.Presentacion)
            .Where(v => v.FechaVenta >= inicioDia && v.FechaVenta <= finDia && v.Estado != "ANULADA")
            .OrderByDescending(v => v.FechaVenta).AsNoTracking().ToListAsync();

        // Totals count only the sales loaded above, which already exclude Estado "ANULADA".
        reporte.TotalVentasFacturadas = ventasDb.Sum(v => v.TotalFinal);
        reporte.TotalTransaccionesVenta = ventasDb.Count;
        reporte.TotalDescuentosOtorgados = ventasDb.Sum(v => v.TotalDescuento);
        // Only an exact "PAGADO" counts as cash; any other EstadoPago, including null, falls into
        // credit, so contado plus credito equals TotalVentasFacturadas.
        reporte.TotalVentasContado = ventasDb.Where(v => v.EstadoPago == "PAGADO").Sum(v => v.TotalFinal);
        reporte.TotalVentasCredito = ventasDb.Where(v => v.EstadoPago != "PAGADO").Sum(v => v.TotalFinal);

        reporte.VentasDelDia = ventasDb.Select(v => new ReporteDiarioVentaItem
        {
            IdVenta = v.IdVenta, NumeroComprobante = v.NumeroComprobante, TipoDocumento = v.TipoDocumento, FechaVenta = v.FechaVenta,
            ClienteNombre = v.Cliente?.NombreCompleto ?? "Consumidor Final", ClienteDocumento = v.Cliente?.Documento ?? string.Empty,
            Subtotal = v.Subtotal, TotalDescuento = v.TotalDescuento, TotalFinal = v.TotalFinal, EstadoPago = v.EstadoPago,
            MontoPagado = v.MontoPagado, MontoPendiente = v.MontoPendiente, Cajero = v.Usuario?.NombreCompleto ?? "Operador", LineasCount = v.Detalles.Count
        }).ToList();

        // Groups in memory by product, presentation id and presentation name; the name is the
        // line's own description, else the presentation's, else "Unidad Base", so one product sold
        // in two presentations yields two rows.
        var gruposProductos = ventasDb.SelectMany(v => v.Detalles).ToList().GroupBy(d => new { d.IdProducto, d.IdPresentacion, NombrePres = string.IsNullOrWhiteSpace(d.DescripcionPresentacion) ? d.Presentacion?.Descripcion ?? "Unidad Base" : d.DescripcionPresentacion }).ToList();
        decimal cmvTotal = 0m;

        foreach (var grp in gruposProductos)
        {
            // pInfo stays null for an unknown product, which gives the "-" / "Producto no
            // encontrado" / "General" labels and zero stock below.
            productosDict.TryGetValue(grp.Key.IdProducto, out var pInfo);
            var cantPres = grp.Sum(x => x.CantidadPresentacion); var cantBase = grp.Sum(x => x.Cantidad); var ingreso = grp.Sum(x => x.Subtotal);
            decimal costoUnidadBase = 0m;
            // Uses the presentation that was sold, or else the first presentation with Estado
            // true, as the source of the purchase price.
            var presRef = pInfo?.Presentaciones.FirstOrDefault(pr => pr.IdPresentacion == grp.Key.IdPresentacion) ?? pInfo?.Presentaciones.FirstOrDefault(pr => pr.Estado);

            // With no reference presentation or a purchase price of zero or less, the unit cost
            // stays 0 and the row adds nothing to the cost of goods sold.
            if (presRef != null && presRef.PrecioCompra > 0m)
            {
                // Cost per base unit is the purchase price split over the presentation's units,
                // rounded to 2 decimals; for PrecioCompra 12.00 and Unidades 24 this gives 0.50,
                // and with Unidades 0 the whole price is used.
                costoUnidadBase = presRef.Unidades > 0 ? Math.Round(presRef.PrecioCompra / presRef.Unidades, 2) : presRef.PrecioCompra;
            }

            // Multiplies by the summed Cantidad rather than CantidadPresentacion; with the 0.50
            // cost and 72 summed units the line cost is 36.00.
            var costoLineaVenta = costoUnidadBase * cantBase;
            cmvTotal += costoLineaVenta;

            reporte.ProductosVendidos.Add(new ReporteDiarioProductoVendidoItem
            {
                IdProducto = grp.Key.IdProducto, CodigoProducto = pInfo?.Codigo ?? "-", NombreProducto = pInfo?.NombreProducto ?? "Producto no encontrado",
                Categoria = pInfo?.Categoria?.Descripcion ?? "General", Presentacion = grp.Key.NombrePres, CantidadVendidaPresentacion = cantPres,
                CantidadVendidaUnidadesBase = cantBase, TotalVenta = ingreso, CostoUnitarioBase = costoUnidadBase, CostoTotalVenta = costoLineaVenta,
                StockActualDisponible = pInfo?.StockActual ?? 0, StockMinimo = 5
            });
        }

        // Sum of every grouped line cost computed above.
        reporte.CostoMercanciaVendida = cmvTotal;

        // 2. Compras
        var comprasDb = await _dbContext.Compras
            .Include(c => c.Proveedor).Include(c => c.Detalles)
            .Where(c => c.FechaRegistro >= inicioDia && c.FechaRegistro <= finDia && c.EstadoPago != "ANULADA")
            .OrderByDescending(c => c.FechaRegistro).AsNoTracking().ToListAsync();

        // Purchases are filtered on EstadoPago rather than on a separate state field, and their
        // totals cover only the purchases registered today.
        reporte.TotalComprasFacturadas = comprasDb.Sum(c => c.MontoTotalFactura);
        reporte.TotalTransaccionesCompra = comprasDb.Count;
        // Here the paid check compares against "Pagado"; any other value counts as credit, so
        // contado plus credito equals TotalComprasFacturadas.
        reporte.TotalComprasContado = comprasDb.Where(c => c.EstadoPago == "Pagado").Sum(c => c.MontoTotalFactura);
        reporte.TotalComprasCredito = comprasDb.Where(c => c.EstadoPago != "Pagado").Sum(c => c.MontoTotalFactura);

        reporte.ComprasDelDia = comprasDb.Select(c => new ReporteDiarioCompraItem
        {
            IdCompra = c.IdCompra, NumeroDocumento = c.NumeroDocumento, TipoDocumento = c.TipoDocumento, Fecha = c.FechaRegistro,
            ProveedorNombre = c.Proveedor?.RazonSocial ?? "Proveedor", MontoTotalFactura = c.MontoTotalFactura, EstadoPago = c.EstadoPago,
            MontoPagado = c.MontoPagado, MontoPendiente = c.MontoPendiente, TotalItems = c.Detalles.Count, EmpresaEnvio = c.EmpresaEnvio
        }).ToList();

        // 3. Movimientos Financieros (Enriquecidos con Documento Origen)
        var movimientosFinancieros = await _finanzas.ObtenerDetallesAsync(new FiltroReporteDto { Desde = inicioDia, Hasta = finDia });
        // Groups the detail lines of each movement under their Movimiento key, newest movement
        // first; each group is handled once in the loop below.
        var movsAgrupados = movimientosFinancieros.GroupBy(d => d.Movimiento).OrderByDescending(g => g.Key.Fecha).ToList();
        var movimientosParaReporte = movsAgrupados.Select(g => g.Key).ToList();

        var idsUsuariosMov = movimientosParaReporte.Select(m => m.IdUsuario).Distinct().ToList();
        // Skips the user query when there are no movements and uses an empty dictionary instead.
        var usuariosDb = idsUsuariosMov.Count != 0
            ? await _dbContext.Usuarios.Where(u => idsUsuariosMov.Contains(u.IdUsuario)).AsNoTracking().ToDictionaryAsync(u => u.IdUsuario)
            : new Dictionary<int, Usuario>();

        // These referenced sales and purchases may predate the day, which is why they are loaded
        // by id instead of being taken from ventasDb or comprasDb.
        var ventaIdsReferenciadas = movimientosParaReporte.Where(m => m.TipoMovimiento == TipoMovimientoFinanciero.INGRESO && (m.ModuloOrigen == ModuloOrigen.VENTA || m.ModuloOrigen == ModuloOrigen.COBRO_CREDITO)).Select(m => m.ReferenciaId).Distinct().ToList();
        var comprasIdsReferenciadas = movimientosParaReporte.Where(m => m.TipoMovimiento == TipoMovimientoFinanciero.EGRESO && m.ModuloOrigen == ModuloOrigen.COMPRA).Select(m => m.ReferenciaId).Distinct().ToList();

        var ventasDict = await _dbContext.Ventas.Include(v => v.Cliente).AsNoTracking().Where(v => ventaIdsReferenciadas.Contains(v.IdVenta)).ToDictionaryAsync(v => v.IdVenta);
        var comprasDict = await _dbContext.Compras.Include(c => c.Proveedor).AsNoTracking().Where(c => comprasIdsReferenciadas.Contains(c.IdCompra)).ToDictionaryAsync(c => c.IdCompra);

        decimal ingresosEfectivoTotal = 0m; decimal egresosEfectivoTotal = 0m;
        var formasPagoDict = new Dictionary<string, (decimal ingresos, decimal egresos, int trans)>();

        foreach (var grupo in movsAgrupados)
        {
            // For income, only DEBE lines are kept; for expense, only HABER lines. These lines
            // supply the payment form and the per-form amounts.
            var mov = grupo.Key; bool esIngreso = mov.TipoMovimiento == TipoMovimientoFinanciero.INGRESO; var cabecerasFiltradas = grupo.Where(d => (int)d.TipoLinea == (esIngreso ? (int)TipoLineaContable.DEBE : (int)TipoLineaContable.HABER)).ToList();
            // Entry and exit totals add each movement's MontoTotal whatever its payment form, so
            // they are not limited to cash.
            if (esIngreso) ingresosEfectivoTotal += mov.MontoTotal; else egresosEfectivoTotal += mov.MontoTotal;
            // Accumulates MontoBase per payment form name (a null form counts as "Efectivo") and
            // counts one transaction per filtered line, so a movement split across two forms
            // counts once in each.
            foreach (var cab in cabecerasFiltradas) { var fName = cab.FormaPago?.Nombre ?? "Efectivo"; if (!formasPagoDict.ContainsKey(fName)) formasPagoDict[fName] = (0m, 0m, 0); var doc = formasPagoDict[fName]; if (esIngreso) formasPagoDict[fName] = (doc.Item1 + cab.MontoBase, doc.Item2, doc.Item3 + 1); else formasPagoDict[fName] = (doc.Item1, doc.Item2 + cab.MontoBase, doc.Item3 + 1); }
            usuariosDb.TryGetValue(mov.IdUsuario, out var op);

            if (esIngreso)
            {
                if (mov.ModuloOrigen is ModuloOrigen.VENTA or ModuloOrigen.COBRO_CREDITO)
                {
                    ventasDict.TryGetValue(mov.ReferenciaId, out var dto);
                    // An income counts as a credit payment when its sale predates the day, the
                    // origin is COBRO_CREDITO, the description contains "abono" in any case, or
                    // the sale is not "PAGADO"; a same-day fully paid VENTA is not listed.
                    if ((dto != null && dto.FechaVenta.Date < inicioDia) || mov.ModuloOrigen == ModuloOrigen.COBRO_CREDITO || (mov.Descripcion != null && mov.Descripcion.Contains("abono", StringComparison.OrdinalIgnoreCase)) || (dto != null && dto.EstadoPago != "PAGADO"))
                    {
                        var fin = cabecerasFiltradas.FirstOrDefault()?.FormaPago?.Nombre ?? "Efectivo"; var nop = cabecerasFiltradas.FirstOrDefault(d => !string.IsNullOrWhiteSpace(d.NumeroOperacion))?.NumeroOperacion;
                        // The previous balance is rebuilt from the sale's current pending amount;
                        // for 40 still pending after a 60 payment it is 100. Without the sale both
                        // balances fall back to 0 plus the amount.
                        var saldoAct = dto?.MontoPendiente ?? 0m; var saldoAnt = saldoAct + mov.MontoTotal;
                        // Without the sale record the receipt number is built from the reference
                        // id padded to six digits, so 42 becomes "VTA-000042".
                        reporte.AbonosRecibidos.Add(new ReporteDiarioAbonoItem { IdMovimiento = mov.IdMovimiento, FechaHora = mov.Fecha, ClienteNombre = dto?.Cliente?.NombreCompleto ?? "Cliente", ClienteTelefono = dto?.Cliente?.Telefono ?? string.Empty, IdVentaOriginal = mov.ReferenciaId, NumeroComprobanteVenta = dto?.NumeroComprobante ?? $"VTA-{mov.ReferenciaId:D6}", FechaVentaOriginal = dto?.FechaVenta ?? mov.Fecha, TotalVentaOriginal = dto?.TotalFinal ?? mov.MontoTotal, MontoAbonadoHoy = mov.MontoTotal, SaldoAnteriorAbono = saldoAnt, SaldoRestanteActual = saldoAct, FormaPago = fin, NumeroOperacion = nop, Cajero = op?.NombreCompleto ?? "Operador" });
                    }
                }
            }
            // Every expense movement from COMPRA is listed as a supplier payment, whether or not
            // its purchase is found.
            if (!esIngreso && mov.ModuloOrigen == ModuloOrigen.COMPRA)
            {
                comprasDict.TryGetValue(mov.ReferenciaId, out var comp); var fin = cabecerasFiltradas.FirstOrDefault()?.FormaPago?.Nombre ?? "Efectivo"; var nop = cabecerasFiltradas.FirstOrDefault(d => !string.IsNullOrWhiteSpace(d.NumeroOperacion))?.NumeroOperacion;
                reporte.PagosAProveedores.Add(new ReporteDiarioPagoProveedorItem { IdMovimiento = mov.IdMovimiento, FechaHora = mov.Fecha, ProveedorNombre = comp?.Proveedor?.RazonSocial ?? "Proveedor", IdCompra = mov.ReferenciaId, NumeroFacturaCompra = comp?.NumeroDocumento ?? $"COM-{mov.ReferenciaId:D6}", FechaFacturaCompra = comp?.FechaRegistro ?? mov.Fecha, MontoTotalFacturaCompra = comp?.MontoTotalFactura ?? mov.MontoTotal, MontoPagadoHoy = mov.MontoTotal, SaldoRestanteActual = comp?.MontoPendiente ?? 0m, FormaPago = fin, NumeroOperacion = nop, Operador = op?.NombreCompleto ?? "Operador" });
            }
        }

        // These totals cover only the listed rows, while the entry and exit totals include every
        // movement.
        reporte.TotalAbonosCreditosRecibidos = reporte.AbonosRecibidos.Sum(a => a.MontoAbonadoHoy); reporte.CantidadAbonosRecibidos = reporte.AbonosRecibidos.Count;
        reporte.TotalPagosAProveedores = reporte.PagosAProveedores.Sum(p => p.MontoPagadoHoy);
        reporte.TotalEntradasCaja = ingresosEfectivoTotal; reporte.TotalSalidasCaja = egresosEfectivoTotal;
        // Payment forms are ordered by combined income and expense volume, largest first.
        reporte.DesgloseFormasPago = formasPagoDict.Select(kvp => new ReporteDiarioFormaPagoItem { FormaPagoNombre = kvp.Key, TotalIngresos = kvp.Value.ingresos, TotalEgresos = kvp.Value.egresos, CantidadTransacciones = kvp.Value.trans }).OrderByDescending(x => x.TotalIngresos + x.TotalEgresos).ToList();

        // 4. Gastos Operativos
        var gastosDb = await _dbContext.Gastos.Include(g => g.Usuario).Include(g => g.Categoria).Where(g => g.FechaRegistro >= inicioDia && g.FechaRegistro <= finDia && g.Estado && g.IdCompra == null).OrderByDescending(g => g.FechaRegistro).AsNoTracking().ToListAsync();
        var idsGastos = gastosDb.Select(g => g.IdGasto).ToList(); var diccMovGastos = new Dictionary<int, MovimientoFinanciero>();

        // Calls the gateway once per expense, one after another; an expense without a movement
        // ends up with amount 0 and the "Efectivo" default.
        foreach (var gId in idsGastos) { var mF = await _finanzas.ObtenerPorOrigenAsync(ModuloOrigen.GASTO, gId); if (mF != null) diccMovGastos[gId] = mF; }

        decimal totalGastos = 0m;
        foreach (var g in gastosDb)
        {
            diccMovGastos.TryGetValue(g.IdGasto, out var mG); var monto = mG?.MontoTotal ?? 0m; totalGastos += monto;
            // The payment form here comes from the movement's first detail line, with no
            // DEBE/HABER filter.
            reporte.GastosOperativos.Add(new ReporteDiarioGastoItem { IdGasto = g.IdGasto, Fecha = g.FechaRegistro, Categoria = g.Categoria?.Nombre ?? "General", Descripcion = g.Descripcion, MontoBase = monto, FormaPago = mG?.Detalles.FirstOrDefault()?.FormaPago?.Nombre ?? "Efectivo", Referencia = mG?.Detalles.FirstOrDefault(d => !string.IsNullOrWhiteSpace(d.NumeroOperacion))?.NumeroOperacion, Usuario = g.Usuario?.NombreCompleto ?? "Operador" });
        }
        reporte.TotalGastosOperativos = totalGastos;

        // 5. Gastos de Compras y Logística
        var gastosComprasDb = await _dbContext.CostosAdicionales.Where(ca => ca.FechaRegistro >= inicioDia && ca.FechaRegistro <= finDia).OrderByDescending(ca => ca.FechaRegistro).AsNoTracking().ToListAsync();

        // This origin check uses the string "COMPRA", unlike the enum comparisons above.
        var compraIdsCostos = gastosComprasDb.Where(ca => ca.ModuloOrigen == "COMPRA").Select(ca => ca.ReferenciaId).Distinct().ToList();
        var comprasDictCostos = await _dbContext.Compras.Include(c => c.Proveedor).AsNoTracking().Where(c => compraIdsCostos.Contains(c.IdCompra)).ToDictionaryAsync(c => c.IdCompra);

        var gastoIdsCostos = gastosComprasDb.Where(ca => ca.IdGasto.HasValue).Select(ca => ca.IdGasto!.Value).Distinct().ToList();
        var diccMovGastosRefs = new Dictionary<int, MovimientoFinanciero>();

        // Keeps only active movements (Estado true), so costs tied to inactive ones keep their own
        // recorded amount.
        foreach (var gId in gastoIdsCostos) { var mF = await _finanzas.ObtenerPorOrigenAsync(ModuloOrigen.GASTO, gId); if (mF != null && mF.Estado) diccMovGastosRefs[gId] = mF; }

        foreach (var ca in gastosComprasDb)
        {
            comprasDictCostos.TryGetValue(ca.ReferenciaId, out var comp); decimal montoFinal = ca.Monto;
            if (ca.IdGasto.HasValue && diccMovGastosRefs.TryGetValue(ca.IdGasto.Value, out var mF))
            {
                // Sums only the active detail lines of the linked movement.
                var montoMovReal = mF.Detalles.Where(d => d.Estado).Sum(d => d.MontoBase);
                // The movement amount replaces the recorded cost only when it is positive and
                // differs by more than 0.01; a cost of 50.00 against lines of 30 and 25 reports
                // 55.
                if (montoMovReal > 0 && Math.Abs(ca.Monto - montoMovReal) > 0.01m) montoFinal = montoMovReal;
            }
            reporte.GastosComprasLogistica.Add(new ReporteDiarioGastoCompraItem { IdCosto = ca.IdCostoAdicional, Concepto = ca.Concepto, Monto = montoFinal, ModuloOrigen = ca.ModuloOrigen, ReferenciaId = ca.ReferenciaId, CategoriaCosto = ca.CategoriaCosto, CompraDocumento = comp?.NumeroDocumento, ProveedorNombre = comp?.Proveedor?.RazonSocial });
        }
        // Total taken from the possibly adjusted amounts, not from the recorded ones.
        reporte.TotalGastosComprasLogistica = reporte.GastosComprasLogistica.Sum(x => x.Monto);

        // 6. Bajas / Mermas
        var perdidasDb = await _dbContext.PerdidasProductos
            .Include(p => p.Usuario)
            .Include(p => p.Detalles).ThenInclude(d => d.Producto)
            .Include(p => p.Detalles).ThenInclude(d => d.Presentacion)
            .Where(p => p.FechaRegistro >= inicioDia && p.FechaRegistro <= finDia && p.Estado != "ANULADA")
            .OrderByDescending(p => p.FechaRegistro).AsNoTracking().ToListAsync();

        int totalUnidPerdidas = 0; decimal totalValorPerdidas = 0m;
        foreach (var mov in perdidasDb)
        {
            foreach (var det in mov.Detalles)
            {
                // Base quantity falls back to CantidadPresentacion when Cantidad is zero or
                // negative.
                productosDict.TryGetValue(det.IdProducto, out var pInfo); var cantBase = det.Cantidad > 0 ? det.Cantidad : det.CantidadPresentacion;
                // Uses the stored line cost when positive, or else unit cost times base quantity;
                // for 4 units at 2.50 that is 10.00.
                var cUnit = det.CostoUnitario; var cTot = det.SubtotalCosto > 0m ? det.SubtotalCosto : (cUnit * cantBase);
                totalUnidPerdidas += cantBase; totalValorPerdidas += cTot;
                // Product code and name come first from the product dictionary and then from the
                // included navigation before the placeholder text.
                reporte.PerdidasInventario.Add(new ReporteDiarioPerdidaItem { IdPerdida = mov.IdPerdida, Fecha = mov.FechaRegistro, ProductoCodigo = pInfo?.Codigo ?? det.Producto?.Codigo ?? "-", ProductoNombre = pInfo?.NombreProducto ?? det.Producto?.NombreProducto ?? "Producto", Presentacion = det.Presentacion?.Descripcion ?? (!string.IsNullOrWhiteSpace(det.DescripcionPresentacion) ? det.DescripcionPresentacion : "Unidad Base"), CantidadPerdida = det.CantidadPresentacion, CantidadBaseTotal = cantBase, CostoUnitario = cUnit, CostoTotalPerdido = cTot, Motivo = mov.Motivo, Usuario = mov.Usuario?.NombreCompleto ?? "Operador", StockActualDisponible = pInfo?.StockActual ?? 0 });
            }
        }
        // Unit and value totals add up every detail line of every loss loaded for the day.
        reporte.TotalPerdidasInventario = totalValorPerdidas; reporte.TotalUnidadesPerdidas = totalUnidPerdidas;

        // 7. Cierres de Caja
        var sesionesFiltro = new FiltroCajaDto { Desde = inicioDia, Hasta = finDia };
        var sesionesDelDia = await _cajaRepository.ObtenerSesionesAsync(sesionesFiltro);
        // Only the session with the highest IdSesion among those returned is reported; any other
        // sessions of the day are ignored.
        var sesionPrincipalDia = sesionesDelDia.OrderByDescending(s => s.IdSesion).FirstOrDefault();

        if (sesionPrincipalDia != null)
        {
            // A missing closing user becomes 0 and is then dropped, so only real ids are looked
            // up.
            var idsUsuarios = new[] { sesionPrincipalDia.IdUsuario, sesionPrincipalDia.IdUsuarioCierre ?? 0 }.Where(id => id > 0).Distinct().ToList();
            var usuariosCaja = await _dbContext.Usuarios.AsNoTracking().Where(u => idsUsuarios.Contains(u.IdUsuario)).ToDictionaryAsync(u => u.IdUsuario, u => u.NombreCompleto);

            // Entries and exits come from the movement totals computed above, not from the
            // session, while expected, counted and difference come from the session.
            reporte.SesionCaja = new ReporteDiarioSesionCajaItem
            {
                IdSesion = sesionPrincipalDia.IdSesion, CajeroApertura = usuariosCaja.GetValueOrDefault(sesionPrincipalDia.IdUsuario) ?? "Operador",
                CajeroCierre = sesionPrincipalDia.IdUsuarioCierre.HasValue ? usuariosCaja.GetValueOrDefault(sesionPrincipalDia.IdUsuarioCierre.Value) : null,
                FechaApertura = sesionPrincipalDia.FechaApertura.ToLocalTime(), FechaCierre = sesionPrincipalDia.FechaCierre?.ToLocalTime(), Estado = (sesionPrincipalDia.Estado == ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Abierta) ? "ABIERTA" : "CERRADA",
                MontoInicial = sesionPrincipalDia.MontoInicial, TotalIngresosCaja = ingresosEfectivoTotal, TotalEgresosCaja = egresosEfectivoTotal, TotalEsperado = sesionPrincipalDia.TotalEsperado,
                TotalContado = sesionPrincipalDia.TotalContado, Diferencia = sesionPrincipalDia.Diferencia, ComentarioApertura = sesionPrincipalDia.ComentarioApertura, ComentarioCierre = sesionPrincipalDia.ComentarioCierre
            };
        }

        // SesionCaja is left unset when no session was found for the day.
        return reporte;
    }
}
