/*
 * Builds the figures for a store's executive dashboard. It draws on sales, purchases, expenses,
 * inventory losses and products in the store database, on accounting lines read through a finance
 * gateway, and on cash sessions read through a cash repository. Each public method except the
 * alerts one takes a date range, widens it to whole days, runs its own queries and returns one
 * DTO; nothing is kept between calls besides the four injected collaborators. Shared helpers
 * compute cost of goods sold, operating expenses, inventory losses and collected cash, and the
 * headline method runs them twice to compare the chosen range with the equally long range just
 * before it. Where the finance lines give nothing, several figures fall back to paid sales or
 * logged additional costs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Enums;
using ZenvaRa.Caja.Shared.Ports;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.DTOs.Reportes.Dashboard;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Abastecimiento;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Services.Finanzas;

namespace OBBETIX.StoreLogic.Services.Reportes
{
    /// <summary>
    /// Read-only service: every method here only queries, with AsNoTracking or id-only projections,
    /// and none calls SaveChanges, so dashboard calls do not change stored data.
    /// </summary>
    public class DashboardService : IDashboardService
    {
        private readonly StoreDbContext _db;
        /// <summary>
        /// Used only as the fallback when a finance line's MontoBase is not positive, converting
        /// that line's Monto with its own TasaCambio.
        /// </summary>
        protected readonly IConversorMoneda _conversor;
        /// <summary>
        /// Supplies the accounting lines, each tied to a Movimiento, behind expenses, cash
        /// collections, the cash-flow breakdown and the running balance.
        /// </summary>
        private readonly IFinanzasModuleGateway _finanzas;
        /// <summary>
        /// Read only by the alerts method, to find cash sessions whose count shows a difference.
        /// </summary>
        private readonly ICajaRepository _caja;

        public DashboardService(
            StoreDbContext db,
            IConversorMoneda conversor,
            IFinanzasModuleGateway finanzas,
            ICajaRepository caja)
        {
            // Every collaborator is checked here, so a null dependency fails at construction
            // instead of halfway through a dashboard query.
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _conversor = conversor ?? throw new ArgumentNullException(nameof(conversor));
            _finanzas = finanzas ?? throw new ArgumentNullException(nameof(finanzas));
            _caja = caja ?? throw new ArgumentNullException(nameof(caja));
        }

        // =============================================================================
        // 1. INDICADORES SEMÁFORO EJECUTIVO
        // =============================================================================
        public async Task<DashboardSemáforoDTO> ObtenerSemaforoAsync(DateTime inicio, DateTime fin)
        {
            var inicioNorm = inicio.Date;
            // The end is pushed to the last tick of the last day, so a range of 10 to 16 March,
            // with any times passed in, covers every sale stamped on the 16th up to
            // 23:59:59.9999999.
            var finNorm = fin.Date.AddDays(1).AddTicks(-1);

            // Rango del período anterior equivalente para calcular variaciones
            double totalDias = Math.Max(1, (fin.Date - inicio.Date).TotalDays + 1);
            // The previous period has the same number of days and ends one tick before the current
            // start. For 10–16 March totalDias is 7, so it runs from 3 March 00:00 to the last
            // tick of 9 March. If fin is before inicio, Math.Max keeps it at one day.
            var inicioAnt = inicioNorm.AddDays(-totalDias);
            var finAnt = inicioNorm.AddTicks(-1);

            // Today's date drives the overdue and due-soon counts, which do not depend on the
            // chosen range.
            var hoy = DateTime.Today;

            // Carga de productos para resolver costos de presentación (CMV preciso)
            var productos = await _db.Productos
                .Include(p => p.Presentaciones)
                .AsNoTracking()
                .ToListAsync();
            // Loaded once with presentations and keyed by IdProducto so CalcularCmv can price each
            // sale line; the same dictionary is reused for the previous period.
            var dictProductos = productos.ToDictionary(p => p.IdProducto);

            // Ventas del período actual (vigentes, excluyendo anuladas)
            var ventasActuales = await _db.Ventas
                .Include(v => v.Detalles)
                .AsNoTracking()
                .Where(v => v.FechaVenta >= inicioNorm && v.FechaVenta <= finNorm && v.Estado != "ANULADA")
                .ToListAsync();

            // Revenue is the TotalFinal of each non-voided sale, not a sum of line subtotals, so
            // it matches whatever the sale total already includes.
            decimal ventasTotales = ventasActuales.Sum(v => v.TotalFinal);
            decimal cmv = CalcularCmv(ventasActuales, dictProductos);
            decimal utilidadBruta = ventasTotales - cmv;

            // Gastos Operativos del período
            decimal gastosOperativos = await CalcularGastosOperativosAsync(inicioNorm, finNorm);

            // Pérdidas de Inventario
            decimal perdidas = await CalcularPerdidasInventarioAsync(inicioNorm, finNorm);

            decimal utilidadNetaReal = utilidadBruta - gastosOperativos - perdidas;
            // Net profit is gross profit minus expenses and losses. Sales 1,000, cost 600,
            // expenses 150 and losses 50 give 200 and a margin of 20.0; with no sales the margin
            // is 0 instead of a division by zero.
            decimal margenNetoPct = ventasTotales > 0 ? Math.Round((utilidadNetaReal / ventasTotales) * 100, 1) : 0;

            // Bancos: Cobros liquidados en Caja / Bancos en el período
            decimal cobradoReal = await CalcularCobradoRealCajaAsync(inicioNorm, finNorm, ventasActuales);

            // Cartera por Cobrar (Saldos pendientes globales)
            var ventasPendientesGlobales = await _db.Ventas
                .AsNoTracking()
                .Where(v => (v.EstadoPago == "PENDIENTE" || v.EstadoPago == "PARCIAL") && v.Estado != "ANULADA")
                .ToListAsync();

            // A positive MontoPendiente is taken as it stands; otherwise the balance is rebuilt as
            // TotalFinal minus MontoPagado, floored at 0, so TotalFinal 100 with MontoPagado 40
            // adds 60. All pending or partly paid sales count here, whatever the chosen range.
            decimal carteraPorCobrar = ventasPendientesGlobales.Sum(v => 
                v.MontoPendiente > 0 ? v.MontoPendiente : Math.Max(0m, v.TotalFinal - v.MontoPagado));

            // A credit is overdue only when its due date is strictly before today (one due today
            // is not) and some balance remains by either measure.
            int creditosVencidos = ventasPendientesGlobales.Count(v =>
                v.FechaVencimiento.HasValue && v.FechaVencimiento.Value.Date < hoy &&
                (v.MontoPendiente > 0 || (v.TotalFinal - v.MontoPagado) > 0));

            // Deuda a Proveedores
            var comprasPendientes = await _db.Compras
                .AsNoTracking()
                .Where(c => (c.EstadoPago == "Pendiente" || c.EstadoPago == "Parcial" || c.EstadoPago == "PENDIENTE" || c.EstadoPago == "PARCIAL")
                         && c.EstadoPago != "Anulada" && c.EstadoPago != "ANULADA")
                .ToListAsync();

            // Supplier debt follows the same balance rule with MontoTotalFactura. The query above
            // matches EstadoPago in both the capitalised and the upper-case spelling.
            decimal deudaProveedores = comprasPendientes.Sum(c =>
                c.MontoPendiente > 0 ? c.MontoPendiente : Math.Max(0m, c.MontoTotalFactura - c.MontoPagado));

            // The due-soon window runs from today through today plus 7 inclusive, eight calendar
            // dates; invoices already past due are not counted here.
            int facturasPorVencer = comprasPendientes.Count(c =>
                c.FechaVencimiento.HasValue && c.FechaVencimiento.Value.Date >= hoy && c.FechaVencimiento.Value.Date <= hoy.AddDays(7) &&
                (c.MontoPendiente > 0 || (c.MontoTotalFactura - c.MontoPagado) > 0));

            // =====================================================================
            // CÁLCULO COMPARATIVO PERÍODO ANTERIOR
            // =====================================================================
            var ventasAnteriores = await _db.Ventas
                .Include(v => v.Detalles)
                .AsNoTracking()
                .Where(v => v.FechaVenta >= inicioAnt && v.FechaVenta <= finAnt && v.Estado != "ANULADA")
                .ToListAsync();

            // The previous period repeats the same steps with inicioAnt and finAnt, so both sides
            // of every variation follow identical rules.
            decimal ventasTotalesAnt = ventasAnteriores.Sum(v => v.TotalFinal);
            decimal cmvAnt = CalcularCmv(ventasAnteriores, dictProductos);
            decimal utilidadBrutaAnt = ventasTotalesAnt - cmvAnt;

            decimal gastosAnt = await CalcularGastosOperativosAsync(inicioAnt, finAnt);
            decimal perdidasAnt = await CalcularPerdidasInventarioAsync(inicioAnt, finAnt);

            decimal utilidadNetaAnt = utilidadBrutaAnt - gastosAnt - perdidasAnt;
            // This margin is not rounded, so VariacionMargenNetoPp below is the rounded current
            // margin minus the exact previous one, rounded again to one decimal.
            decimal margenNetoAnt = ventasTotalesAnt > 0 ? (utilidadNetaAnt / ventasTotalesAnt) * 100 : 0;

            // The previous period's collected cash also falls back to that period's paid sales
            // when it has no matching finance lines.
            decimal cobradoAnt = await CalcularCobradoRealCajaAsync(inicioAnt, finAnt, ventasAnteriores);

            // Variations are percentage changes from CalcularVariacionPct, except the margin,
            // which is a plain difference in percentage points.
            return new DashboardSemáforoDTO
            {
                UtilidadNetaReal = utilidadNetaReal,
                MargenNetoPorcentaje = margenNetoPct,
                VentasTotales = ventasTotales,
                CobradoRealCaja = cobradoReal,
                CarteraPorCobrar = carteraPorCobrar,
                CreditosVencidosCount = creditosVencidos,
                DeudaProveedores = deudaProveedores,
                FacturasPorVencerCount = facturasPorVencer,

                // Variaciones
                VariacionUtilidadNetaPct = CalcularVariacionPct(utilidadNetaReal, utilidadNetaAnt),
                VariacionMargenNetoPp = Math.Round(margenNetoPct - margenNetoAnt, 1),
                VariacionVentasPct = CalcularVariacionPct(ventasTotales, ventasTotalesAnt),
                VariacionCobradoPct = CalcularVariacionPct(cobradoReal, cobradoAnt)
            };
        }

        // =============================================================================
        // 2. CASCADA DE RENTABILIDAD (PYG ABREVIADO)
        // =============================================================================
        public async Task<DashboardCascadaRentabilidadDTO> ObtenerCascadaRentabilidadAsync(DateTime inicio, DateTime fin)
        {
            var inicioNorm = inicio.Date;
            var finNorm = fin.Date.AddDays(1).AddTicks(-1);

            var productos = await _db.Productos
                .Include(p => p.Presentaciones)
                .AsNoTracking()
                .ToListAsync();
            // Built from the same queries and helpers as the current-period part of
            // ObtenerSemaforoAsync, so for the same range and data each step of this cascade
            // equals the figure there.
            var dictProductos = productos.ToDictionary(p => p.IdProducto);

            var ventas = await _db.Ventas
                .Include(v => v.Detalles)
                .AsNoTracking()
                .Where(v => v.FechaVenta >= inicioNorm && v.FechaVenta <= finNorm && v.Estado != "ANULADA")
                .ToListAsync();

            decimal ventasTotales = ventas.Sum(v => v.TotalFinal);
            decimal cmv = CalcularCmv(ventas, dictProductos);
            decimal utilidadBruta = ventasTotales - cmv;
            // Gross margin example: sales 1,000 and cost 600 give a gross profit of 400 and 40.0;
            // zero sales give 0.
            decimal margenBrutoPct = ventasTotales > 0 ? Math.Round((utilidadBruta / ventasTotales) * 100, 1) : 0;

            decimal gastosOperativos = await CalcularGastosOperativosAsync(inicioNorm, finNorm);
            decimal perdidas = await CalcularPerdidasInventarioAsync(inicioNorm, finNorm);

            decimal utilidadNeta = utilidadBruta - gastosOperativos - perdidas;
            decimal margenNetoPct = ventasTotales > 0 ? Math.Round((utilidadNeta / ventasTotales) * 100, 1) : 0;

            return new DashboardCascadaRentabilidadDTO
            {
                Ventas = ventasTotales,
                CMV = cmv,
                UtilidadBruta = utilidadBruta,
                MargenBrutoPorcentaje = margenBrutoPct,
                GastosOperativos = gastosOperativos,
                PerdidasInventario = perdidas,
                UtilidadNeta = utilidadNeta,
                MargenNetoPorcentaje = margenNetoPct
            };
        }

        // =============================================================================
        // 3. FLUJO DE CAJA Y BANCOS
        // =============================================================================
        public async Task<DashboardFlujoCajaDTO> ObtenerFlujoCajaAsync(DateTime inicio, DateTime fin)
        {
            var inicioNorm = inicio.Date;
            var finNorm = fin.Date.AddDays(1).AddTicks(-1);

            // Reads every accounting line of the range once. Unlike ObtenerLineasDineroAsync it
            // keeps all lines, because both the per-group money filter and the per-movement totals
            // below need them.
            var lineasPeriodo = await _finanzas.ObtenerDetallesAsync(new FiltroReporteDto { Desde = inicioNorm, Hasta = finNorm });
            // Each group is one movement with its money lines: the HABER lines of an income or the
            // DEBE lines of an expense. A movement with no such line still forms a group with an
            // empty list, which the income loop and the daily series rely on.
            var gruposPeriodo = lineasPeriodo
                .GroupBy(d => d.Movimiento)
                .Select(g => new
                {
                    Movimiento = g.Key,
                    LineasDinero = g.Where(d =>
                        (g.Key.TipoMovimiento == TipoMovimientoFinanciero.INGRESO && d.TipoLinea == TipoLineaContable.HABER) ||
                        (g.Key.TipoMovimiento == TipoMovimientoFinanciero.EGRESO && d.TipoLinea == TipoLineaContable.DEBE)
                    ).ToList()
                })
                .ToList();

            // Purchases are picked by FechaRegistro, not by payment date, and voided ones are
            // excluded in both spellings.
            var comprasPeriodo = await _db.Compras
                .AsNoTracking()
                .Where(c => c.FechaRegistro >= inicioNorm && c.FechaRegistro <= finNorm && c.EstadoPago != "Anulada" && c.EstadoPago != "ANULADA")
                .ToListAsync();

            // Only expenses with Estado true are used; their amounts are taken further down from
            // the matching finance movements, not from the expense rows.
            var gastosEntidades = await _db.Gastos
                .Include(g => g.Categoria)
                .AsNoTracking()
                .Where(g => g.FechaRegistro >= inicioNorm && g.FechaRegistro <= finNorm && g.Estado)
                .ToListAsync();

            // A cost linked to an expense is already counted through that expense's movement.
            var costosLogistica = await _db.CostosAdicionales
                .AsNoTracking()
                .Where(c => c.FechaRegistro >= inicioNorm && c.FechaRegistro <= finNorm && c.IdGasto == null)
                .ToListAsync();

            // 1. Ingresos por forma de pago
            var mapIngresos = new Dictionary<string, decimal>();

            foreach (var grupo in gruposPeriodo.Where(g => g.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.INGRESO))
            {
                if (grupo.LineasDinero.Any())
                {
                    foreach (var dinero in grupo.LineasDinero)
                    {
                        // A line with no payment method, or a blank name, is booked as Efectivo.
                        string nombre = !string.IsNullOrWhiteSpace(dinero.FormaPago?.Nombre)
                            ? dinero.FormaPago.Nombre
                            : "Efectivo";

                        // MontoBase is used when positive; otherwise Monto is converted with the
                        // line's TasaCambio.
                        decimal monto = dinero.MontoBase > 0
                            ? dinero.MontoBase
                            : _conversor.ConvertirConTasa(dinero.Monto, dinero.TasaCambio);

                        if (!mapIngresos.ContainsKey(nombre)) mapIngresos[nombre] = 0;
                        mapIngresos[nombre] += monto;
                    }
                }
                else if (grupo.Movimiento.MontoTotal > 0)
                {
                    // An income movement with no money line but a positive MontoTotal goes
                    // entirely to Efectivo, so its amount still reaches the total.
                    string nombreFallback = "Efectivo";
                    if (!mapIngresos.ContainsKey(nombreFallback)) mapIngresos[nombreFallback] = 0;
                    mapIngresos[nombreFallback] += grupo.Movimiento.MontoTotal;
                }
            }

            // Fallback tradicional
            if (!mapIngresos.Any())
            {
                // Runs only when no income at all was found. It sums paid, non-voided sales of the
                // range; the nullable cast lets an empty set come back as null, which ?? turns
                // into 0.
                var ventasContado = await _db.Ventas
                    .AsNoTracking()
                    .Where(v => v.FechaVenta >= inicioNorm && v.FechaVenta <= finNorm && v.Estado != "ANULADA" && v.EstadoPago == "PAGADO")
                    .SumAsync(v => (decimal?)v.TotalFinal) ?? 0;

                // Kept under its own key, which the badge rule below still shows as primary
                // because it contains Contado.
                if (ventasContado > 0)
                    mapIngresos["Contado Efectivo"] = ventasContado;
            }

            decimal totalIngresos = mapIngresos.Values.Sum();

            // 2. Egresos por categoría
            var mapEgresos = new Dictionary<string, decimal>();
            // Expense movements are split so that each source counts once. GASTO movements go
            // through the expense rows, COMPRA movements are skipped because purchases come from
            // the Compras table, and the rest are keyed by description.
            var gruposEgreso = gruposPeriodo.Where(g => g.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.EGRESO).ToList();

            // Agrupar gastos operativos por categoría de gasto
            var gruposFinMovs = gruposEgreso.Where(g => g.Movimiento.ModuloOrigen == ModuloOrigen.GASTO).ToList();
            foreach (var g in gastosEntidades)
            {
                // Blank category names fall back to Operativos Generales, and names are trimmed so
                // that "Luz " and "Luz" share one bucket.
                string cat = string.IsNullOrWhiteSpace(g.Categoria?.Nombre) ? "Operativos Generales" : g.Categoria.Nombre.Trim();
                
                // The amount is the MontoTotal of each GASTO movement whose ReferenciaId is this
                // expense's id. An expense with no such movement still creates its category at 0,
                // which the final list drops.
                var movsGasto = gruposFinMovs.Where(x => x.Movimiento.ReferenciaId == g.IdGasto);
                decimal monto = movsGasto.Sum(x => x.Movimiento.MontoTotal);
                
                if (!mapEgresos.ContainsKey(cat)) mapEgresos[cat] = 0;
                mapEgresos[cat] += monto;
            }

            // Agrupar costos logísticos
            foreach (var c in costosLogistica)
            {
                // A blank CategoriaCosto goes to Fletes y Logística; names are trimmed as for
                // expenses.
                string cat = string.IsNullOrWhiteSpace(c.CategoriaCosto) ? "Fletes y Logística" : c.CategoriaCosto.Trim();
                if (!mapEgresos.ContainsKey(cat)) mapEgresos[cat] = 0;
                mapEgresos[cat] += c.Monto;
            }

            // Compras de mercancía
            decimal comprasMontoPagado = comprasPeriodo
                .Where(c => c.EstadoPago == "Pagado" || c.EstadoPago == "PAGADO")
                .Sum(c => c.MontoPagado > 0 ? c.MontoPagado : c.MontoTotalFactura);

            // Only purchases marked paid count, each with MontoPagado when positive and its
            // invoice total otherwise.
            if (comprasMontoPagado > 0)
            {
                // Assigned rather than added, so a bucket already named Compras Mercancía from the
                // loops above is replaced by this amount.
                mapEgresos["Compras Mercancía"] = comprasMontoPagado;
            }

            // Otros egresos manuales
            foreach (var grupo in gruposEgreso.Where(x => x.Movimiento.ModuloOrigen != ModuloOrigen.GASTO && x.Movimiento.ModuloOrigen != ModuloOrigen.COMPRA))
            {
                // Other expense movements are keyed by their Descripcion exactly as stored,
                // untrimmed, or by Otros Egresos when it is blank; movements with the same text
                // merge into one bucket.
                string cat = string.IsNullOrWhiteSpace(grupo.Movimiento.Descripcion) ? "Otros Egresos" : grupo.Movimiento.Descripcion;
                if (!mapEgresos.ContainsKey(cat)) mapEgresos[cat] = 0;
                mapEgresos[cat] += grupo.Movimiento.MontoTotal;
            }

            decimal totalEgresos = mapEgresos.Values.Sum();

            // Buckets of zero or less are dropped and the rest sorted largest first. Each share is
            // rounded to one decimal, so 250 of 1,000 gives 25.0. Names containing Efectivo or
            // Contado, in any case, get the primary badge.
            var listaIngresos = mapIngresos
                .Where(kv => kv.Value > 0)
                .OrderByDescending(kv => kv.Value)
                .Select(kv => new DashboardDesgloseFormaPagoDTO
                {
                    FormaPago = kv.Key,
                    Monto = kv.Value,
                    Porcentaje = totalIngresos > 0 ? Math.Round((kv.Value / totalIngresos) * 100, 1) : 0,
                    ColorBadge = kv.Key.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) ||
                                 kv.Key.Contains("Contado", StringComparison.OrdinalIgnoreCase) ? "primary" : "secondary"
                })
                .ToList();

            // Same shaping for expenses: any category containing Compras is marked primary and
            // every other one warning.
            var listaEgresos = mapEgresos
                .Where(kv => kv.Value > 0)
                .OrderByDescending(kv => kv.Value)
                .Select(kv => new DashboardDesgloseGastoCategoriaDTO
                {
                    Categoria = kv.Key,
                    Monto = kv.Value,
                    Porcentaje = totalEgresos > 0 ? Math.Round((kv.Value / totalEgresos) * 100, 1) : 0,
                    ColorBadge = kv.Key.Contains("Compras", StringComparison.OrdinalIgnoreCase) ? "primary" : "warning"
                })
                .ToList();

            // 3. Serie de Saldo Neto Acumulado diario
            int totalDias = (fin.Date - inicio.Date).Days + 1;
            // The opening balance covers all money lines up to one tick before the range, with no
            // lower bound. Incoming MontoBase is added and outgoing MontoBase subtracted, without
            // the conversion fallback used for the totals.
            var movsPreviosRows = await ObtenerLineasDineroAsync(null, inicioNorm.AddTicks(-1));
            decimal saldoPrevioBase = movsPreviosRows.Sum(d => d.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.INGRESO ? d.MontoBase : -d.MontoBase);
            // A negative opening balance starts the running series at 0 instead.
            decimal runningBalance = saldoPrevioBase > 0 ? saldoPrevioBase : 0;

            var serieDiaria = new List<DashboardFlujoDiarioDTO>();
            // Sales of the range are loaded once for the per-day income fallback inside the loop.
            var ventasRangoFlujo = await _db.Ventas
                .AsNoTracking()
                .Where(v => v.FechaVenta >= inicioNorm && v.FechaVenta <= finNorm && v.Estado != "ANULADA")
                .ToListAsync();

            // One point per calendar day from inicio to fin. If fin is before inicio, totalDias is
            // zero or negative and the series is empty.
            for (int i = 0; i < totalDias; i++)
            {
                var dia = inicioNorm.AddDays(i).Date;
                var finDia = dia.AddDays(1).AddTicks(-1);

                // Daily figures use each movement's MontoTotal and include movements with no money
                // line, so the series may not add up to the breakdown totals above.
                decimal ing = gruposPeriodo
                    .Where(g => g.Movimiento.Fecha >= dia && g.Movimiento.Fecha <= finDia && g.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.INGRESO)
                    .Sum(g => g.Movimiento.MontoTotal);

                decimal egr = gruposPeriodo
                    .Where(g => g.Movimiento.Fecha >= dia && g.Movimiento.Fecha <= finDia && g.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.EGRESO)
                    .Sum(g => g.Movimiento.MontoTotal);

                // A day with no income movement shows that day's paid sales instead, and a day
                // with no expense movement shows that day's logistics costs.
                if (ing == 0)
                    ing = ventasRangoFlujo.Where(v => v.FechaVenta.Date == dia && v.EstadoPago == "PAGADO").Sum(v => v.TotalFinal);

                if (egr == 0)
                    egr = costosLogistica.Where(c => c.FechaRegistro.Date == dia).Sum(c => c.Monto);

                decimal neto = ing - egr;
                // With an opening of 500, a day of 300 in and 100 out gives neto 200 and a running
                // balance of 700.
                runningBalance += neto;

                serieDiaria.Add(new DashboardFlujoDiarioDTO
                {
                    Fecha = dia,
                    EtiquetaFecha = dia.ToString("dd/MM"),
                    Ingresos = ing,
                    Egresos = egr,
                    SaldoNetoDia = neto,
                    SaldoAcumuladoRunning = runningBalance
                });
            }

            // FlujoNeto is taken from the breakdown totals, not from the daily series.
            return new DashboardFlujoCajaDTO
            {
                TotalIngresos = totalIngresos,
                TotalEgresos = totalEgresos,
                FlujoNeto = totalIngresos - totalEgresos,
                IngresosPorFormaPago = listaIngresos,
                EgresosPorCategoria = listaEgresos,
                SerieDiaria = serieDiaria
            };
        }

        // =============================================================================
        // 4. RENTABILIDAD POR PRODUCTO, CATEGORÍA Y CLIENTE (TOP 5)
        // =============================================================================
        public async Task<DashboardRentabilidadProductoDTO> ObtenerRentabilidadProductosAsync(DateTime inicio, DateTime fin, int top = 5)
        {
            var inicioNorm = inicio.Date;
            var finNorm = fin.Date.AddDays(1).AddTicks(-1);

            var productos = await _db.Productos
                .Include(p => p.Categoria)
                .Include(p => p.Presentaciones)
                .AsNoTracking()
                .ToListAsync();
            // Categories are loaded as well as presentations because both the product and the
            // category rankings read them.
            var dictProductos = productos.ToDictionary(p => p.IdProducto);

            var ventas = await _db.Ventas
                .Include(v => v.Cliente)
                .Include(v => v.Detalles)
                .AsNoTracking()
                .Where(v => v.FechaVenta >= inicioNorm && v.FechaVenta <= finNorm && v.Estado != "ANULADA")
                .ToListAsync();

            // A sale whose Detalles is null adds no lines.
            var detalles = ventas.SelectMany(v => v.Detalles ?? new List<DetalleVenta>()).ToList();

            // 1. Top Productos por Utilidad Bruta
            var topProductos = detalles
                .GroupBy(d => d.IdProducto)
                .Select(g =>
                {
                    // An unknown product id gives null. Its lines keep their revenue but add no
                    // cost, and its labels fall back to N/A, Producto and General.
                    Producto? p = dictProductos.GetValueOrDefault(g.Key);
                    int unidades = g.Sum(x => x.Cantidad);
                    decimal totalVenta = g.Sum(x => x.Subtotal);
                    
                    decimal cmvProd = 0m;
                    foreach (var det in g)
                    {
                        if (p != null)
                        {
                            // The line's own presentation is used. If it is not among the
                            // product's presentations, the first active one stands in; with
                            // neither, the cost is 0.
                            var presU = p.Presentaciones.FirstOrDefault(pr => pr.IdPresentacion == det.IdPresentacion)
                                        ?? p.Presentaciones.FirstOrDefault(pr => pr.Estado);
                            decimal pc = presU?.PrecioCompra ?? 0m;
                            // Presentation quantities cost the full presentation price. Otherwise
                            // units cost price divided by Unidades: 24 for a 12-unit box gives 2 a
                            // unit, so 5 units cost 10. Unlike CalcularCmv, this path has no
                            // Cantidad > 0 check.
                            if (det.CantidadPresentacion > 0)
                                cmvProd += det.CantidadPresentacion * pc;
                            else
                            {
                                decimal unit = presU != null && presU.Unidades > 0 ? pc / presU.Unidades : pc;
                                cmvProd += det.Cantidad * unit;
                            }
                        }
                    }

                    decimal ubrut = totalVenta - cmvProd;
                    decimal margenPct = totalVenta > 0 ? Math.Round((ubrut / totalVenta) * 100, 1) : 0;

                    // Products are ranked by gross profit, with ties broken by revenue. After
                    // Take, Posicion is set on each DTO from 1 to top in that order.
                    return new DashboardTopProductoUtilidadItemDTO
                    {
                        IdProducto = g.Key,
                        Codigo = p?.Codigo ?? "N/A",
                        ProductoNombre = p?.NombreProducto ?? "Producto",
                        Categoria = p?.Categoria?.Descripcion ?? "General",
                        UnidadesVendidas = unidades,
                        TotalIngreso = totalVenta,
                        TotalCMV = cmvProd,
                        UtilidadBruta = ubrut,
                        MargenBrutoPorcentaje = margenPct
                    };
                })
                .OrderByDescending(x => x.UtilidadBruta)
                .ThenByDescending(x => x.TotalIngreso)
                .Take(top)
                .Select((item, idx) => { item.Posicion = idx + 1; return item; })
                .ToList();

            // 2. Top Categorías por Volumen de Venta / Utilidad
            var topCategorias = detalles
                .GroupBy(d => dictProductos.GetValueOrDefault(d.IdProducto)?.Categoria?.Descripcion ?? "Sin Categoría")
                .Select(g =>
                {
                    // Groups are keyed by the product category's Descripcion, so unknown products
                    // and products without a category all fall under Sin Categoría.
                    int unidades = g.Sum(x => x.Cantidad);
                    decimal venta = g.Sum(x => x.Subtotal);
                    
                    decimal cmv = 0m;
                    foreach (var det in g)
                    {
                        Producto? p = dictProductos.GetValueOrDefault(det.IdProducto);
                        if (p != null)
                        {
                            var presU = p.Presentaciones.FirstOrDefault(pr => pr.IdPresentacion == det.IdPresentacion)
                                        ?? p.Presentaciones.FirstOrDefault(pr => pr.Estado);
                            decimal pc = presU?.PrecioCompra ?? 0m;
                            // Same costing rule as the product ranking, written as one expression.
                            cmv += det.CantidadPresentacion > 0 ? det.CantidadPresentacion * pc : det.Cantidad * (presU != null && presU.Unidades > 0 ? pc / presU.Unidades : pc);
                        }
                    }

                    // Categories are ranked by estimated profit only, with no tie-breaker, and
                    // numbered from 1 after Take.
                    return new DashboardTopCategoriaItemDTO
                    {
                        Categoria = g.Key,
                        UnidadesVendidas = unidades,
                        TotalVenta = venta,
                        UtilidadEstimada = venta - cmv
                    };
                })
                .OrderByDescending(x => x.UtilidadEstimada)
                .Take(top)
                .Select((item, idx) => { item.Posicion = idx + 1; return item; })
                .ToList();

            // 3. Top Clientes
            var topClientes = ventas
                .Where(v => v.IdCliente.HasValue && v.Cliente != null)
                .GroupBy(v => new { v.IdCliente, Nombre = v.Cliente!.NombreCompleto })
                .Select(g => new DashboardTopClienteItemDTO
                {
                    IdCliente = g.Key.IdCliente,
                    ClienteNombre = g.Key.Nombre,
                    TotalComprasRealizadas = g.Count(),
                    TotalComprado = g.Sum(v => v.TotalFinal)
                })
                .OrderByDescending(x => x.TotalComprado)
                .Take(top)
                .Select((item, idx) => { item.Posicion = idx + 1; return item; })
                .ToList();

            // TopClientes holds only sales with both IdCliente and a loaded Cliente, ranks
            // customers by their summed TotalFinal and counts their sales in
            // TotalComprasRealizadas.
            return new DashboardRentabilidadProductoDTO
            {
                TopProductosPorUtilidad = topProductos,
                TopCategorias = topCategorias,
                TopClientes = topClientes
            };
        }

        // =============================================================================
        // 5. FUGAS DE CAPITAL (MERMAS, GASTOS ALTOS, ESTANCADOS)
        // =============================================================================
        public async Task<DashboardFugasCapitalDTO> ObtenerFugasCapitalAsync(DateTime inicio, DateTime fin)
        {
            var inicioNorm = inicio.Date;
            var finNorm = fin.Date.AddDays(1).AddTicks(-1);

            // 1. Pérdidas por Merma
            var perdidas = await _db.PerdidasProductos
                .Include(p => p.Detalles)
                .AsNoTracking()
                .Where(p => p.FechaRegistro >= inicioNorm && p.FechaRegistro <= finNorm && p.Estado != "ANULADA")
                .ToListAsync();

            // Each loss record counts its CostoTotalEstimado when that is positive, otherwise the
            // sum of its lines' SubtotalCosto; this is the same rule as
            // CalcularPerdidasInventarioAsync.
            decimal totalPerdidas = perdidas.Sum(p => p.CostoTotalEstimado > 0 ? p.CostoTotalEstimado : p.Detalles.Sum(d => d.SubtotalCosto));

            // The range's loss lines are grouped by product and the three costliest kept.
            var topMermados = perdidas
                .SelectMany(p => p.Detalles)
                .GroupBy(d => d.IdProducto)
                .Select(g =>
                {
                    // Name and presentation come from the product's first loss line, and a blank
                    // description gives Producto #id. MotivoFrecuente is the first non-blank
                    // Observacion in line order, or Merma / Rotura.
                    var det = g.First();
                    return new DashboardMermaProductoItemDTO
                    {
                        IdProducto = g.Key,
                        ProductoNombre = !string.IsNullOrWhiteSpace(det.DescripcionPresentacion) ? det.DescripcionPresentacion : $"Producto #{g.Key}",
                        Presentacion = det.DescripcionPresentacion,
                        UnidadesPerdidas = g.Sum(x => x.Cantidad),
                        CostoTotalPerdida = g.Sum(x => x.SubtotalCosto),
                        MotivoFrecuente = g.Select(x => x.Observacion).FirstOrDefault(o => !string.IsNullOrWhiteSpace(o)) ?? "Merma / Rotura"
                    };
                })
                .OrderByDescending(x => x.CostoTotalPerdida)
                .Take(3)
                .ToList();

            // 2. Gastos por Categoría
            var gastos = await _db.Gastos
                .Include(g => g.Categoria)
                .AsNoTracking()
                .Where(g => g.FechaRegistro >= inicioNorm && g.FechaRegistro <= finNorm && g.Estado)
                .ToListAsync();

            // Obtenemos montos reales de gastos desde la tabla de movimientos financieros
            var lineasRango = await ObtenerLineasDineroAsync(inicioNorm, finNorm);
            // One entry per GASTO expense movement, holding its referenced expense id and its
            // MontoTotal. It is built from money lines, so a movement without one is absent.
            var movsGastos = lineasRango
                .Where(d => d.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.EGRESO && d.Movimiento.ModuloOrigen == ModuloOrigen.GASTO)
                .GroupBy(d => d.Movimiento)
                .Select(g => new
                {
                    Entidad = g.Key.ReferenciaId,
                    MontoTotal = g.Key.MontoTotal
                })
                .ToList();

            // The share uses every expense movement as the base, including ones not tied to an
            // active expense in range, so the shares may add up to less than 100.
            decimal totalGastoMonto = movsGastos.Sum(m => m.MontoTotal);

            var topCategoriasGasto = gastos
                .GroupBy(g => !string.IsNullOrWhiteSpace(g.Categoria?.Nombre) ? g.Categoria!.Nombre!.Trim() : "General")
                .Select(g =>
                {
                    // A category's amount is the MontoTotal of the movements whose ReferenciaId is
                    // one of its expense ids; CantidadRegistros counts expenses, not movements.
                    var idsGasto = g.Select(x => x.IdGasto).ToHashSet();
                    decimal monto = movsGastos.Where(m => idsGasto.Contains(m.Entidad)).Sum(m => m.MontoTotal);

                    return new DashboardGastoCategoriaItemDTO
                    {
                        Categoria = g.Key,
                        MontoTotal = monto,
                        PorcentajeDelTotal = totalGastoMonto > 0 ? Math.Round((monto / totalGastoMonto) * 100, 1) : 0,
                        CantidadRegistros = g.Count()
                    };
                })
                .OrderByDescending(x => x.MontoTotal)
                .Take(3)
                .ToList();

            // 3. Productos Estancados (Sin venta en 30 días)
            var hoy = DateTime.Today;
            // The cut-off is 30 days before today and does not depend on the requested range.
            var corte30Dias = hoy.AddDays(-30);

            // Distinct product ids with at least one line in a non-voided sale dated on or after
            // the cut-off, projected to ids only.
            var idsVendidos = await _db.DetallesVenta
                .Where(d => d.Venta != null && d.Venta.FechaVenta >= corte30Dias && d.Venta.Estado != "ANULADA")
                .Select(d => d.IdProducto)
                .Distinct()
                .ToListAsync();

            var idsVendidosSet = idsVendidos.ToHashSet();

            // EF translates Contains on the in-memory set into the SQL filter. Only active
            // products with stock and no recent sale are read, the three largest stocks first.
            var productosEstancados = await _db.Productos
                .Include(p => p.Presentaciones)
                .AsNoTracking()
                .Where(p => p.Estado && p.StockActual > 0 && !idsVendidosSet.Contains(p.IdProducto))
                .OrderByDescending(p => p.StockActual)
                .Take(3)
                .ToListAsync();

            var listaEstancados = productosEstancados.Select(p =>
            {
                // Unit cost uses the first active presentation with a positive purchase price,
                // divided by Unidades when positive: stock 40 at 24 for 12 units ties up 80.
                // Without such a presentation the capital is 0.
                var presU = p.Presentaciones.FirstOrDefault(pr => pr.Estado && pr.PrecioCompra > 0);
                decimal cU = presU != null && presU.Unidades > 0 ? presU.PrecioCompra / presU.Unidades : presU?.PrecioCompra ?? 0m;

                // DiasSinVentas is the 30-day window length for every product, not a count per
                // product.
                return new DashboardProductoEstancadoItemDTO
                {
                    IdProducto = p.IdProducto,
                    Codigo = p.Codigo ?? "-",
                    ProductoNombre = p.NombreProducto,
                    StockActual = p.StockActual,
                    CapitalInmovilizado = p.StockActual * cU,
                    DiasSinVentas = 30
                };
            }).ToList();

            return new DashboardFugasCapitalDTO
            {
                TotalPerdidasMermas = totalPerdidas,
                TopProductosMermados = topMermados,
                TopCategoriasGasto = topCategoriasGasto,
                ProductosEstancados = listaEstancados
            };
        }

        // =============================================================================
        // 6. ALERTAS ACCIONABLES OPERATIVAS
        // =============================================================================
        public async Task<DashboardAlertasAccionablesDTO> ObtenerAlertasAccionablesAsync()
        {
            // At most four alerts, one of each kind, each added only when its query finds
            // something.
            var alertas = new List<DashboardAlertaItemDTO>();
            var hoy = DateTime.Today;

            // 1. Stock Crítico
            var productosCriticos = await _db.Productos
                .AsNoTracking()
                .Where(p => p.Estado && p.StockActual <= 5)
                .OrderBy(p => p.StockActual)
                .Take(4)
                .ToListAsync();

            // The threshold is 5 units, and up to four products are loaded lowest stock first.
            // Severity, title and the count in the text come from the first product, so one at 0
            // makes the alert CRITICA; all ids are passed as a comma-separated string.
            if (productosCriticos.Any())
            {
                var ids = string.Join(",", productosCriticos.Select(p => p.IdProducto));
                var primerProd = productosCriticos.First();
                alertas.Add(new DashboardAlertaItemDTO
                {
                    Tipo = "STOCK_CRITICO",
                    Severidad = primerProd.StockActual == 0 ? "CRITICA" : "ALTA",
                    Titulo = primerProd.StockActual == 0 ? $"Quiebre de Stock: {primerProd.NombreProducto}" : $"Stock Crítico: {primerProd.NombreProducto}",
                    Descripcion = $"{productosCriticos.Count} producto(s) en o por debajo del umbral mínimo de seguridad ({primerProd.StockActual} rest).",
                    AccionLabel = "Generar Compra",
                    AccionRuta = "/compras/nueva",
                    Parametros = new Dictionary<string, object> { { "productos", ids } }
                });
            }

            // 2. Facturas / Créditos Vencidos
            var ventasVencidas = await _db.Ventas
                .Include(v => v.Cliente)
                .AsNoTracking()
                .Where(v => (v.EstadoPago == "PENDIENTE" || v.EstadoPago == "PARCIAL") &&
                            v.Estado != "ANULADA" && v.FechaVencimiento.HasValue && v.FechaVencimiento.Value.Date < hoy)
                .OrderBy(v => v.FechaVencimiento)
                .Take(3)
                .ToListAsync();

            // Sales are ordered oldest due date first, and only the first of the three loaded is
            // reported.
            if (ventasVencidas.Any())
            {
                var v = ventasVencidas.First();
                decimal saldo = v.MontoPendiente > 0 ? v.MontoPendiente : Math.Max(0m, v.TotalFinal - v.MontoPagado);
                // Days overdue count from today: due 20 days ago gives 20, above 15, so CRITICA,
                // while 10 days stays ALTA.
                int diasMora = (hoy - v.FechaVencimiento!.Value.Date).Days;

                alertas.Add(new DashboardAlertaItemDTO
                {
                    Tipo = "CREDITO_VENCIDO",
                    Severidad = diasMora > 15 ? "CRITICA" : "ALTA",
                    Titulo = $"Crédito Vencido: {v.Cliente?.NombreCompleto ?? "Cliente"} ({v.NumeroComprobante})",
                    Descripcion = $"Saldo de $ {saldo:N2} vencido hace {diasMora} días ({v.FechaVencimiento:dd/MM/yyyy}).",
                    AccionLabel = "Gestionar Cobro",
                    AccionRuta = $"/clientes/{v.IdCliente.GetValueOrDefault()}/cobros",
                    Parametros = new Dictionary<string, object> { { "idVenta", v.IdVenta } }
                });
            }

            // 3. Compras / Facturas de Proveedores próximas a vencer
            var limite7Dias = hoy.AddDays(7);
            var compromisosProximos = await _db.Compras
                .Include(c => c.Proveedor)
                .AsNoTracking()
                .Where(c => (c.EstadoPago == "Pendiente" || c.EstadoPago == "Parcial" || c.EstadoPago == "PENDIENTE" || c.EstadoPago == "PARCIAL") &&
                             c.EstadoPago != "Anulada" && c.EstadoPago != "ANULADA" && c.FechaVencimiento.HasValue &&
                             c.FechaVencimiento.Value.Date >= hoy && c.FechaVencimiento.Value.Date <= limite7Dias)
                .OrderBy(c => c.FechaVencimiento)
                .Take(3)
                .ToListAsync();

            // Only the invoice due soonest within the next seven days is reported.
            if (compromisosProximos.Any())
            {
                var c = compromisosProximos.First();
                decimal saldo = c.MontoPendiente > 0 ? c.MontoPendiente : Math.Max(0m, c.MontoTotalFactura - c.MontoPagado);
                // An invoice due today gives 0 days. From 0 to 2 days the severity is ALTA, and
                // from 3 to 7 it is MEDIA.
                int diasRestantes = (c.FechaVencimiento!.Value.Date - hoy).Days;

                alertas.Add(new DashboardAlertaItemDTO
                {
                    Tipo = "FACTURA_POR_VENCER",
                    Severidad = diasRestantes <= 2 ? "ALTA" : "MEDIA",
                    Titulo = $"Factura por Vencer: {c.Proveedor?.RazonSocial ?? "Proveedor"}",
                    Descripcion = $"Compromiso de $ {saldo:N2} vence en {diasRestantes} días ({c.FechaVencimiento:dd/MM/yyyy}).",
                    AccionLabel = "Pagar Factura",
                    AccionRuta = $"/compras/{c.IdCompra}/pagar",
                    Parametros = new Dictionary<string, object> { { "idCompra", c.IdCompra } }
                });
            }

            // 4. Alerta de Caja Descuadrada
            var sesiones = await _caja.ObtenerSesionesAsync(new FiltroCajaDto());
            // Sessions come from the repository with a default filter. Among those with a non-zero
            // Diferencia, above or below, the most recently opened one is reported.
            var ultimaSesion = sesiones
                .Where(s => s.Diferencia != 0)
                .OrderByDescending(s => s.FechaApertura)
                .FirstOrDefault();

            if (ultimaSesion != null)
            {
                // Any session state other than Abierta is shown as Cerrada.
                string estado = ultimaSesion.Estado == EstadoSesionCaja.Abierta ? "Abierta" : "Cerrada";
                alertas.Add(new DashboardAlertaItemDTO
                {
                    Tipo = "CAJA_DESCUADRADA",
                    Severidad = "ALTA",
                    Titulo = $"Descuadre de Caja (Turno #{ultimaSesion.IdSesion})",
                    Descripcion = $"Diferencia detectada de $ {ultimaSesion.Diferencia:N2} en conteo ({estado}).",
                    AccionLabel = "Ver Arqueo",
                    AccionRuta = "/caja/sesiones",
                    Parametros = new Dictionary<string, object> { { "idSesion", ultimaSesion.IdSesion } }
                });
            }

            return new DashboardAlertasAccionablesDTO { Alertas = alertas };
        }

        // ---------------------------------------------------------------------
        // MÉTODOS AUXILIARES COMPARTIDOS
        // ---------------------------------------------------------------------
        private async Task<List<DetalleMovimiento>> ObtenerLineasDineroAsync(DateTime? desde, DateTime? hasta)
        {
            // Null bounds are passed on unchanged; ObtenerFlujoCajaAsync passes a null start to
            // read every line before its range.
            var filtro = new FiltroReporteDto { Desde = desde, Hasta = hasta };
            var lineas = await _finanzas.ObtenerDetallesAsync(filtro);

            // Keeps only the money side of each movement, the HABER lines of incomes and the DEBE
            // lines of expenses, so callers sum one side of each entry.
            return lineas.Where(d =>
                    (d.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.INGRESO && d.TipoLinea == TipoLineaContable.HABER) ||
                    (d.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.EGRESO && d.TipoLinea == TipoLineaContable.DEBE))
                .ToList();
        }

        /// <summary>
        /// Sums the purchase cost of the goods sold. Each line is priced by its own presentation,
        /// else the product's first active one, else 0. Presentation quantities cost the full
        /// price, and plain units cost price divided by Unidades: 30 units of a 12-unit pack at 12
        /// cost 30. Sales with no loaded lines, products missing from the dictionary and lines with
        /// no positive quantity add nothing.
        /// </summary>
        private static decimal CalcularCmv(List<Venta> ventas, Dictionary<int, Producto> dictProductos)
        {
            decimal cmvTotal = 0m;
            foreach (var v in ventas)
            {
                if (v.Detalles == null) continue;
                foreach (var det in v.Detalles)
                {
                    if (!dictProductos.TryGetValue(det.IdProducto, out var p)) continue;

                    var presU = p.Presentaciones.FirstOrDefault(pr => pr.IdPresentacion == det.IdPresentacion)
                                ?? p.Presentaciones.FirstOrDefault(pr => pr.Estado);

                    decimal pc = presU?.PrecioCompra ?? 0m;

                    if (det.CantidadPresentacion > 0)
                        cmvTotal += det.CantidadPresentacion * pc;
                    else if (det.Cantidad > 0)
                    {
                        decimal unitCost = presU != null && presU.Unidades > 0 ? pc / presU.Unidades : pc;
                        cmvTotal += det.Cantidad * unitCost;
                    }
                }
            }
            return cmvTotal;
        }

        /// <summary>
        /// Operating expenses are the base amount of each GASTO expense money line in range, plus
        /// additional costs without IdGasto. Line amounts are summed here, whereas the cash-flow
        /// categories use each movement's MontoTotal.
        /// </summary>
        private async Task<decimal> CalcularGastosOperativosAsync(DateTime inicio, DateTime fin)
        {
            var lineasRango = await ObtenerLineasDineroAsync(inicio, fin);

            decimal gastosDeOperaciones = lineasRango
                .Where(d => d.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.EGRESO && d.Movimiento.ModuloOrigen == ModuloOrigen.GASTO)
                .Sum(d => d.MontoBase > 0 ? d.MontoBase : _conversor.ConvertirConTasa(d.Monto, d.TasaCambio));

            decimal costosAdicionales = await _db.CostosAdicionales
                .AsNoTracking()
                .Where(c => c.FechaRegistro >= inicio && c.FechaRegistro <= fin && c.IdGasto == null)
                .SumAsync(c => (decimal?)c.Monto) ?? 0;

            return gastosDeOperaciones + costosAdicionales;
        }

        /// <summary>
        /// Losses are the non-voided loss records of the range, each valued by its estimated total
        /// or, when that is not positive, by its lines' cost subtotals.
        /// </summary>
        private async Task<decimal> CalcularPerdidasInventarioAsync(DateTime inicio, DateTime fin)
        {
            var pRows = await _db.PerdidasProductos
                .Include(p => p.Detalles)
                .AsNoTracking()
                .Where(p => p.FechaRegistro >= inicio && p.FechaRegistro <= fin && p.Estado != "ANULADA")
                .ToListAsync();

            return pRows.Sum(p => p.CostoTotalEstimado > 0 ? p.CostoTotalEstimado : p.Detalles.Sum(d => d.SubtotalCosto));
        }

        /// <summary>
        /// Collected cash is the sum of incoming money lines from sales and credit collections in
        /// range, using MontoBase or the converted amount. When that sum is 0, the PAGADO sales
        /// passed in, which are the caller's sales for the same period, are used instead.
        /// </summary>
        private async Task<decimal> CalcularCobradoRealCajaAsync(DateTime inicio, DateTime fin, List<Venta> ventas)
        {
            var lineasRango = await ObtenerLineasDineroAsync(inicio, fin);

            decimal cobradoReal = lineasRango
                .Where(d => d.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.INGRESO && d.Movimiento.ModuloOrigen is ModuloOrigen.VENTA or ModuloOrigen.COBRO_CREDITO)
                .Sum(d => d.MontoBase > 0 ? d.MontoBase : _conversor.ConvertirConTasa(d.Monto, d.TasaCambio));

            if (cobradoReal == 0)
            {
                var ventasContado = ventas.Where(v => v.EstadoPago == "PAGADO").Sum(v => v.TotalFinal);
                if (ventasContado > 0) cobradoReal = ventasContado;
            }

            return cobradoReal;
        }

        /// <summary>
        /// Percentage change, rounded to one decimal: 150 against 100 gives 50.0 and 80 against 100
        /// gives -20.0. With a previous value of zero or below no ratio is taken; a positive
        /// current value reports 100 and anything else 0, so a loss turning into a profit of 20
        /// shows 100.
        /// </summary>
        private static decimal CalcularVariacionPct(decimal actual, decimal anterior)
        {
            if (anterior > 0)
                return Math.Round(((actual - anterior) / anterior) * 100, 1);
            return actual > 0 ? 100 : 0;
        }
    }
}
