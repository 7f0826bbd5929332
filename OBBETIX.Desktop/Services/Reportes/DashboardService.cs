/*
 * Builds one dashboard snapshot for a date range and returns it as a single DashboardDataDTO. It
 * reads products, sales, purchases, expenses, logistics costs and losses from the store database
 * through _db, and finance movement lines through the finance gateway. From these it derives KPI
 * totals, a comparison with the preceding period, cost of goods sold, active shipments, volume,
 * low-stock alerts, time series, income and expense breakdowns and top-five rankings. The product
 * catalog is loaded first into a dictionary that the later cost, category and ranking steps look
 * up by IdProducto. Where the finance module has no movements for a figure, several steps fall
 * back to values computed from sales, expenses and purchases.
 */
using Microsoft.EntityFrameworkCore;
using OBBETIX.StoreLogic.Data;
using OBBETIX.Desktop.Models.Reportes;
using OBBETIX.Desktop.Services.Reportes;
using OBBETIX.StoreLogic.Services.Reportes;
using OBBETIX.StoreLogic.Services.Finanzas;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Abastecimiento;
using OBBETIX.StoreLogic.Entities.Finanzas;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Moneda.Shared.Ports;

namespace OBBETIX.Desktop.Services.Reportes
{
    /// <summary>
    /// Extends the StoreLogic DashboardService and implements both the desktop and the StoreLogic
    /// IDashboardService interfaces.
    /// </summary>
    public class DashboardService : OBBETIX.StoreLogic.Services.Reportes.DashboardService, IDashboardService, OBBETIX.StoreLogic.Services.Reportes.IDashboardService
    {
        /// <summary>
        /// Database context behind every direct query in ObtenerMetricasDashboardAsync; it is the
        /// same instance handed to the base constructor.
        /// </summary>
        private readonly StoreDbContext _db;
        /// <summary>
        /// Finance gateway, queried twice: once for the lines inside the range and once for all
        /// lines before it to seed the running balance.
        /// </summary>
        private readonly IFinanzasModuleGateway _finanzas;

        /// <summary>
        /// The converter and the cash repository only go to the base constructor; the _conversor
        /// used in the income breakdown is not assigned here.
        /// </summary>
        public DashboardService(
            StoreDbContext db,
            IConversorMoneda conversor,
            IFinanzasModuleGateway finanzas,
            ICajaRepository caja) : base(db, conversor, finanzas, caja)
        {
            _db = db;
            _finanzas = finanzas;
        }

