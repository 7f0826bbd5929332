/*
 * Reads and writes purchasing data through one EF Core context: suppliers, countries, purchases
 * and their lines, shipping companies, supplier platforms and purchase quotations. Reads are
 * tracking-free and are then enriched in memory, for example with each purchase's extra-cost total
 * or with a landed-cost comparison of one product across pending quotations. Each call here that
 * saves the context goes through the private SaveChangesAsync, which checks the license state
 * first. Some order operations are handed to the purchase service. Adding an extra cost as an
 * expense commits the category, expense and extra cost in one transaction, then registers the cash
 * outflow against a cash session. Voiding a purchase first checks payment dates and closed
 * sessions through the finance gateway and cash repository, and only then reverses stock.
 */
using Microsoft.EntityFrameworkCore;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Abastecimiento;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Logistica;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.DTOs.Abastecimiento;
using OBBETIX.StoreLogic.Services.Abastecimiento;
using OBBETIX.StoreLogic.Services.Finanzas;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Licensing.Servicios;
using DetalleMovimiento = OBBETIX.StoreLogic.Entities.Finanzas.DetalleMovimiento;

namespace OBBETIX.Desktop.Services.Abastecimiento;

/// <summary>
/// All methods share the injected context, so an entity loaded with tracking by one call stays in
/// its change tracker for later calls on the same instance, and the next save writes whatever is
/// pending there.
/// </summary>
public class AbastecimientoCrudService : IAbastecimientoCrudService
{
    /// <summary>
    /// Queries with AsNoTracking do not attach their results. Upserts, deletes and voids load
    /// tracked entities and persist them through SaveChangesAsync.
    /// </summary>
    private readonly StoreDbContext _dbContext;
    /// <summary>
    /// Order operations are delegated to this service: state changes, tracking data, extra costs,
    /// suggested concepts and the landed-cost calculation.
    /// </summary>
    private readonly ICompraService _compraService;
    private readonly IConversorMoneda _conversorMoneda;
    private readonly ICajaRepository _cajaRepository;
    private readonly IMovimientoFinancieroService _movimientoFinancieroService;
    /// <summary>
    /// Reads financial movements by origin module and id. It supplies the expense totals, the
    /// payment recalculation and the checks made before voiding a purchase.
    /// </summary>
    private readonly IFinanzasModuleGateway _finanzas;
    private readonly ZenvaRa.Finanzas.Shared.Services.IFormaPagoService _formaPagoService;
    /// <summary>
    /// Its EnsureWritable check runs before the saves in this class and at the start of the
    /// expense-backed extra-cost path.
    /// </summary>
    private readonly ILicenciaStateService _licenciaState;

    public AbastecimientoCrudService(
        StoreDbContext dbContext,
        ICompraService compraService,
        ILandedCostCalculatorService landedCostCalculator,
        IConversorMoneda conversorMoneda,
        ICajaRepository cajaRepository,
        IMovimientoFinancieroService movimientoFinancieroService,
        IFinanzasModuleGateway finanzas,
        ZenvaRa.Finanzas.Shared.Services.IFormaPagoService formaPagoService,
        ILicenciaStateService licenciaState)
    {
        _dbContext = dbContext;
        _compraService = compraService;
        _conversorMoneda = conversorMoneda;
        _cajaRepository = cajaRepository;
        _movimientoFinancieroService = movimientoFinancieroService;
        _finanzas = finanzas;
        _formaPagoService = formaPagoService;
        _licenciaState = licenciaState;
    }
    // ==========================================
    // MÓDULO COMPRAS - PROVEEDORES Y PAISES
    // ==========================================

    private async Task SaveChangesAsync()
    {
        // In every path that uses this helper, the license check comes before the save.
        _licenciaState.EnsureWritable();
        await _dbContext.SaveChangesAsync();
    }

    public async Task<List<Proveedor>> GetProveedoresAsync()
    {
        // Country and platform are included so callers can show their names. Because the list is
        // not tracked, edits to these objects are only saved when one is passed back to
        // UpsertProveedorAsync.
        return await _dbContext.Proveedores
            .Include(p => p.Pais)
            .Include(p => p.Plataforma)
            .AsNoTracking()
            .OrderBy(p => p.RazonSocial)
            .ToListAsync();
    }