        /// <summary>
        /// Both arguments are cut to whole dates, so time of day is ignored. A fechaFin earlier
        /// than fechaInicio leaves the date-filtered queries empty and gives empty chart series,
        /// while shipments and stock alerts, which have no date filter, still fill.
        /// </summary>
        public async Task<DashboardDataDTO> ObtenerMetricasDashboardAsync(DateTime fechaInicio, DateTime fechaFin)
        {
            var inicio = fechaInicio.Date;
            // For example, an end value at 14:00 becomes 23:59:59.9999999 of that same day, so
            // every record of the end day passes the <= checks below.
            var fin = fechaFin.Date.AddDays(1).AddTicks(-1); // Término del día final

            // The label uses fechaFin.Date rather than fin, so it shows the end day without the
            // added time.
            var dto = new DashboardDataDTO
            {
                FechaInicio = inicio,
                FechaFin = fin,
                PeriodoEtiqueta = $"{inicio:dd/MM/yyyy} - {fechaFin.Date:dd/MM/yyyy}"
            };

            // ==============================================================
            // 1. BUSCAR TODOS LOS PRODUCTOS (CATÁLOGO MAESTRO PARA COSTOS)
            // ==============================================================
            var todosProductos = await _db.Productos
                .AsNoTracking()
                .Include(p => p.Categoria)
                .Include(p => p.Presentaciones)
                .ToListAsync();

            // Keyed by IdProducto for the CMV, series and ranking lookups; ToDictionary throws if
            // two products share an IdProducto.
            var dictProductos = todosProductos.ToDictionary(p => p.IdProducto);

            // ==============================================================
            // 2. CONSULTAS NATIVAS DE BASE DE DATOS (COMERCIAL, COMPRAS, GASTOS, PÉRDIDAS)
            // ==============================================================

            // A. VENTAS (Ingresos)
            var ventas = await _db.Ventas
                .AsNoTracking()
                .Include(v => v.Cliente)
                .Include(v => v.Detalles).ThenInclude(d => d.Producto).ThenInclude(p => p.Categoria)
                .Include(v => v.Detalles).ThenInclude(d => d.Presentacion)
                .Where(v => v.FechaVenta >= inicio && v.FechaVenta <= fin && v.Estado != "ANULADA")
                .ToListAsync();

            // Flattens all sale lines; a sale whose Detalles is null contributes none instead of
            // throwing.
            var detallesVenta = ventas.SelectMany(v => v.Detalles ?? new List<DetalleVenta>()).ToList();

            // B. COMPRAS (Egresos)
            var compras = await _db.Compras
                .AsNoTracking()
                .Include(c => c.Proveedor)
                .Include(c => c.Detalles)
                .Where(c => c.FechaRegistro >= inicio && c.FechaRegistro <= fin && c.EstadoPago != "Anulada" && c.EstadoPago != "ANULADA")
                .ToListAsync();

            // C. GASTOS OPERATIVOS Y LOGÍSTICOS
            var detalles = await _finanzas.ObtenerDetallesAsync(new FiltroReporteDto 
            { 
                Desde = inicio, 
                Hasta = fin 
            });

            // Groups finance lines by their parent movement so each movement appears once.
            // LineasDinero keeps the DEBE lines of INGRESO movements and the HABER lines of EGRESO
            // movements; a movement of any other type keeps an empty list. Only the income
            // breakdown reads these lines.
            var gruposMetricas = detalles
                .GroupBy(d => d.Movimiento)
                .Select(g => new
                {
                    Movimiento = g.Key,
                    LineasDinero = g.ToList().Where(d => 
                        (g.Key.TipoMovimiento == TipoMovimientoFinanciero.INGRESO && d.TipoLinea == TipoLineaContable.DEBE) || 
                        (g.Key.TipoMovimiento == TipoMovimientoFinanciero.EGRESO && d.TipoLinea == TipoLineaContable.HABER)
                    ).ToList()
                })
                .ToList();

            // Distinct movements with at least one line in the range. Cash totals, the expense
            // list and the series sum their MontoTotal, so a movement counts once however many
            // lines it has.
            var movimientos = gruposMetricas.Select(g => g.Movimiento).ToList();

            // Finance outflows originating in the GASTO module; they drive TotalGastosOperativos,
            // the expense series and the expense breakdown.
            var movsGastos = movimientos
                .Where(m => m.TipoMovimiento == TipoMovimientoFinanciero.EGRESO && 
                            m.ModuloOrigen == ModuloOrigen.GASTO)
                .ToList();

            // Para categorías de gastos, también consultamos entidades nativas de la BD si existen
            var gastosEntidades = await _db.Gastos
                .AsNoTracking()
                .Include(g => g.Categoria)
                .Where(g => g.FechaRegistro >= inicio && g.FechaRegistro <= fin && g.Estado)
                .ToListAsync();

            // Logistics costs in the range; unlike gastosEntidades, no state flag filters these
            // rows.
            var costosLogistica = await _db.CostosAdicionales
                .AsNoTracking()
                .Where(c => c.FechaRegistro >= inicio && c.FechaRegistro <= fin)
                .ToListAsync();

            // D. PÉRDIDAS Y MERMAS
            var perdidas = await _db.PerdidasProductos
                .AsNoTracking()
                .Include(p => p.Detalles)
                .Where(p => p.FechaRegistro >= inicio && p.FechaRegistro <= fin && p.Estado != "ANULADA")
                .ToListAsync();

            // ==============================================================
            // 3. CALCULAR TARJETAS DE MÉTRICAS (KPIs)
            // ==============================================================
            dto.TotalVentas = ventas.Sum(v => v.TotalFinal);
            dto.CantidadVentas = ventas.Count;

            // Variación vs periodo anterior equivalente
            double diasPeriodo = Math.Max(1, (fin - inicio).TotalDays);
            // diasPeriodo is the time from inicio to fin, at least 1. A single-day range is one
            // tick short of a day and becomes 1, so the comparison window is the whole previous
            // day. For a seven-day range, the window starts about seven days before inicio and
            // ends one tick before it, so it never overlaps the current range.
            var inicioPrev = inicio.AddDays(-diasPeriodo);
            var finPrev = inicio.AddTicks(-1);

            // Summed in the database; the cast to decimal? lets an empty set return null, which ??
            // turns into zero.
            decimal ventasPrevias = await _db.Ventas
                .AsNoTracking()
                .Where(v => v.FechaVenta >= inicioPrev && v.FechaVenta <= finPrev && v.Estado != "ANULADA")
                .SumAsync(v => (decimal?)v.TotalFinal) ?? 0m;

            if (ventasPrevias > 0)
            {
                // Percent change rounded to one decimal. For example, 1200 now against 1000 before
                // gives (200 / 1000) * 100 = 20.0.
                dto.VariacionVentasPorcentaje = Math.Round(((dto.TotalVentas - ventasPrevias) / ventasPrevias) * 100m, 1);
            }
            else
            {
                // With no earlier sales there is nothing to divide by, so any current sales show
                // as 100 and none as 0.
                dto.VariacionVentasPorcentaje = dto.TotalVentas > 0 ? 100m : 0m;
            }

            // Cash sales are only those whose EstadoPago is exactly PAGADO. Credit takes every
            // other value, including null, so the two always add up to TotalVentas.
            dto.TotalVentasContado = ventas.Where(v => v.EstadoPago == "PAGADO").Sum(v => v.TotalFinal);
            dto.TotalVentasCredito = ventas.Where(v => v.EstadoPago != "PAGADO").Sum(v => v.TotalFinal);

            // Purchase totals use MontoTotalFactura whether paid or not; voided purchases were
            // already excluded by the query.
            dto.TotalCompras = compras.Sum(c => c.MontoTotalFactura);
            dto.CantidadCompras = compras.Count;

            // Operational expenses come from the finance movements, not from the gastosEntidades
            // rows.
            dto.TotalGastosOperativos = movsGastos.Sum(m => m.MontoTotal);
            // Only logistics costs with no IdGasto add to this total, but CantidadGastos counts
            // every logistics cost row.
            dto.TotalGastosLogistica = costosLogistica.Where(c => c.IdGasto == null).Sum(c => c.Monto);
            dto.CantidadGastos = movsGastos.Count + costosLogistica.Count;

            // A loss uses its stored CostoTotalEstimado when that is positive, otherwise the sum
            // of its detail SubtotalCosto. The unit count follows the same rule with
            // TotalArticulosPerdidos and the detail Cantidad.
            dto.TotalPerdidas = perdidas.Sum(p => p.CostoTotalEstimado > 0 ? p.CostoTotalEstimado : p.Detalles.Sum(d => d.SubtotalCosto));
            dto.TotalUnidadesPerdidas = perdidas.Sum(p => p.TotalArticulosPerdidos > 0 ? p.TotalArticulosPerdidos : p.Detalles.Sum(d => d.Cantidad));

            // Flujo de Caja (Basado en Caja Finanzas si existe, o compras pagadas + gastos)
            dto.TotalEntradasCaja = movimientos.Where(m => m.TipoMovimiento == TipoMovimientoFinanciero.INGRESO).Sum(m => m.MontoTotal);
            // Cash in and out are the MontoTotal of the INGRESO and EGRESO movements in the range.
            dto.TotalSalidasCaja = movimientos.Where(m => m.TipoMovimiento == TipoMovimientoFinanciero.EGRESO).Sum(m => m.MontoTotal);

            // Si no hay movimientos financieros registrados en Caja Finanzas aún, mapear valores base de operación
            if (dto.TotalEntradasCaja == 0 && dto.TotalVentasContado > 0)
            {
                // Falls back to paid-sale revenue only when there is no finance income at all and
                // there were paid sales.
                dto.TotalEntradasCaja = dto.TotalVentasContado;
            }
            if (dto.TotalSalidasCaja == 0)
            {
                // With no finance outflows, outflows become dto.TotalGastos plus the purchases
                // whose EstadoPago equals exactly Pagado. If both TotalGastos and TotalCompras are
                // zero, the value stays zero.
                if (dto.TotalGastos > 0 || dto.TotalCompras > 0)
                {
                    dto.TotalSalidasCaja = dto.TotalGastos + compras.Where(c => c.EstadoPago == "Pagado").Sum(c => c.MontoTotalFactura);
                }
            }

            // ==============================================================
            // 4. ÚLTIMAS 4 VENTAS REALIZADAS
            // ==============================================================
            dto.UltimasVentas = ventas
                .OrderByDescending(v => v.FechaVenta)
                .Take(4)
                .Select(v => new DashboardUltimaVentaItem
                {
                    IdVenta = v.IdVenta,
                    NumeroComprobante = !string.IsNullOrWhiteSpace(v.NumeroComprobante) 
                                        ? v.NumeroComprobante 
                                        : $"TK-{v.IdVenta:D6}",
                    ClienteNombre = v.Cliente?.NombreCompleto ?? "Consumidor Final",
                    Total = v.TotalFinal,
                    EstadoPago = v.EstadoPago ?? "PAGADO",
                    Fecha = v.FechaVenta
                })
                .ToList();

            // ==============================================================
            // 5. CÁLCULOS DE COSTO DE MERCANCÍA VENDIDA (CMV) Y ENVÍOS ACTIVOS
            // ==============================================================
            decimal costoMercanciaCalculado = 0m;
            // Cost of goods sold is each sale line's quantity times a unit cost taken from its
            // product's presentation; lines whose product is missing from dictProductos add
            // nothing.
            foreach (var det in detallesVenta)
            {
                if (dictProductos.TryGetValue(det.IdProducto, out var prod))
                {
                    decimal costoUnitarioBase = 0m;
                    // Uses the presentation whose IdPresentacion matches the line; if none
                    // matches, it takes the first presentation with Estado set.
                    var pres = prod.Presentaciones.FirstOrDefault(pr => pr.IdPresentacion == det.IdPresentacion)
                               ?? prod.Presentaciones.FirstOrDefault(pr => pr.Estado);

                    if (pres != null && pres.PrecioCompra > 0)
                    {
                        // Unit cost is PrecioCompra divided by Unidades and rounded to two
                        // decimals, so 100 over 3 gives 33.33. With Unidades at zero or below, the
                        // whole PrecioCompra is used. With no presentation, or no positive price,
                        // the cost is zero.
                        costoUnitarioBase = pres.Unidades > 0 ? Math.Round(pres.PrecioCompra / pres.Unidades, 2) : pres.PrecioCompra;
                    }
                    // For example, 5 sold at 33.33 adds 166.65.
                    costoMercanciaCalculado += (det.Cantidad * costoUnitarioBase);
                }
            }
            dto.CostoMercanciaVendida = costoMercanciaCalculado;

            // Compras en curso (Envíos Activos / Logística Internacional)
            var comprasEnVuelo = await _db.Compras
                .AsNoTracking()
                .Include(c => c.Proveedor)
                .Include(c => c.Detalles)
                .Where(c => c.EstadoOrden != "LIQUIDADA" && c.EstadoOrden != "ANULADA" && c.EstadoOrden != "RECIBIDA")
                .OrderByDescending(c => c.FechaRegistro)
                .Take(4)
                .ToListAsync();

            // The shipment query has no date filter. It takes the four most recently registered
            // purchases whose EstadoOrden is not LIQUIDADA, ANULADA or RECIBIDA, so this count
            // never exceeds four.
            dto.OrdenesComprasActivasCount = comprasEnVuelo.Count;
            dto.EnviosActivos = comprasEnVuelo.Select(c => 
            {
                // A carrier name containing Air, Avión, DHL or FedEx, in any letter case, is shown
                // as AVION; every other name, including null, is shown as BARCO.
                bool esAvion = c.EmpresaEnvio != null && (
                    c.EmpresaEnvio.Contains("Air", StringComparison.OrdinalIgnoreCase) || 
                    c.EmpresaEnvio.Contains("Avión", StringComparison.OrdinalIgnoreCase) ||
                    c.EmpresaEnvio.Contains("DHL", StringComparison.OrdinalIgnoreCase) ||
                    c.EmpresaEnvio.Contains("FedEx", StringComparison.OrdinalIgnoreCase));

                // Progress is a fixed percentage per order state, with 40 for any unlisted state;
                // the label below maps the same states. For example, EN_ADUANA yields the text
                // Aduana / Despacho - 90%.
                int porcentajeSimulado = c.EstadoOrden switch
                {
                    "COMPRA_REGISTRADA" => 35,
                    "DESPACHADO" => 60,
                    "EN_ADUANA" => 90,
                    "EN_BODEGA" => 98,
                    _ => 40
                };

                string etiquetaEstado = c.EstadoOrden switch
                {
                    "COMPRA_REGISTRADA" => "En Preparación",
                    "DESPACHADO" => "En Tránsito",
                    "EN_ADUANA" => "Aduana / Despacho",
                    "EN_BODEGA" => "En Recepción",
                    _ => "En Tránsito"
                };

                // Fallback codes zero-pad IdCompra: Id 7 gives SH-99007 and TRK-0007. Ids longer
                // than the pad keep all their digits, so 1234 gives SH-991234.
                return new DashboardEnvioActivoItem
                {
                    IdCompra = c.IdCompra,
                    CodigoOrden = !string.IsNullOrWhiteSpace(c.NumeroDocumento) ? c.NumeroDocumento : $"SH-99{c.IdCompra:D3}",
                    NumeroGuia = !string.IsNullOrWhiteSpace(c.NumeroGuiaSeguimiento) ? c.NumeroGuiaSeguimiento : $"TRK-{c.IdCompra:D4}",
                    EmpresaEnvio = c.EmpresaEnvio ?? "Transporte Internacional",
                    TipoTransporte = esAvion ? "AVION" : "BARCO",
                    EstadoTexto = $"{etiquetaEstado} - {porcentajeSimulado}%",
                    PorcentajeProgreso = porcentajeSimulado
                };
            }).ToList();

            // ==============================================================
            // 6. CUBICAJE LOGÍSTICO CONSOLIDADO (CBM)
            // ==============================================================
            decimal totalCbmConsolidado = 0m;
            // Sums volume over the purchases registered in the range, not over the shipments
            // listed above.
            foreach (var comp in compras)
            {
                if (comp.Detalles != null)
                {
                    foreach (var det in comp.Detalles)
                    {
                        // A line that lacks any positive dimension adds nothing.
                        if (det.Alto > 0 && det.Ancho > 0 && det.Largo > 0)
                        {
                            decimal cbmUnitario = det.Alto * det.Ancho * det.Largo;
                            // Volume per unit times CantidadPresentacion, with a zero or negative
                            // quantity counted as 1.
                            decimal cirCubicajeTotalItem = cbmUnitario * (det.CantidadPresentacion > 0 ? det.CantidadPresentacion : 1);

                            // Item totals above 1000 are divided by 1,000,000, while smaller ones
                            // are added unchanged. So 50 x 40 x 30 x 2 = 120000 becomes 0.12, and
                            // 0.5 x 0.4 x 0.3 x 2 = 0.12 stays 0.12.
                            if (cirCubicajeTotalItem > 1000m)
                            {
                                cirCubicajeTotalItem = cirCubicajeTotalItem / 1000000m; 
                            }
                            totalCbmConsolidado += cirCubicajeTotalItem;
                        }
                    }
                }
            }

            // Weight is always zero here. The FOB base is the purchase total, and the landed extra
            // is the logistics total that leaves out costs tied to an IdGasto.
            dto.MetricasLogistica = new DashboardMetricasLogistica
            {
                TotalCBM = Math.Round(totalCbmConsolidado, 2),
                TotalPesoKg = 0m,
                CostoBaseFob = dto.TotalCompras,
                CostosAdicionalesLanded = dto.TotalGastosLogistica
            };

            // ==============================================================
            // 7. ALERTAS DE STOCK CRÍTICO (3 ITEMS)
            // ==============================================================
            dto.AlertasStockCritico = todosProductos
                .Where(p => p.StockActual <= 5 && p.Estado)
                .OrderBy(p => p.StockActual)
                .Take(3)
                .Select(p =>
                {
                    // Alerts cover active products with StockActual of 5 or less, lowest first, at
                    // most three. The presentation shown is the first active one holding more than
                    // one unit, otherwise the first active one.
                    var presAlerta = p.Presentaciones.FirstOrDefault(pr => pr.Estado && pr.Unidades > 1) 
                                     ?? p.Presentaciones.FirstOrDefault(pr => pr.Estado);

                    // Integer division: stock 4 with a 2-unit presentation gives 2. Stock 5 with a
                    // 12-unit presentation gives 0, and UnidadesRestantes then falls back to the
                    // raw stock of 5.
                    int unidadesRestantesMaster = presAlerta != null && presAlerta.Unidades > 0 
                        ? (p.StockActual / presAlerta.Unidades) 
                        : p.StockActual;

                    string nombrePres = presAlerta?.Descripcion ?? "Unidad";

                    // StockMinimo repeats the threshold of 5 used in the filter.
                    return new DashboardAlertaStockItem
                    {
                        IdProducto = p.IdProducto,
                        Codigo = p.Codigo ?? "-",
                        ProductoNombre = p.NombreProducto,
                        Presentacion = nombrePres,
                        UnidadesRestantes = unidadesRestantesMaster > 0 ? unidadesRestantesMaster : p.StockActual,
                        StockBaseTotal = p.StockActual,
                        StockMinimo = 5
                    };
                }).ToList();

            // ==============================================================
            // 8. SERIES DE TIEMPO LONGITUDINAL (LÍNEAS DE TENDENCIA)
            // ==============================================================
            int totalDias = (fechaFin.Date - inicio.Date).Days + 1;
            // totalDias counts both end days, so the 1st to the 10th is 10. The five lists grow
            // together, one entry per day or bucket, and become the chart arrays.
            var lineLabels = new List<string>();
            var lineVentas = new List<double>();
            var lineGastos = new List<double>();
            var lineUtilidadNeta = new List<double>();
            var lineRunningBalance = new List<double>();

            // Loads every finance line dated before inicio, with only Hasta set, to seed the
            // running balance.
            var movimientosPrevPeriodo = await _finanzas.ObtenerDetallesAsync(new FiltroReporteDto { Hasta = inicio.AddTicks(-1) });
            // Grouping by movement counts each movement once; INGRESO adds its MontoTotal and
            // every other type subtracts it.
            double balanceAnterior = (double)movimientosPrevPeriodo.GroupBy(d => d.Movimiento).Sum(g => g.Key.TipoMovimiento == TipoMovimientoFinanciero.INGRESO ? g.Key.MontoTotal : -g.Key.MontoTotal);
            // A negative opening balance is replaced by zero.
            double currentRunningBalance = balanceAnterior > 0 ? balanceAnterior : 0;

            // Ranges of up to 31 days are plotted day by day; longer ranges use buckets.
            if (totalDias <= 31)
            {
                for (int d = 0; d < totalDias; d++)
                {
                    var fechaDia = inicio.Date.AddDays(d);
                    lineLabels.Add(fechaDia.ToString("dd/MM"));

                    var ventasDelDia = ventas.Where(v => v.FechaVenta.Date == fechaDia).Sum(v => v.TotalFinal);
                    decimal cmvDelDia = 0m;
                    foreach (var det in ventas.Where(v => v.FechaVenta.Date == fechaDia).SelectMany(v => v.Detalles ?? new List<DetalleVenta>()))
                    {
                        if (dictProductos.TryGetValue(det.IdProducto, out var p))
                        {
                            var pr = p.Presentaciones.FirstOrDefault(pres => pres.IdPresentacion == det.IdPresentacion) 
                                     ?? p.Presentaciones.FirstOrDefault(pres => pres.Estado);
                            // Same cost rule as CostoMercanciaVendida but without rounding, so 100
                            // over 3 units gives 33.333… here.
                            decimal cb = pr != null && pr.PrecioCompra > 0 ? (pr.Unidades > 0 ? pr.PrecioCompra / pr.Unidades : pr.PrecioCompra) : 0m;
                            cmvDelDia += det.Cantidad * cb;
                        }
                    }
                    
                    // Daily expenses are the GASTO movements plus all logistics costs of that day,
                    // including those with an IdGasto that TotalGastosLogistica leaves out.
                    var gastosOperativosDelDia = movsGastos.Where(m => m.Fecha.Date == fechaDia).Sum(m => m.MontoTotal);
                    var costosLogisticaDelDia = costosLogistica.Where(c => c.FechaRegistro.Date == fechaDia).Sum(c => c.Monto);
                    var gastosTotalesDelDia = gastosOperativosDelDia + costosLogisticaDelDia;

                    // Net profit subtracts cost of goods and expenses from sales; purchases are
                    // not subtracted.
                    var utilidadNetaDia = ventasDelDia - cmvDelDia - gastosTotalesDelDia;

                    // Cash flow prefers finance movements. A day with no finance income but some
                    // sales uses the sales, and a day with no finance outflow but some expenses
                    // uses the expenses, so purchases never enter this fallback.
                    double ingresosCajaDia = (double)movimientos
                        .Where(m => m.Fecha.Date == fechaDia && m.TipoMovimiento == TipoMovimientoFinanciero.INGRESO)
                        .Sum(m => m.MontoTotal);
                    double egresosCajaDia = (double)movimientos
                        .Where(m => m.Fecha.Date == fechaDia && m.TipoMovimiento == TipoMovimientoFinanciero.EGRESO)
                        .Sum(m => m.MontoTotal);

                    if (ingresosCajaDia == 0 && ventasDelDia > 0) ingresosCajaDia = (double)ventasDelDia;
                    if (egresosCajaDia == 0 && gastosTotalesDelDia > 0) egresosCajaDia = (double)gastosTotalesDelDia;

                    // The balance carries across iterations, so each point is the opening balance
                    // plus all net flows up to that day.
                    currentRunningBalance += ingresosCajaDia - egresosCajaDia;

                    lineVentas.Add((double)ventasDelDia);
                    lineGastos.Add((double)gastosTotalesDelDia);
                    lineUtilidadNeta.Add((double)utilidadNetaDia);
                    lineRunningBalance.Add(currentRunningBalance);
                }
            }
            else
            {
                // Bucket length is totalDias / 10 rounded down. For example, 90 days give 9-day
                // buckets and ten points, while 45 days give 4-day buckets and twelve points, the
                // last covering only the final day.
                int chunkSize = Math.Max(1, totalDias / 10);
                for (var d = inicio.Date; d <= fechaFin.Date; d = d.AddDays(chunkSize))
                {
                    var rangoFin = d.AddDays(chunkSize - 1);
                    // Clamps the last bucket to the end day so it never reaches past the range.
                    if (rangoFin > fechaFin.Date) rangoFin = fechaFin.Date;

                    // Each label is the first day of its bucket.
                    lineLabels.Add($"{d:dd/MM}");

                    // Bucket totals apply the daily rules over the inclusive span from d to
                    // rangoFin.
                    var ventasDelRango = ventas.Where(v => v.FechaVenta.Date >= d && v.FechaVenta.Date <= rangoFin).Sum(v => v.TotalFinal);
                    decimal cmvDelRango = 0m;
                    foreach (var det in ventas.Where(v => v.FechaVenta.Date >= d && v.FechaVenta.Date <= rangoFin).SelectMany(v => v.Detalles ?? new List<DetalleVenta>()))
                    {
                        if (dictProductos.TryGetValue(det.IdProducto, out var p))
                        {
                            var pr = p.Presentaciones.FirstOrDefault(pres => pres.IdPresentacion == det.IdPresentacion) 
                                     ?? p.Presentaciones.FirstOrDefault(pres => pres.Estado);
                            decimal cb = pr != null && pr.PrecioCompra > 0 ? (pr.Unidades > 0 ? pr.PrecioCompra / pr.Unidades : pr.PrecioCompra) : 0m;
                            cmvDelRango += det.Cantidad * cb;
                        }
                    }

                    var gastosOperativosDelRango = movsGastos.Where(m => m.Fecha.Date >= d && m.Fecha.Date <= rangoFin).Sum(m => m.MontoTotal);
                    var costosLogisticaDelRango = costosLogistica.Where(c => c.FechaRegistro.Date >= d && c.FechaRegistro.Date <= rangoFin).Sum(c => c.Monto);
                    var gastosTotalesDelRango = gastosOperativosDelRango + costosLogisticaDelRango;

                    var utilidadNetaRango = ventasDelRango - cmvDelRango - gastosTotalesDelRango;

                    double ingresosCajaRango = (double)movimientos
                        .Where(m => m.Fecha.Date >= d && m.Fecha.Date <= rangoFin && m.TipoMovimiento == TipoMovimientoFinanciero.INGRESO)
                        .Sum(m => m.MontoTotal);
                    double egresosCajaRango = (double)movimientos
                        .Where(m => m.Fecha.Date >= d && m.Fecha.Date <= rangoFin && m.TipoMovimiento == TipoMovimientoFinanciero.EGRESO)
                        .Sum(m => m.MontoTotal);

                    // The cash fallbacks apply per bucket, as in the daily loop.
                    if (ingresosCajaRango == 0 && ventasDelRango > 0) ingresosCajaRango = (double)ventasDelRango;
                    if (egresosCajaRango == 0 && gastosTotalesDelRango > 0) egresosCajaRango = (double)gastosTotalesDelRango;

                    currentRunningBalance += ingresosCajaRango - egresosCajaRango;

                    lineVentas.Add((double)ventasDelRango);
                    lineGastos.Add((double)gastosTotalesDelRango);
                    lineUtilidadNeta.Add((double)utilidadNetaRango);
                    lineRunningBalance.Add(currentRunningBalance);
                }
            }

            // All five arrays have the same length, one entry per label.
            dto.ChartLineLabels = lineLabels.ToArray();
            dto.ChartLineVentas = lineVentas.ToArray();
            dto.ChartLineGastos = lineGastos.ToArray();
            dto.ChartLineUtilidadNeta = lineUtilidadNeta.ToArray();
            dto.ChartLineRunningBalance = lineRunningBalance.ToArray();

            // ==============================================================
            // 9. DESGLOSE DE INGRESOS (FORMAS DE PAGO / MÉTODOS)
            // ==============================================================
            var ingresosPorMetodo = new Dictionary<string, decimal>();
            // Only INGRESO movements feed the payment-method breakdown.
            var ingresosLineas = gruposMetricas
                .Where(g => g.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.INGRESO)
                .ToList();

            foreach (var grupo in ingresosLineas)
            {
                if (grupo.LineasDinero.Any())
                {
                    foreach (var linea in grupo.LineasDinero)
                    {
                        // Keys by the line's FormaPago.Nombre, or Efectivo when the payment method
                        // or its name is missing or blank; the dictionary compares keys
                        // case-sensitively.
                        var key = !string.IsNullOrWhiteSpace(linea.FormaPago?.Nombre) ? linea.FormaPago.Nombre : "Efectivo";
                        // MontoBase is used when positive; otherwise Monto is passed to the
                        // currency converter with the line's TasaCambio.
                        decimal montoConvertido = linea.MontoBase > 0 ? linea.MontoBase : _conversor.ConvertirConTasa(linea.Monto, linea.TasaCambio);

                        if (!ingresosPorMetodo.ContainsKey(key)) ingresosPorMetodo[key] = 0m;
                        ingresosPorMetodo[key] += montoConvertido;
                    }
                }
                else if (grupo.Movimiento.MontoTotal > 0)
                {
                    // An income movement with no DEBE lines but a positive total is counted
                    // entirely as Efectivo.
                    var keyFallback = "Efectivo";
                    if (!ingresosPorMetodo.ContainsKey(keyFallback)) ingresosPorMetodo[keyFallback] = 0m;
                    ingresosPorMetodo[keyFallback] += grupo.Movimiento.MontoTotal;
                }
            }

            // When the finance income is missing or sums to zero, the breakdown falls back to the
            // sales split, adding Contado and Crédito only when positive.
            if (!ingresosPorMetodo.Any() || ingresosPorMetodo.Sum(kv => kv.Value) == 0)
            {
                if (dto.TotalVentasContado > 0) ingresosPorMetodo["Contado"] = dto.TotalVentasContado;
                if (dto.TotalVentasCredito > 0) ingresosPorMetodo["Crédito"] = dto.TotalVentasCredito;
            }

            // The total is taken before non-positive entries are dropped. For example, 300 out of
            // 1200 shows as 25.0 percent.
            decimal totalIngresosCalc = ingresosPorMetodo.Sum(kv => kv.Value);
            // Entries are ordered largest first; keys containing Efectivo or Contado get the
            // success badge and all others get primary.
            dto.DesgloseIngresos = ingresosPorMetodo
                .Where(kv => kv.Value > 0)
                .OrderByDescending(kv => kv.Value)
                .Select(kv => new DashboardDesgloseItem
                {
                    Etiqueta = kv.Key,
                    Monto = kv.Value,
                    Porcentaje = totalIngresosCalc > 0 ? Math.Round((kv.Value / totalIngresosCalc) * 100m, 1) : 0m,
                    ColorBadge = kv.Key.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) || kv.Key.Contains("Contado", StringComparison.OrdinalIgnoreCase) ? "success" : "primary"
                }).ToList();

            // Chart labels and values keep the same order as DesgloseIngresos.
            dto.ChartIngresosLabels = dto.DesgloseIngresos.Select(x => x.Etiqueta).ToArray();
            dto.ChartIngresosData = dto.DesgloseIngresos.Select(x => (double)x.Monto).ToArray();

            // ==============================================================
            // 10. DESGLOSE DE EGRESOS (CATEGORÍAS DE GASTOS)
            // ==============================================================
            var egresosPorCategoriaOpex = new Dictionary<string, decimal>();
            // Each active expense is filed under its trimmed category name, or Operativos
            // Generales. Its amount is the sum of the GASTO movements whose ReferenciaId equals
            // its IdGasto, so an expense with no such movement adds zero.
            foreach (var g in gastosEntidades)
            {
                string catName = string.IsNullOrWhiteSpace(g.Categoria?.Nombre) ? "Operativos Generales" : g.Categoria.Nombre.Trim();
                decimal montoFinal = movsGastos.Where(m => m.ReferenciaId == g.IdGasto).Sum(m => m.MontoTotal);

                if (!egresosPorCategoriaOpex.ContainsKey(catName)) egresosPorCategoriaOpex[catName] = 0m;
                egresosPorCategoriaOpex[catName] += montoFinal;
            }

            // Every logistics cost is added under its trimmed CategoriaCosto, or Fletes y
            // Logística, whether or not it has an IdGasto.
            foreach (var c in costosLogistica)
            {
                string catNameLog = string.IsNullOrWhiteSpace(c.CategoriaCosto) ? "Fletes y Logística" : c.CategoriaCosto.Trim();
                if (!egresosPorCategoriaOpex.ContainsKey(catNameLog)) egresosPorCategoriaOpex[catNameLog] = 0m;
                egresosPorCategoriaOpex[catNameLog] += c.Monto;
            }