    /// <summary>
    /// Returns null when no supplier has the given id, even though the return type is not marked
    /// nullable.
    /// </summary>
    public async Task<Proveedor> GetProveedorByIdAsync(int idProveedor)
    {
        return await _dbContext.Proveedores
            .Include(p => p.Pais)
            .Include(p => p.Plataforma)
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.IdProveedor == idProveedor);
    }

    /// <summary>
    /// An id of 0 means a new supplier. For any other id, the method updates in this order: a
    /// locally tracked copy, then a copy loaded from the database, and only then the incoming
    /// object attached as modified.
    /// </summary>
    public async Task UpsertProveedorAsync(Proveedor proveedor)
    {
        if (proveedor.IdProveedor == 0)
        {
            // The registration time is set only on insert. The update paths copy every scalar
            // value from the incoming object, FechaRegistro included, through SetValues or Update.
            proveedor.FechaRegistro = System.DateTime.Now;
            // Evitar rastreo de navegación inválida (clave foránea 0)
            proveedor.Pais = null;
            proveedor.Plataforma = null;
            _dbContext.Proveedores.Add(proveedor);
        }
        else
        {
            // Buscar si ya está rastreado por EF para evitar el error de Tracking Conflict
            var tracked = _dbContext.Proveedores.Local.FirstOrDefault(p => p.IdProveedor == proveedor.IdProveedor);
            // Another instance with the same key is already tracked. Its values are overwritten
            // from the incoming object, and the incoming object is never attached.
            if (tracked != null)
            {
                // When the caller passed the tracked instance itself, its edits are already in the
                // change tracker and nothing needs copying.
                if (!ReferenceEquals(tracked, proveedor))
                {
                    _dbContext.Entry(tracked).CurrentValues.SetValues(proveedor);
                }
            }
            else
            {
                // This query tracks the loaded row, so SetValues marks as modified only the
                // columns whose values actually differ.
                var existing = await _dbContext.Proveedores.FirstOrDefaultAsync(p => p.IdProveedor == proveedor.IdProveedor);
                if (existing != null)
                {
                    _dbContext.Entry(existing).CurrentValues.SetValues(proveedor);
                }
                else
                {
                    // The navigations are cleared so that Update attaches only the supplier and
                    // does not also attach the loaded country or platform objects.
                    proveedor.Pais = null;
                    proveedor.Plataforma = null;
                    // Update attaches the object with all of its scalar properties marked as
                    // modified, so every column is written on save.
                    _dbContext.Proveedores.Update(proveedor);
                }
            }
        }
        await SaveChangesAsync();
    }

    public async Task<bool> DeleteProveedorAsync(int idProveedor)
    {
        // FindAsync returns an already tracked instance when there is one; otherwise it queries by
        // key.
        var p = await _dbContext.Proveedores.FindAsync(idProveedor);
        // A missing id returns false without saving anything.
        if (p == null) return false;
        _dbContext.Proveedores.Remove(p);
        await SaveChangesAsync();
        return true;
    }

    public async Task<List<Pais>> GetPaisesAsync()
    {
        // The country list is sorted by name and is not tracked.
        return await _dbContext.Paises
            .AsNoTracking()
            .OrderBy(p => p.Nombre)
            .ToListAsync();
    }

    // ==========================================
    // MÓDULO COMPRAS - REFERENCIAS Y EMBARQUES
    // ==========================================

    public async Task<List<Compra>> GetComprasAsync()
    {
        // Loads every purchase, newest first, with its supplier, user, and lines with their
        // products. TotalCostosAdicionales is then filled in memory.
        var compras = await _dbContext.Compras
            .Include(c => c.Proveedor)
            .Include(c => c.Usuario)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Producto)
            .AsNoTracking()
            .OrderByDescending(c => c.FechaRegistro)
            .ToListAsync();

        // The purchases are untracked, so the total set here is only for display and is never
        // saved.
        await PopulateCostosAdicionalesComprasAsync(compras);
        return compras;
    }

    /// <summary>
    /// Devuelve las órdenes de compra activas, excluyendo LIQUIDADA y ANULADA.
    /// </summary>
    public async Task<List<Compra>> GetOrdenesCompraActivasAsync()
    {
        // Lines are included without their products. They feed the landed-cost fallback in the
        // populate step.
        var compras = await _dbContext.Compras
            .Include(c => c.Proveedor)
            .Include(c => c.Detalles)
            .Where(c => c.EstadoOrden != "LIQUIDADA" && c.EstadoOrden != "ANULADA")
            .AsNoTracking()
            .OrderByDescending(c => c.FechaRegistro)
            .ToListAsync();

        await PopulateCostosAdicionalesComprasAsync(compras);
        return compras;
    }

    public async Task<Compra> GetCompraByIdAsync(int idCompra)
    {
        // Returns null for an unknown id. Only a found purchase goes through the populate step.
        var compra = await _dbContext.Compras
            .Include(c => c.Proveedor)
            .Include(c => c.Usuario)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Producto)
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.IdCompra == idCompra);

        if (compra != null)
        {
            await PopulateCostosAdicionalesComprasAsync(new List<Compra> { compra });
        }

        return compra;
    }

    /// <summary>
    /// Sets TotalCostosAdicionales on each given purchase. It sums the extra costs with origin
    /// COMPRA, swaps in the live expense movement total where one differs, adds the platform
    /// commission, and when that gives zero or less falls back to line-level landed costs.
    /// </summary>
    private async Task PopulateCostosAdicionalesComprasAsync(List<Compra> compras)
    {
        // A null or empty list returns before any query runs.
        if (compras == null || !compras.Any()) return;

        var compraIds = compras.Select(c => c.IdCompra).ToList();

        // One query loads the extra costs for every given purchase. The id list becomes a Contains
        // filter, so no per-purchase round trips are needed.
        var costosAdicionales = await _dbContext.CostosAdicionales
            .Where(ca => ca.ModuloOrigen == "COMPRA" && compraIds.Contains(ca.ReferenciaId))
            .ToListAsync();

        // Expense ids are made distinct, so a movement shared by several costs is fetched only
        // once.
        var gastoIds = costosAdicionales
            .Where(ca => ca.IdGasto.HasValue)
            .Select(ca => ca.IdGasto!.Value)
            .Distinct()
            .ToList();

        var totalesGastos = new Dictionary<int, decimal>();

        foreach (var idGasto in gastoIds)
        {
            // Gateway calls run one at a time, one per distinct expense id.
            var movFin = await _finanzas.ObtenerPorOrigenAsync(ModuloOrigen.GASTO, idGasto);
            // Only active movements with a positive total go into the map. For any other expense,
            // the stored cost amount is kept.
            if (movFin != null && movFin.Estado && movFin.MontoTotal > 0)
            {
                totalesGastos[idGasto] = movFin.MontoTotal;
            }
        }

        // Example: a purchase has costs of 100 and 50, and the 50 is linked to an expense whose
        // movement total is 55. Since |50 − 55| = 5 > 0.01, 55 is used and the sum is 155.
        var sumasPorCompra = costosAdicionales
            .GroupBy(ca => ca.ReferenciaId)
            .ToDictionary(g => g.Key, g => g.Sum(ca =>
            {
                if (ca.IdGasto.HasValue && totalesGastos.TryGetValue(ca.IdGasto.Value, out decimal totalReal))
                {
                    // A difference of one cent or less keeps the stored amount, so rounding gaps
                    // do not replace it.
                    if (Math.Abs(ca.Monto - totalReal) > 0.01m)
                    {
                        return totalReal;
                    }
                }
                return ca.Monto;
            }));

        foreach (var compra in compras)
        {
            decimal total = 0;
            if (sumasPorCompra.TryGetValue(compra.IdCompra, out decimal adicionalOps))
            {
                total += adicionalOps;
            }

            // The commission is added even when the purchase has no extra costs.
            total += compra.MontoComisionPlataforma;

            // Fallback, used only when the total is zero or less and lines exist. Example: three
            // lines with landed unit cost 12 and quantity 10 give 360; with an invoice of 300, the
            // total becomes 60. Otherwise the total is the sum of CostoProrrateado times the
            // presentation quantity, where a quantity of zero or less counts as 1.
            if (total <= 0 && compra.Detalles.Any())
            {
                // Lines whose landed unit cost is zero or less contribute nothing to this value.
                decimal landedCostValue = compra.Detalles.Sum(d => d.CostoLandedTotalUnitario > 0 ? (d.CostoLandedTotalUnitario * d.Cantidad) : 0);
                if (landedCostValue > compra.MontoTotalFactura)
                {
                    total = landedCostValue - compra.MontoTotalFactura;
                }
                else
                {
                    total = compra.Detalles.Sum(d => d.CostoProrrateado * (d.CantidadPresentacion > 0 ? d.CantidadPresentacion : 1));
                }
            }

            compra.TotalCostosAdicionales = total;
        }
    }

    /// <summary>
    /// Registra una compra a proveedor con sus detalles.
    /// <list type="bullet">
    ///   <item><c>PrecioCosto</c> NO se fija aquí.</item>
    ///   <item><c>StockActual</c> SÍ se incrementa con la cantidad de cada detalle.</item>
    /// </list>
    /// </summary>
    public async Task<int> CrearCompraAsync(Compra compra, List<DetalleCompra> detalles)
    {
        compra.FechaRegistro = System.DateTime.Now;
        _dbContext.Compras.Add(compra);
        // Two separate saves are made. This first one assigns IdCompra; the second writes the
        // lines and the stock changes together.
        await SaveChangesAsync(); // Obtener IdCompra

        foreach (var detalle in detalles)
        {
            detalle.IdCompra = compra.IdCompra;
            _dbContext.DetallesCompra.Add(detalle);

            // Actualizar stock del producto asociado (si existe)
            var producto = await _dbContext.Productos.FirstOrDefaultAsync(p => p.IdProducto == detalle.IdProducto);
            if (producto != null)
            {
                // Stock rises by Cantidad, the same value that the price history reports as the
                // base quantity, not by the presentation count.
                producto.StockActual += detalle.Cantidad;
            }
        }

        await SaveChangesAsync();
        return compra.IdCompra;
    }

    public async Task<bool> CambiarEstadoOrdenCompraAsync(int idCompra, string nuevoEstado)
    {
        // The result comes unchanged from the purchase service.
        return await _compraService.CambiarEstadoOrdenAsync(idCompra, nuevoEstado);
    }

    public async Task<bool> ActualizarTrackingCompraAsync(int idCompra, string? empresaEnvio, string? numeroGuia, DateTime? fechaDespacho, int? diasEstimados, DateTime? fechaEstimadaLlegada)
    {
        return await _compraService.ActualizarTrackingOrdenAsync(idCompra, empresaEnvio, numeroGuia, fechaDespacho, diasEstimados, fechaEstimadaLlegada);
    }

    public async Task<List<string>> GetConceptosCostosSugeridosAsync()
    {
        return await _compraService.GetConceptosCostosHistoricosAsync();
    }

    public async Task<List<CostoAdicional>> GetCostosAdicionalesCompraAsync(int idCompra)
    {
        // Lists only costs with origin COMPRA for this purchase, oldest first.
        return await _dbContext.CostosAdicionales
            .Where(ca => ca.ModuloOrigen == "COMPRA" && ca.ReferenciaId == idCompra)
            .OrderBy(ca => ca.FechaRegistro)
            .AsNoTracking()
            .ToListAsync();
    }

    public async Task<int> AgregarCostoAdicionalCompraAsync(int idCompra, CostoAdicionalDTO dto)
    {
        return await _compraService.AgregarCostoAdicionalAOrdenAsync(idCompra, dto);
    }

    /// <summary>
    /// Builds an outflow payload with only a payment form name, a reference and the cost amount. No
    /// form id is set, so the form is later matched by name, with EFECTIVO as the default.
    /// </summary>
    public async Task<int> AgregarCostoAdicionalCompraConGastoAsync(int idCompra, CostoAdicionalDTO dto, bool registrarComoGasto = false, string formaPago = "EFECTIVO", string? referenciaPago = null)
    {
        // Delegar al método con MovimientoFinancieroData
        var movData = new ZenvaRa.Finanzas.Shared.DTOs.MovimientoFinancieroData
        {
            TipoMovimiento = "EGRESO",
            FormaPagoNombre = formaPago,
            NumeroOperacion = referenciaPago,
            Monto = dto.Monto
        };
        return await AgregarCostoAdicionalCompraConMovimientoAsync(idCompra, dto, registrarComoGasto, movData);
    }

    public async Task<int> AgregarCostoAdicionalCompraConMovimientoAsync(int idCompra, CostoAdicionalDTO dto, bool registrarComoGasto, ZenvaRa.Finanzas.Shared.DTOs.MovimientoFinancieroData movData)
    {
        // The license check runs before either branch, because both the delegated path and the
        // transactional path write data.
        _licenciaState.EnsureWritable();
        // When the cost is not to be recorded as an expense, or its amount is zero or less, it is
        // stored as a plain extra cost with no expense, transaction or movement.
        if (!registrarComoGasto || dto.Monto <= 0)
        {
            return await _compraService.AgregarCostoAdicionalAOrdenAsync(idCompra, dto);
        }

        // Operación atómica: Gasto + costo adicional dentro de una transacción.
        using var transaction = await _dbContext.Database.BeginTransactionAsync();
        try
        {
            // 1. Encontrar o crear categoría de gasto "Landed Cost"
            var nombreCatLanded = !string.IsNullOrWhiteSpace(dto.CategoriaCosto)
                ? $"Landed Cost - {dto.CategoriaCosto}"
                : "Fletes / Logística";

            // All three names are accepted and no order is given, so when several match, the
            // database decides which row comes back. Example: CategoriaCosto "Flete" also searches
            // for "Landed Cost - Flete".
            var catLanded = await _dbContext.CategoriasGastos
                .FirstOrDefaultAsync(c => c.Nombre == nombreCatLanded || c.Nombre == "Fletes / Logística" || c.Nombre == "Aduanas / Desaduanaje");

            // When no name matches, the first category of any kind is used. A new category is
            // created only when the table is empty.
            if (catLanded == null)
            {
                catLanded = await _dbContext.CategoriasGastos.FirstOrDefaultAsync();
                if (catLanded == null)
                {
                    catLanded = new CategoriaGasto
                    {
                        Nombre = nombreCatLanded,
                        EsGastoFijo = false,
                        Estado = true
                    };
                    _dbContext.CategoriasGastos.Add(catLanded);
                    // This save runs inside the open transaction, so a later rollback also removes
                    // the new category.
                    await SaveChangesAsync(); // Persistir categoría antes del gasto
                }
            }

            // 2. Registrar Gasto; el movimiento financiero se crea después.
            var gastoLanded = new Gasto
            {
                IdUsuario = 1,
                IdCategoria = catLanded.IdCategoria,
                Descripcion = $"[Orden #{idCompra}] {dto.Concepto}: {dto.Descripcion}",
                FechaRegistro = DateTime.Now,
                Estado = true,
                IdCompra = idCompra,
                CategoriaCostoLanded = dto.CategoriaCosto
            };
            _dbContext.Gastos.Add(gastoLanded);
            // Saving inside the transaction yields the expense id. That id is needed both to link
            // the extra cost and as the movement's reference.
            await SaveChangesAsync();  // Gasto.IdGasto disponible ahora

            int? idGastoMov = gastoLanded.IdGasto;

            // 3. Resolver forma de pago: priorizar movData.IdFormaPago, luego por nombre, luego primera activa
            var formasPagoActivas = await _formaPagoService.ObtenerTodasAsync();

            // Example: an IdFormaPago of 0 with FormaPagoNombre " Transferencia " skips the id
            // step and looks for the name "transferencia", ignoring case.
            int idFpMovData = movData?.IdFormaPago ?? 0;
            string targetFpNombre = !string.IsNullOrWhiteSpace(movData?.FormaPagoNombre)
                ? movData.FormaPagoNombre.Trim().ToLower()
                : "efectivo";

            // fp can stay null when no form matches and none has Estado true. In that case only
            // explicit Pagos entries produce payment details.
            var fp = (idFpMovData > 0
                ? formasPagoActivas.FirstOrDefault(f => f.IdFormaPago == idFpMovData)
                : null)
                ?? formasPagoActivas.FirstOrDefault(f => f.Nombre.ToLower() == targetFpNombre)
                ?? formasPagoActivas.FirstOrDefault(f => f.Estado);

            // 4. Sesión de caja activa — requerida para registrar la salida de caja.
            int? idSesion = movData?.IdSesion;
            // A positive session id from movData is used as given. Otherwise the open session is
            // fetched, and if there is none the exception goes to the catch, which rolls back the
            // category and expense.
            if (!idSesion.HasValue || idSesion.Value <= 0)
            {
                var sesionActiva = await _cajaRepository.ObtenerSesionActivaAsync();
                if (sesionActiva == null)
                    throw new InvalidOperationException("Debe abrir una sesión de caja antes de procesar pagos o registrar gastos.");
                idSesion = sesionActiva.IdSesion;
            }

            // 5. Construir detalles de pago desde movData (soporta pagos fraccionados y multimoneda)
            var detallesPago = new List<DetalleMovimiento>();

            // Each payment becomes one detail. A rate of zero or less counts as 1, a missing form
            // id falls back to fp and then to 1, a blank currency becomes BASE, and MontoBase
            // comes from the currency converter at that rate.
            if (movData != null && movData.Pagos.Count > 0)
            {
                foreach (var pago in movData.Pagos)
                {
                    decimal tasaPago = pago.TasaCambio > 0 ? pago.TasaCambio : 1m;
                    decimal montoBasePago = _conversorMoneda.ConvertirConTasa(pago.Monto, tasaPago);
                    detallesPago.Add(new DetalleMovimiento
                    {
                        IdFormaPago = pago.IdFormaPago > 0 ? pago.IdFormaPago : fp?.IdFormaPago ?? 1,
                        Monto = pago.Monto,
                        Moneda = string.IsNullOrWhiteSpace(pago.Moneda) ? "BASE" : pago.Moneda,
                        TasaCambio = tasaPago,
                        MontoBase = montoBasePago,
                        NumeroOperacion = pago.NumeroOperacion ?? "-",
                        Estado = true
                    });
                }
            }
            else if (fp != null)
            {
                // Fallback: tratar el monto total del movData como un único depósito
                decimal montoFallback = movData != null && movData.Monto > 0 ? movData.Monto : dto.Monto;
                // With no split payments, one detail is built from movData. Its amount is
                // movData.Monto when positive, otherwise the cost amount, with BASE and a rate of
                // 1 as the defaults.
                string monedaFallback = !string.IsNullOrWhiteSpace(movData?.Moneda) ? movData.Moneda : "BASE";
                decimal tasaFallback = movData != null && movData.TasaCambio > 0 ? movData.TasaCambio : 1m;
                decimal montoBaseFallback = _conversorMoneda.ConvertirConTasa(montoFallback, tasaFallback);

                detallesPago.Add(new DetalleMovimiento
                {
                    IdFormaPago = fp.IdFormaPago,
                    Monto = montoFallback,
                    Moneda = monedaFallback,
                    TasaCambio = tasaFallback,
                    MontoBase = montoBaseFallback,
                    NumeroOperacion = movData?.NumeroOperacion ?? "-",
                    Estado = true
                });
            }

            // El monto base del costo adicional se calcula desde los detalles de pago
            // para garantizar coherencia entre el gasto, el costo adicional y el movimiento
            decimal montoBaseCalculado = detallesPago.Sum(d => d.MontoBase);
            // Example: two payments with base amounts of 60 and 40 store the extra cost at 100
            // instead of dto.Monto. The dto amount is used only when no details exist or they sum
            // to zero or less.
            if (montoBaseCalculado <= 0)
                montoBaseCalculado = dto.Monto; // fallback

            // A with-expression copy is made, so the caller's dto is left unchanged. IdGasto is
            // the link that PopulateCostosAdicionalesComprasAsync later follows to compare against
            // the movement total.
            var dtoConGasto = dto with
            {
                IdGasto = idGastoMov,
                Monto = montoBaseCalculado
            };

            // This call is made while the transaction is still open, before the commit below.
            int idCostoAdicional = await _compraService.AgregarCostoAdicionalAOrdenAsync(idCompra, dtoConGasto);

            // The commit happens here, before step 6. The movement registration below runs outside
            // this transaction: the ledger writes through another connection to the same database,
            // which would wait on this transaction's lock.
            await transaction.CommitAsync();

            // 6. Persistir movimiento financiero completo con detalles de pago
            if (detallesPago.Count > 0 && gastoLanded != null)
            {
                // Origin GASTO plus the expense id form the pair that the populate step looks up
                // through the gateway. The total is the base amount summed from the payment
                // details.
                var movFinanciero = new OBBETIX.StoreLogic.Entities.Finanzas.MovimientoFinanciero
                {
                    IdUsuario = 1,
                    IdSesion = idSesion,
                    TipoMovimiento = "EGRESO",
                    ModuloOrigen = "GASTO",
                    ReferenciaId = gastoLanded.IdGasto,
                    MontoTotal = montoBaseCalculado,
                    MontoRecibido = montoBaseCalculado,
                    Descripcion = $"Pago Landed Cost Orden #{idCompra} - {dto.Concepto}",
                    Estado = true,
                    Fecha = DateTime.Now
                };

                // An exception here still reaches the caller through the catch below, while the
                // expense and the extra cost are already committed.
                await _movimientoFinancieroService.RegistrarMovimientoAsync(movFinanciero, detallesPago);
            }

            return idCostoAdicional;
        }
        catch (Exception)
        {
            // A failure in step 6 comes after the commit; rolling back then would throw and hide it.
            if (_dbContext.Database.CurrentTransaction != null) await transaction.RollbackAsync();
            // A bare throw rethrows the original exception with its stack trace.
            throw;
        }
    }



    public async Task<bool> EliminarCostoAdicionalCompraAsync(int idCostoAdicional)
    {
        return await _compraService.EliminarCostoAdicionalDeOrdenAsync(idCostoAdicional);
    }

    public async Task<LandedCostCalculoResultado> CalcularLandedCostCompraAsync(int idCompra)
    {
        return await _compraService.CalcularLandedCostOrdenAsync(idCompra);
    }

    /// <summary>
    /// Recomputes the paid, pending and status fields from the active outflow movements whose
    /// origin is this purchase.
    /// </summary>
    public async Task RecalcularEstadoPagoCompraAsync(int idCompra)
    {
        var compra = await _dbContext.Compras.FirstOrDefaultAsync(c => c.IdCompra == idCompra);
        // An unknown purchase id returns without saving.
        if (compra == null) return;

        var movimientos = await _finanzas.ObtenerPorOrigenesAsync(ModuloOrigen.COMPRA, idCompra);
        // Only movements with Estado true and type EGRESO count as payments.
        var totalPagado = movimientos
            .Where(m => m.Estado && m.TipoMovimiento == TipoMovimientoFinanciero.EGRESO)
            .Sum(m => m.MontoTotal);

        compra.MontoPagado = totalPagado;
        // Example: an invoice of 500 with 200 paid leaves 300 pending, status Parcial. With 600
        // paid, Math.Max keeps pending at 0, status Pagado. An invoice of 0 is Pagado even with
        // nothing paid.
        compra.MontoPendiente = Math.Max(0, compra.MontoTotalFactura - totalPagado);
        compra.EstadoPago = compra.MontoPendiente <= 0
            ? "Pagado"
            : compra.MontoPagado > 0
                ? "Parcial"
                : "Pendiente";

        await SaveChangesAsync();
    }

    public async Task<bool> AnularCompraAsync(int idCompra)
    {
        // Lines are loaded with tracking so the stock reversal below can use their quantities.
        var compra = await _dbContext.Compras
            .Include(c => c.Detalles)
            .FirstOrDefaultAsync(c => c.IdCompra == idCompra);

        // A second call returns false.
        // A purchase registered before today throws before any change is made.
        if (compra == null || compra.EstadoPago == "ANULADA") return false;

        // Guardia de inmutabilidad de períodos cerrados — no se anula una compra de fecha anterior.
        if (compra.FechaRegistro.Date < DateTime.Today)
            throw new InvalidOperationException($"No se puede anular una compra de una fecha anterior ({compra.FechaRegistro:dd/MM/yyyy}). Los registros contables de días pasados son inmutables.");

        // Verificar si existen pagos activos en movimientos financieros
        var movimientos = await _finanzas.ObtenerPorOrigenesAsync(ModuloOrigen.COMPRA, idCompra);
        // Every active payment must be dated today and must not belong to a closed cash session.
        // The first violation throws before any change is made.
        foreach (var mov in movimientos.Where(m => m.Estado))
        {
            if (mov.Fecha.Date < DateTime.Today)
                throw new InvalidOperationException($"No se puede anular la compra porque posee pagos registrados en una fecha anterior ({mov.Fecha:dd/MM/yyyy}).");

            // A movement without a session skips the session check. A session id that is not found
            // does not block the void either.
            if (mov.IdSesion.HasValue)
            {
                var sesion = await _cajaRepository.ObtenerSesionAsync(mov.IdSesion.Value);
                if (sesion != null && sesion.Estado == ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Cerrada)
                {
                    throw new InvalidOperationException($"No se puede anular la compra porque su egreso pertenece al Turno de Caja #{sesion.IdSesion:D6}, que ya fue CERRADO y arqueado.");
                }
            }
        }

        // Only a received purchase put its quantities in stock.
        var recibida = compra.EstadoOrden is "RECIBIDA" or "LIQUIDADA";
        // The new states stay in memory until the save at the end, together with the stock changes
        // and any context changes made by the movement service.
        compra.EstadoPago = "ANULADA";
        compra.EstadoOrden = "ANULADA";

        // Restaurar Stock
        foreach (var detalle in recibida ? compra.Detalles : [])
        {
            // The tracked product's stock is lowered by the same Cantidad that CrearCompraAsync
            // added for the line. A missing product is skipped.
            var producto = await _dbContext.Productos.FirstOrDefaultAsync(p => p.IdProducto == detalle.IdProducto);
            if (producto != null)
            {
                producto.StockActual -= detalle.Cantidad;
            }
        }

        // Anular movimientos financieros asociados (Soft Delete)
        await _movimientoFinancieroService.AnularPorOrigenAsync("COMPRA", idCompra);

        // A second call returns false at the state guard, so stock is never reversed twice.
        await SaveChangesAsync();
        return true;
    }

    // ==========================================
    // EMPRESAS DE TRANSPORTE
    // ==========================================

    public async Task<List<EmpresaTransporte>> GetEmpresasTransporteAsync()
    {
        // Only companies with Estado true are listed, sorted by name.
        return await _dbContext.EmpresasTransporte
            .Where(e => e.Estado)
            .AsNoTracking()
            .OrderBy(e => e.Nombre)
            .ToListAsync();
    }

    /// <summary>
    /// An id of 0 inserts a new company. An unknown nonzero id returns without saving anything.
    /// </summary>
    public async Task UpsertEmpresaTransporteAsync(EmpresaTransporte empresa)
    {
        if (empresa.IdEmpresaTransporte == 0)
        {
            empresa.FechaRegistro = System.DateTime.Now;
            _dbContext.EmpresasTransporte.Add(empresa);
        }
        else
        {
            var existing = await _dbContext.EmpresasTransporte.FirstOrDefaultAsync(e => e.IdEmpresaTransporte == empresa.IdEmpresaTransporte);
            if (existing != null)
            {
                // Only these fields are copied. The id and FechaRegistro of the stored row are
                // kept.
                existing.Nombre = empresa.Nombre;
                existing.Documento = empresa.Documento;
                existing.Telefono = empresa.Telefono;
                existing.Correo = empresa.Correo;
                existing.SitioWeb = empresa.SitioWeb;
                existing.TipoServicio = empresa.TipoServicio;
                existing.Observaciones = empresa.Observaciones;
                existing.Estado = empresa.Estado;
            }
            else
            {
                return;
            }
        }
        await SaveChangesAsync();
    }

    public async Task<List<PlataformaProveedor>> GetPlataformasProveedoresAsync()
    {
        // Only active platforms are listed, sorted by name.
        return await _dbContext.PlataformasProveedores
            .Where(p => p.Estado)
            .AsNoTracking()
            .OrderBy(p => p.Nombre)
            .ToListAsync();
    }

    /// <summary>
    /// Matches the trimmed name ignoring case. Example: "  Norte " finds a stored "norte"; if that
    /// row is inactive it is reactivated, and it is returned with its stored spelling. With no
    /// match, a new active platform is created.
    /// </summary>
    public async Task<PlataformaProveedor> CrearPlataformaProveedorAsync(string nombre)
    {
        var nombreClean = nombre.Trim();
        var existente = await _dbContext.PlataformasProveedores
            .FirstOrDefaultAsync(p => p.Nombre.ToLower() == nombreClean.ToLower());
            
        if (existente != null)
        {
            if (!existente.Estado)
            {
                existente.Estado = true;
                await SaveChangesAsync();
            }
            return existente;
        }

        var nueva = new PlataformaProveedor { Nombre = nombreClean, Estado = true, FechaRegistro = System.DateTime.Now };
        _dbContext.PlataformasProveedores.Add(nueva);
        await SaveChangesAsync();
        return nueva;
    }

    // ==========================================
    // REPORTE COMPARATIVO COSTO REAL LANDED COST
    // ==========================================

    public async Task<ProductoLandedCostComparativaDTO> GetComparativaLandedCostPorProductoAsync(int idProducto, string metodoProrrateo = "VALOR")
    {
        var producto = await _dbContext.Productos
            .Include(p => p.Categoria)
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.IdProducto == idProducto);
        
        // A missing product returns null; the null-forgiving operator only silences the
        // nullability warning.
        if (producto == null) return null!;

        // Only PENDIENTE quotations that contain the product are loaded, newest first, with their
        // lines, products and presentations.
        var cotizaciones = await _dbContext.CotizacionesCompra
            .Include(c => c.Proveedor)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Producto)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Presentacion)
            .Where(c => c.Estado == "PENDIENTE" && c.Detalles.Any(d => d.IdProducto == idProducto))
            .AsNoTracking()
            .OrderByDescending(c => c.FechaRegistro)
            .ToListAsync();

        // With no quotations, the result carries the product data and an empty list, and no cost
        // query is made.
        if (!cotizaciones.Any())
        {
            return new ProductoLandedCostComparativaDTO
            {
                IdProducto = producto.IdProducto,
                NombreProducto = producto.NombreProducto,
                CodigoProducto = producto.Codigo,
                CategoriaNombre = producto.Categoria?.Descripcion ?? "Sin Categoría",
                MetodoProrrateo = metodoProrrateo,
                Cotizaciones = new List<ProductoLandedCostItemDTO>()
            };
        }

        var cotizacionIds = cotizaciones.Select(c => c.IdCotizacion).ToList();
        // The extra costs for every quotation are fetched in one query, under origin
        // COTIZACION_COMPRA.
        var todosCostosAdicionales = await _dbContext.CostosAdicionales
            .Where(ca => ca.ModuloOrigen == "COTIZACION_COMPRA" && cotizacionIds.Contains(ca.ReferenciaId))
            .AsNoTracking()
            .ToListAsync();

        var items = new List<ProductoLandedCostItemDTO>();

        foreach (var cot in cotizaciones)
        {
            // A quotation's extra total is the sum of its costs plus its platform commission.
            decimal totalGastosCot = todosCostosAdicionales
                .Where(ca => ca.ReferenciaId == cot.IdCotizacion)
                .ToList()
                .Sum(g => g.Monto) + cot.MontoComisionPlataforma;

            // The value base counts each line at presentation price times presentation count, with
            // a count of at least 1.
            decimal totalProductosCot = cot.Detalles.Sum(d => d.PrecioCompraFactura * Math.Max(1, d.CantidadPresentacion));

            // Volume is length times width times height divided by 1,000,000, times the
            // presentation count. Example: 50 × 40 × 30 = 60,000, which gives 0.06 per
            // presentation.
            decimal totalCbmCot = cot.Detalles.Sum(d => (d.Alto * d.Ancho * d.Largo / 1000000m) * Math.Max(1, d.CantidadPresentacion));

            // A product may appear on several lines of one quotation. Each of those lines becomes
            // its own comparison item.
            var detallesDelProducto = cot.Detalles.Where(d => d.IdProducto == idProducto).ToList();

            foreach (var det in detallesDelProducto)
            {
                // Units per presentation come from the presentation when positive. Otherwise they
                // come from the integer division of the base total by the count, and otherwise
                // they are 1. Example: 25 base units in 2 presentations gives 12.
                int unidadesPorPres = det.Presentacion?.Unidades > 0 ? det.Presentacion.Unidades : (det.CantidadBaseTotal > 0 && det.CantidadPresentacion > 0 ? det.CantidadBaseTotal / det.CantidadPresentacion : 1);
                int cantPres = Math.Max(1, det.CantidadPresentacion);
                int baseTotal = det.CantidadBaseTotal > 0 ? det.CantidadBaseTotal : (cantPres * unidadesPorPres);
                decimal precioPres = det.PrecioCompraFactura;

                // The invoice price per base unit is rounded to 4 decimals. When units are zero or
                // less, the presentation price is used as is.
                decimal unitarioFacturaBase = unidadesPorPres > 0 ? Math.Round(precioPres / unidadesPorPres, 4) : precioPres;
                decimal subtotalLinea = precioPres * cantPres;

                decimal gastoProrrDoc = 0m;
                // VOLUMEN, in any letter case, prorates by volume share when the quotation has
                // volume. Any other case prorates by value share. Example: extra total 200 and a
                // line subtotal of 300 out of 1,000 give 60.00.
                if (totalGastosCot > 0)
                {
                    if (metodoProrrateo.Equals("VOLUMEN", StringComparison.OrdinalIgnoreCase) && totalCbmCot > 0)
                    {
                        decimal cbmLinea = (det.Alto * det.Ancho * det.Largo / 1000000m) * cantPres;
                        decimal ratio = cbmLinea / totalCbmCot;
                        gastoProrrDoc = Math.Round(totalGastosCot * ratio, 2);
                    }
                    else if (totalProductosCot > 0)
                    {
                        decimal ratioValor = subtotalLinea / totalProductosCot;
                        gastoProrrDoc = Math.Round(totalGastosCot * ratioValor, 2);
                    }
                }

                // Continuing the example with 24 base units: 60 / 24 = 2.5 per unit, which is
                // added to the unit invoice price.
                decimal gastoProrrUnitarioBase = baseTotal > 0 ? Math.Round(gastoProrrDoc / baseTotal, 4) : 0m;
                decimal costoRealUniBase = unitarioFacturaBase + gastoProrrUnitarioBase;
                
                // The per-presentation cost adds the line's prorated amount divided by the
                // presentation count: with 2 presentations at 100, it becomes 130.
                decimal costoRealPres = precioPres + (cantPres > 0 ? Math.Round(gastoProrrDoc / cantPres, 2) : 0m);
                
                decimal cbmTotalLinea = (det.Alto * det.Ancho * det.Largo / 1000000m) * cantPres;

                items.Add(new ProductoLandedCostItemDTO
                {
                    IdCotizacion = cot.IdCotizacion,
                    NumeroDocumento = string.IsNullOrWhiteSpace(cot.NumeroDocumento) ? $"COT-{cot.IdCotizacion:D5}" : cot.NumeroDocumento,
                    FechaRegistro = cot.FechaRegistro,
                    IdProveedor = cot.IdProveedor,
                    ProveedorNombre = cot.Proveedor?.RazonSocial ?? "Proveedor no asignado",
                    IdProducto = producto.IdProducto,
                    NombreProducto = producto.NombreProducto,
                    CodigoProducto = producto.Codigo,
                    IdPresentacion = det.IdPresentacion,
                    DescripcionPresentacion = det.Presentacion?.Descripcion ?? "Unidad Base",
                    UnidadesPorPresentacion = unidadesPorPres,
                    CantidadPresentacion = cantPres,
                    CantidadBaseTotal = baseTotal,
                    PrecioFacturaPresentacion = precioPres,
                    PrecioFacturaUnitarioBase = unitarioFacturaBase,
                    SubtotalLineaFactura = subtotalLinea,
                    TotalProductosCotizacion = totalProductosCot,
                    TotalGastosAdicionalesCotizacion = totalGastosCot,
                    GastoProrrateadoLinea = Math.Round(gastoProrrDoc, 2),
                    GastoProrrateadoUnitarioBase = gastoProrrUnitarioBase,
                    CostoRealUnitarioBase = costoRealUniBase,
                    CostoRealPresentacion = costoRealPres,
                    CBMTotalLinea = cbmTotalLinea,
                    Observaciones = cot.Observaciones,
                    LinkAnuncio = det.LinkAnuncio
                });
            }
        }

        // Items are sorted by real cost per base unit. The cheapest is flagged as the best option,
        // and each other item gets its gap to it.
        var sortedItems = items.OrderBy(c => c.CostoRealUnitarioBase).ToList();

        if (sortedItems.Any())
        {
            var mejor = sortedItems.First();
            mejor.EsMejorOpcion = true;
            mejor.DiferenciaMontoVsMejor = 0m;
            mejor.DiferenciaPorcentualVsMejor = 0m;

            for (int i = 1; i < sortedItems.Count; i++)
            {
                var alterno = sortedItems[i];
                alterno.EsMejorOpcion = false;
                // Example: best 10 and alternative 12.5 give a gap of 2.5, which is 25.00%. Ties
                // give 0.
                alterno.DiferenciaMontoVsMejor = Math.Max(0m, alterno.CostoRealUnitarioBase - mejor.CostoRealUnitarioBase);
                // When the best cost is zero or less, the percentage is set to 0 to avoid dividing
                // by zero.
                alterno.DiferenciaPorcentualVsMejor = mejor.CostoRealUnitarioBase > 0 
                    ? Math.Round((alterno.DiferenciaMontoVsMejor / mejor.CostoRealUnitarioBase) * 100m, 2) 
                    : 0m;
            }
        }

        return new ProductoLandedCostComparativaDTO
        {
            IdProducto = producto.IdProducto,
            NombreProducto = producto.NombreProducto,
            CodigoProducto = producto.Codigo,
            CategoriaNombre = producto.Categoria?.Descripcion ?? "Sin Categoría",
            MetodoProrrateo = metodoProrrateo,
            Cotizaciones = sortedItems
        };
    }

    // ==========================================
    // GESTIÓN COMPLETA DE COTIZACIONES DE COMPRA
    // ==========================================

    public async Task<int> GuardarCotizacionAsync(
        CotizacionCompra cotizacion,
        List<DetalleCotizacionCompra> detalles,
        List<CostoAdicional> costos)
    {
        // A positive id that exists updates the header and replaces all of its lines and extra
        // costs in a single save. A positive id that is not found falls through to the insert path
        // below.
        if (cotizacion.IdCotizacion > 0)
        {
            var existing = await _dbContext.CotizacionesCompra
                .Include(c => c.Detalles)
                .FirstOrDefaultAsync(c => c.IdCotizacion == cotizacion.IdCotizacion);

            if (existing != null)
            {
                existing.IdProveedor = cotizacion.IdProveedor;
                existing.TipoDocumento = cotizacion.TipoDocumento;
                existing.NumeroDocumento = cotizacion.NumeroDocumento;
                existing.FechaEmision = cotizacion.FechaEmision;
                existing.FechaVencimiento = cotizacion.FechaVencimiento;
                existing.FechaAlerta = cotizacion.FechaAlerta;
                existing.MontoTotalEstimado = cotizacion.MontoTotalEstimado;
                existing.PorcentajeComisionPlataforma = cotizacion.PorcentajeComisionPlataforma;
                existing.MontoComisionPlataforma = cotizacion.MontoComisionPlataforma;
                existing.IncluirDatosEnvio = cotizacion.IncluirDatosEnvio;
                existing.AgenciaTransporte = cotizacion.AgenciaTransporte;
                existing.TipoEnvio = cotizacion.TipoEnvio;
                existing.NumeroGuia = cotizacion.NumeroGuia;
                existing.DireccionDestino = cotizacion.DireccionDestino;
                existing.FechaSalida = cotizacion.FechaSalida;
                existing.FechaLlegadaEstimada = cotizacion.FechaLlegadaEstimada;
                // Estado and FechaRegistro are not copied, so the quotation keeps its status and
                // original date.
                existing.Observaciones = cotizacion.Observaciones;

                // Lines are replaced, not merged. Every incoming line is added as new with the
                // current time as its FechaRegistro.
                _dbContext.DetallesCotizacionCompra.RemoveRange(existing.Detalles);
                foreach (var det in detalles)
                {
                    det.IdCotizacion = existing.IdCotizacion;
                    det.FechaRegistro = DateTime.Now;
                    _dbContext.DetallesCotizacionCompra.Add(det);
                }

                var existingCostos = await _dbContext.CostosAdicionales
                    .Where(ca => ca.ModuloOrigen == "COTIZACION_COMPRA" && ca.ReferenciaId == existing.IdCotizacion)
                    .ToListAsync();
                // Old costs are deleted and the given ones added, so the result holds exactly the
                // passed list.
                _dbContext.CostosAdicionales.RemoveRange(existingCostos);

                foreach (var ca in costos)
                {
                    ca.ModuloOrigen = "COTIZACION_COMPRA";
                    ca.ReferenciaId = existing.IdCotizacion;
                    ca.FechaRegistro = DateTime.Now;
                    _dbContext.CostosAdicionales.Add(ca);
                }

                await SaveChangesAsync();
                return existing.IdCotizacion;
            }
        }

        // A new quotation always starts as PENDIENTE. The first save assigns its id, and the
        // second save adds the lines and costs under that id.
        cotizacion.FechaRegistro = DateTime.Now;
        cotizacion.Estado = "PENDIENTE";

        _dbContext.CotizacionesCompra.Add(cotizacion);
        await SaveChangesAsync();

        foreach (var det in detalles)
        {
            det.IdCotizacion = cotizacion.IdCotizacion;
            det.FechaRegistro = DateTime.Now;
            _dbContext.DetallesCotizacionCompra.Add(det);
        }

        foreach (var ca in costos)
        {
            ca.ModuloOrigen = "COTIZACION_COMPRA";
            ca.ReferenciaId = cotizacion.IdCotizacion;
            ca.FechaRegistro = DateTime.Now;
            _dbContext.CostosAdicionales.Add(ca);
        }

        await SaveChangesAsync();
        return cotizacion.IdCotizacion;
    }

    /// <summary>
    /// Returns pending quotations, newest first, with their lines, products and presentations.
    /// </summary>
    public async Task<List<CotizacionCompra>> GetCotizacionesPendientesAsync(string? filtroProducto = null)
    {
        var query = _dbContext.CotizacionesCompra
            .Include(c => c.Proveedor)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Producto)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Presentacion)
            .Where(c => c.Estado == "PENDIENTE");

        if (!string.IsNullOrWhiteSpace(filtroProducto))
        {
            var termLower = filtroProducto.Trim().ToLower();
            // The trimmed term is matched ignoring case against a line's product name or code. A
            // single matching line is enough to include the quotation.
            query = query.Where(c => c.Detalles.Any(d => 
                d.Producto != null && 
                (d.Producto.NombreProducto.ToLower().Contains(termLower) || 
                 d.Producto.Codigo.ToLower().Contains(termLower))));
        }

        return await query
            .OrderByDescending(c => c.FechaRegistro)
            .AsNoTracking()
            .ToListAsync();
    }

    public async Task<CotizacionCompra> GetCotizacionByIdAsync(int idCotizacion)
    {
        // Returns null for an unknown id.
        return await _dbContext.CotizacionesCompra
            .Include(c => c.Proveedor)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Producto)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Presentacion)
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.IdCotizacion == idCotizacion);
    }

    public async Task<List<CostoAdicional>> GetCostosAdicionalesAsync(string moduloOrigen, int referenciaId)
    {
        // The caller passes the origin text; this method adds no fixed origin.
        return await _dbContext.CostosAdicionales
            .Where(c => c.ModuloOrigen == moduloOrigen && c.ReferenciaId == referenciaId)
            .AsNoTracking()
            .ToListAsync();
    }

    /// <summary>
    /// The state text is stored as given. An unknown id does nothing and reports nothing.
    /// </summary>
    public async Task CambiarEstadoCotizacionAsync(int idCotizacion, string nuevoEstado)
    {
        var cotizacion = await _dbContext.CotizacionesCompra.FirstOrDefaultAsync(c => c.IdCotizacion == idCotizacion);
        if (cotizacion != null)
        {
            cotizacion.Estado = nuevoEstado;
            await SaveChangesAsync();
        }
    }

    /// <summary>
    /// Returns false only for an unknown id. An already voided quotation is set to ANULADA again
    /// and true is returned.
    /// </summary>
    public async Task<bool> AnularCotizacionAsync(int idCotizacion)
    {
        var cotizacion = await _dbContext.CotizacionesCompra.FirstOrDefaultAsync(c => c.IdCotizacion == idCotizacion);
        if (cotizacion == null) return false;

        cotizacion.Estado = "ANULADA";
        await SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Builds the product's purchase price history, oldest first. It resolves each line's final
    /// unit cost from stored landed costs, from a fresh landed-cost calculation, or from the
    /// prorated cost.
    /// </summary>
    public async Task<List<HistorialPrecioCompraDTO>> GetHistorialPreciosCompraAsync(int idProducto, int? idPresentacion = null)
    {
        var query = _dbContext.DetallesCompra
            .Include(d => d.Compra)
                .ThenInclude(c => c.Proveedor)
            .Include(d => d.Presentacion)
            .AsNoTracking()
            .Where(d => d.IdProducto == idProducto);

        if (idPresentacion.HasValue && idPresentacion.Value > 0)
        {
            // When filtering by presentation, lines with no presentation are kept as well.
            query = query.Where(d => d.IdPresentacion == idPresentacion.Value || d.IdPresentacion == null);
        }

        // Lines without a loaded purchase are ordered by their own registration date.
        var detalles = await query
            .OrderBy(d => d.Compra != null ? d.Compra.FechaRegistro : d.FechaRegistro)
            .ToListAsync();

        // Identificar IDs de compra que requieren cálculo dinámico de Landed Cost
        var comprasParaCalcular = detalles
            .Where(d => d.CostoLandedTotalUnitario <= 0 && d.Compra != null)
            .Select(d => d.IdCompra)
            .Distinct()
            .ToList();

        // Only calculations that return lines are kept. Purchases that fail or return nothing fall
        // back to the stored values.
        var calculosDinamicos = new Dictionary<int, LandedCostCalculoResultado>();
        foreach (var idCompra in comprasParaCalcular)
        {
            try
            {
                var calculo = await _compraService.CalcularLandedCostOrdenAsync(idCompra);
                if (calculo != null && calculo.Lineas.Any())
                {
                    calculosDinamicos[idCompra] = calculo;
                }
            }
            catch
            {
                // Ignorar fallos de cálculo individuales para no romper el historial
            }
        }

        var historial = new List<HistorialPrecioCompraDTO>();

        // The cost is resolved in this order: the stored landed unit cost, then the calculated
        // line matched by detail id, then the supplier price plus the stored CostoProrrateado,
        // then the supplier price alone. Example: price 10 with no landed cost and
        // CostoProrrateado 1.5 gives a final cost of 11.5, of which 1.5 is prorated.
        foreach (var det in detalles)
        {
            decimal precioProveedor = det.PrecioCompraFactura;
            decimal costoFinalUnitario = det.CostoLandedTotalUnitario;
            decimal costoProrrateadoUnitario = 0m;

            if (costoFinalUnitario <= 0 && calculosDinamicos.TryGetValue(det.IdCompra, out var calculoCompra))
            {
                var linea = calculoCompra.Lineas.FirstOrDefault(l => l.LineaId == det.IdDetalleCompra);
                if (linea != null && linea.CostoLandedTotalUnitario > 0)
                {
                    costoFinalUnitario = linea.CostoLandedTotalUnitario;
                    costoProrrateadoUnitario = linea.CostoProrrateadoUnitario;
                }
            }

            if (costoFinalUnitario <= 0)
            {
                if (det.CostoProrrateado > 0)
                {
                    costoProrrateadoUnitario = det.CostoProrrateado;
                    costoFinalUnitario = precioProveedor + costoProrrateadoUnitario;
                }
                else
                {
                    costoFinalUnitario = precioProveedor;
                    costoProrrateadoUnitario = 0m;
                }
            }
            else
            {
                // The prorated part is the landed cost minus the supplier price, floored at 0.
                // Example: landed 12 and price 10 gives 2.
                costoProrrateadoUnitario = Math.Max(0, costoFinalUnitario - precioProveedor);
            }

            // CostoProrrateado and CostoProrrateadoUnitario receive the same value. When no
            // purchase is loaded, the state defaults to RECIBIDA.
            historial.Add(new HistorialPrecioCompraDTO
            {
                IdDetalleCompra = det.IdDetalleCompra,
                IdCompra = det.IdCompra,
                NumeroFactura = det.Compra?.NumeroDocumento ?? string.Empty,
                FechaCompra = det.Compra?.FechaRegistro ?? det.FechaRegistro,
                Proveedor = det.Compra?.Proveedor?.RazonSocial ?? "Proveedor No Especificado",
                EstadoCompra = det.Compra?.EstadoOrden ?? "RECIBIDA",
                PrecioProveedor = precioProveedor,
                CostoProrrateado = costoProrrateadoUnitario,
                CostoProrrateadoUnitario = costoProrrateadoUnitario,
                PrecioFinal = costoFinalUnitario,
                CantidadPresentacion = det.CantidadPresentacion > 0 ? det.CantidadPresentacion : 1,
                CantidadBase = det.Cantidad,
                IdPresentacion = det.IdPresentacion,
                DescripcionPresentacion = det.Presentacion?.Descripcion,
                Alto = det.Alto,
                Ancho = det.Ancho,
                Largo = det.Largo,
                LinkAnuncio = det.LinkAnuncio
            });
        }

        return historial;
    }
}