            decimal totalComprasMercancia = compras.Sum(c => c.MontoTotalFactura);
            // The purchase total is assigned rather than added, so a category already named
            // Compras Mercancía is replaced by it.
            if (totalComprasMercancia > 0)
            {
                egresosPorCategoriaOpex["Compras Mercancía"] = totalComprasMercancia;
            }

            // GASTO movements that match no loaded expense are grouped by their Descripcion, or
            // Otros Gastos.
            foreach (var m in movsGastos.Where(m => !gastosEntidades.Any(g => g.IdGasto == m.ReferenciaId)))
            {
                string nameM = string.IsNullOrWhiteSpace(m.Descripcion) ? "Otros Gastos" : m.Descripcion;
                if (!egresosPorCategoriaOpex.ContainsKey(nameM)) egresosPorCategoriaOpex[nameM] = 0m;
                egresosPorCategoriaOpex[nameM] += m.MontoTotal;
            }

            // Percentages use the total of all entries; keys containing Compras get the primary
            // badge and the rest get warning.
            decimal totalEgresosCalc = egresosPorCategoriaOpex.Sum(kv => kv.Value);
            dto.DesgloseEgresos = egresosPorCategoriaOpex
                .Where(kv => kv.Value > 0)
                .OrderByDescending(kv => kv.Value)
                .Select(kv => new DashboardDesgloseItem
                {
                    Etiqueta = kv.Key,
                    Monto = kv.Value,
                    Porcentaje = totalEgresosCalc > 0 ? Math.Round((kv.Value / totalEgresosCalc) * 100m, 1) : 0m,
                    ColorBadge = kv.Key.Contains("Compras", StringComparison.OrdinalIgnoreCase) ? "primary" : "warning"
                }).ToList();

            dto.ChartEgresosLabels = dto.DesgloseEgresos.Select(x => x.Etiqueta).ToArray();
            dto.ChartEgresosData = dto.DesgloseEgresos.Select(x => (double)x.Monto).ToArray();

            // ==============================================================
            // 11. RANKINGS AVANZADOS (TOP MARCAS, CATEGORÍAS, CLIENTES, PROVEEDORES)
            // ==============================================================

            // A. Top 5 Productos Vendidos
            dto.TopProductos = detallesVenta
                .GroupBy(d => d.IdProducto)
                .Select(g =>
                {
                    // Groups sale lines by product and ranks them by units sold, then by subtotal,
                    // keeping five with a 1-based Posicion. A product missing from the dictionary
                    // shows N/A, Producto and General. TopProductosRotacion copies the first three
                    // of this list.
                    dictProductos.TryGetValue(g.Key, out var p);
                    return new DashboardTopProductoItem
                    {
                        Codigo = p?.Codigo ?? "N/A",
                        Nombre = p?.NombreProducto ?? "Producto",
                        Categoria = p?.Categoria?.Descripcion ?? "General",
                        UnidadesVendidas = g.Sum(x => x.Cantidad),
                        TotalVenta = g.Sum(x => x.Subtotal)
                    };
                })
                .OrderByDescending(x => x.UnidadesVendidas)
                .ThenByDescending(x => x.TotalVenta)
                .Take(5)
                .Select((item, idx) => { item.Posicion = idx + 1; return item; })
                .ToList();

            // B. Top 3 Productos con Rotación Alta
            dto.TopProductosRotacion = dto.TopProductos.Take(3).Select(p => new DashboardTopProductoRotacionItem
            {
                Codigo = p.Codigo,
                Nombre = p.Nombre,
                UnidadesVendidasPeriodo = p.UnidadesVendidas,
                TotalVenta = p.TotalVenta
            }).ToList();

            // C. Top 5 Categorías Vendidas
            dto.TopCategorias = detallesVenta
                .GroupBy(d => 
                {
                    // Categories come from the dictionary's product, so lines whose product or
                    // category is missing are pooled under Sin Categoría.
                    dictProductos.TryGetValue(d.IdProducto, out var p);
                    return p?.Categoria?.Descripcion ?? "Sin Categoría";
                })
                .Select(g => new DashboardTopCategoriaItem
                {
                    Categoria = g.Key,
                    UnidadesVendidas = g.Sum(x => x.Cantidad),
                    TotalVenta = g.Sum(x => x.Subtotal)
                })
                .OrderByDescending(x => x.UnidadesVendidas)
                .ThenByDescending(x => x.TotalVenta)
                .Take(5)
                .Select((item, idx) => { item.Posicion = idx + 1; return item; })
                .ToList();

            // D. Top 5 Clientes
            dto.TopClientes = ventas
                .Where(v => v.IdCliente.HasValue && v.Cliente != null)
                .GroupBy(v => v.Cliente.NombreCompleto)
                .Select(g => new DashboardTopClienteItem
                {
                    ClienteNombre = g.Key,
                    TotalComprasRealizadas = g.Count(),
                    TotalComprado = g.Sum(v => v.TotalFinal)
                })
                .OrderByDescending(x => x.TotalComprado)
                .Take(5)
                .Select((item, idx) => { item.Posicion = idx + 1; return item; })
                .ToList();

            // E. Top 5 Proveedores
            dto.TopProveedores = compras
                .Where(c => c.Proveedor != null)
                .GroupBy(c => c.Proveedor.RazonSocial)
                .Select(g => new DashboardTopProveedorItem
                {
                    ProveedorNombre = g.Key,
                    TotalFacturas = g.Count(),
                    TotalPagado = g.Sum(c => c.MontoPagado > 0 ? c.MontoPagado : c.MontoTotalFactura)
                })
                .OrderByDescending(x => x.TotalPagado)
                .Take(5)
                .Select((item, idx) => { item.Posicion = idx + 1; return item; })
                .ToList();

            // In the rankings above, clients are grouped by NombreCompleto, so different clients
            // sharing a name merge into one row, and sales without a loaded client are skipped.
            // Suppliers are grouped by RazonSocial and total MontoPagado when positive, otherwise
            // the invoice total.
            return dto;
        }
    }
}
