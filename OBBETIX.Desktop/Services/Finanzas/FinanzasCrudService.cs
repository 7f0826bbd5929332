/*
 * Keeps the desktop finance screens working on a legacy model while the data lives in other
 * places: payment methods come from a port, ledger movements come from a finance facade, cash
 * sessions come from a caja repository, and countries, expense categories and expense headers come
 * from the local EF context. Ledger reads are grouped by movement and projected into the legacy
 * MovimientoFinanciero, which keeps only the money-side lines. Creating an expense saves its
 * header first so the generated IdGasto can be the ReferenciaId of an EGRESO movement. Edits and
 * deletes are refused for past dates or closed cash sessions. Local EF writes go through
 * SaveChangesAsync, which runs the license check first.
 */
using OBBETIX.Desktop.Models.Finanzas;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.StoreLogic.Services.Finanzas;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using IMovimientoFinancieroService = OBBETIX.StoreLogic.Services.Finanzas.IMovimientoFinancieroService;

namespace OBBETIX.Desktop.Services.Finanzas;

public class FinanzasCrudService : IFinanzasCrudService
{
    /// <summary>
    /// Local store context: it holds countries, providers, expense categories and expense headers;
    /// movement lines are not read from it.
    /// </summary>
    private readonly StoreDbContext dbContext;
    private readonly IMovimientoFinancieroService movimientoFinancieroService;
    private readonly ZenvaRa.Moneda.Shared.Ports.IConversorMoneda conversorMoneda;
    /// <summary>
    /// Ledger facade; it reads detail lines by session or date window and entries by origin, and it
    /// replaces the entry of an expense on edit.
    /// </summary>
    private readonly IFinanzasModuleGateway finanzas;
    /// <summary>
    /// Source of cash sessions (single, active or filtered list) used to link movements and to
    /// decide whether expenses may be changed.
    /// </summary>
    private readonly ZenvaRa.Caja.Shared.Ports.ICajaRepository cajaRepository;
    private readonly ZenvaRa.Licensing.Servicios.ILicenciaStateService licenciaState;
    private readonly ZenvaRa.Finanzas.Shared.Services.IFormaPagoService formaPagoService;

    /// <summary>Toda escritura se bloquea con licencia inválida.</summary>
    private async Task SaveChangesAsync()
    {
        // The license check runs before the context flushes, so an invalid license throws before
        // anything tracked reaches the database.
        licenciaState.EnsureWritable();
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// All collaborators are injected and stored as given; every method assumes they are set.
    /// </summary>
    public FinanzasCrudService(
        StoreDbContext dbContext,
        ZenvaRa.Licensing.Servicios.ILicenciaStateService licenciaState,
        IMovimientoFinancieroService movimientoFinancieroService,
        ZenvaRa.Moneda.Shared.Ports.IConversorMoneda conversorMoneda,
        IFinanzasModuleGateway finanzas,
        ZenvaRa.Caja.Shared.Ports.ICajaRepository cajaRepository,
        ZenvaRa.Finanzas.Shared.Services.IFormaPagoService formaPagoService)
    {
        this.dbContext = dbContext;
        this.licenciaState = licenciaState;
        this.movimientoFinancieroService = movimientoFinancieroService;
        this.conversorMoneda = conversorMoneda;
        this.finanzas = finanzas;
        this.cajaRepository = cajaRepository;
        this.formaPagoService = formaPagoService;
    }

    // ──────────────────────────────────────────────────────────────
    // 1. FORMAS DE PAGO (modelo canónico legacy; datos vía puerto agnóstico)
    // ──────────────────────────────────────────────────────────────

    public async Task<List<FormaPago>> GetFormasPagoAsync()
    {
        // The order is whatever the port returns; each item is mapped field by field to the legacy
        // desktop model.
        var fs = await formaPagoService.ObtenerTodasAsync();
        return fs.Select(AlModeloLegacy).ToList();
    }

    public async Task UpsertFormaPagoAsync(FormaPago formaPago)
    {
        // Copies the seven legacy fields into the shared entity; GuardarAsync decides whether this
        // is an insert or an update.
        await formaPagoService.GuardarAsync(new ZenvaRa.Finanzas.Shared.Entities.FormaPago
        {
            IdFormaPago = formaPago.IdFormaPago,
            Nombre = formaPago.Nombre,
            RequiereReferencia = formaPago.RequiereReferencia,
            Orden = formaPago.Orden,
            Estado = formaPago.Estado,
            IdCuentaBancaria = formaPago.IdCuentaBancaria,
            IdCuentaFinanciera = formaPago.IdCuentaFinanciera,
        });
    }

    /// <summary>
    /// Reordering, moving and deleting are delegated to the port, and its boolean result is
    /// returned unchanged.
    /// </summary>
    public async Task<bool> MoverFormaPagoAsync(int idFormaPago, bool subir) =>
        await formaPagoService.MoverAsync(idFormaPago, subir);

    public async Task<bool> ReordenarFormasPagoAsync(List<int> orderedIds) =>
        await formaPagoService.ReordenarAsync(orderedIds);

    public async Task<bool> DeleteFormaPagoAsync(int idFormaPago) =>
        await formaPagoService.EliminarAsync(idFormaPago);

    /// <summary>
    /// The mirror of the copy in UpsertFormaPagoAsync; the same seven fields in the opposite
    /// direction.
    /// </summary>
    private static FormaPago AlModeloLegacy(ZenvaRa.Finanzas.Shared.Entities.FormaPago f) => new()
    {
        IdFormaPago = f.IdFormaPago,
        Nombre = f.Nombre,
        RequiereReferencia = f.RequiereReferencia,
        Orden = f.Orden,
        Estado = f.Estado,
        IdCuentaBancaria = f.IdCuentaBancaria,
        IdCuentaFinanciera = f.IdCuentaFinanciera,
    };

    // ──────────────────────────────────────────────────────────────
    // 2. PAÍSES (Mantenimiento básico reusado por designaciones legacy)
    // ──────────────────────────────────────────────────────────────

    public async Task UpsertPaisAsync(Pais pais)
    {
        // An IdPais of zero means a new country, and the key is assigned when the context saves.
        if (pais.IdPais == 0)
        {
            dbContext.Paises.Add(pais);
        }
        else
        {
            // Only Nombre and CodigoISO are updated on an existing row; the other fields of the
            // incoming object are ignored.
            var existing = await dbContext.Paises.FirstOrDefaultAsync(p => p.IdPais == pais.IdPais);
            // An unknown id returns without saving, so the caller gets no signal that nothing
            // changed.
            if (existing == null) return;
            existing.Nombre = pais.Nombre;
            existing.CodigoISO = pais.CodigoISO;
        }
        await SaveChangesAsync();
    }

    public async Task<bool> DeletePaisAsync(int idPais)
    {
        // Returns false both for a missing country and for one still referenced by a provider;
        // only an actual removal returns true.
        var pais = await dbContext.Paises.FirstOrDefaultAsync(p => p.IdPais == idPais);
        if (pais == null) return false;
        
        // Verificar si hay proveedores usando este país
        if (await dbContext.Proveedores.AnyAsync(p => p.IdPais == idPais)) return false;

        dbContext.Paises.Remove(pais);
        await SaveChangesAsync();
        return true;
    }

    // ──────────────────────────────────────────────────────────────
    // 3. CAJA: MOVIMIENTOS DE TESORERÍA (Flujo massivo contextual)
    // ──────────────────────────────────────────────────────────────

    public async Task<int> RegistrarMovimientoAsync(MovimientoFinanciero movimiento, List<DetalleMovimiento> detalles)
    {
        // Checked up front so that no session lookups happen when writing is blocked. The incoming
        // Fecha is overwritten with local now and Estado is forced true.
        licenciaState.EnsureWritable();
        movimiento.Fecha = DateTime.Now;
        movimiento.Estado = true;

        // Validar si la sesión sigue activa; si se cerró, enlazar a sesión actual o Huérfana
        if (movimiento.IdSesion.HasValue && movimiento.IdSesion.Value > 0)
        {
            // A given session is kept only if it exists, is open, and was opened on the same local
            // day as the movement. Example: a session opened yesterday at 22:00 and still open,
            // with a movement at 01:00 today, gives different days, so the movement moves to the
            // active session, or to null if none is active.
            var sesionDestino = await cajaRepository.ObtenerSesionAsync(movimiento.IdSesion.Value);
            // FechaApertura is converted to local time before taking Date, because Fecha was set
            // from local DateTime.Now.
            var diaApertura = sesionDestino != null ? sesionDestino.FechaApertura.ToLocalTime().Date : (DateTime?)null;
            if (sesionDestino == null || sesionDestino.Estado != ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Abierta || diaApertura != movimiento.Fecha.Date)
            {
                var sesionActual = await cajaRepository.ObtenerSesionActivaAsync();
                movimiento.IdSesion = sesionActual?.IdSesion;
            }
        }
        else if (movimiento.ModuloOrigen == "VENTA" || movimiento.ModuloOrigen == "CAJA")
        {
            // Without a positive session id, only VENTA and CAJA movements are attached to the
            // active session; other origins keep their IdSesion as given, which may be null or
            // zero.
            var sesionActual = await cajaRepository.ObtenerSesionActivaAsync();
            movimiento.IdSesion = sesionActual?.IdSesion;
        }

        // Returns whatever id the inner movement service assigns.
        return await movimientoFinancieroService.RegistrarMovimientoAsync(movimiento, detalles);
    }

    public async Task<List<MovimientoFinanciero>> GetMovimientosBySesionAsync(int idSesion)
    {
        // invariante.fin.finanzas.sin-lectura-ef: las líneas viven en el ledger contable
        // (com.*.finanzas.contabilidad.detalles); se leen vía la fachada y se agrupan por movimiento
        var detalles = await finanzas.ObtenerDetallesAsync(new FiltroReporteDto { IdSesion = idSesion });
        // Lines without a header are dropped. The rest are grouped per movement, and the first
        // line's header stands for the group. Header Estado is not filtered here; only line Estado
        // is checked during projection. The result is newest first.
        return detalles.Where(d => d.Movimiento is not null)
            .GroupBy(d => d.Movimiento!.IdMovimiento)
            .Select(g => ProyectarAlModeloLegacy(g.First().Movimiento!, g.ToList()))
            .OrderByDescending(m => m.Fecha)
            .ToList();
    }

    /// <summary>
    /// Trimming and upper-casing let input such as " gasto" parse as GASTO; a null or unknown name
    /// yields an empty list instead of an exception.
    /// </summary>
    public async Task<List<MovimientoFinanciero>> GetMovimientosByModuloAsync(string moduloOrigen, int referenciaId)
    {
        // Leer desde ledger contable con fachada tipada (no tabla local StoreDbContext).
        if (!Enum.TryParse<ModuloOrigen>(moduloOrigen?.Trim().ToUpperInvariant(), out var moduloTipado))
            return new List<MovimientoFinanciero>();

        // Only active entries are projected, each with its own Detalles collection.
        var asientos = await finanzas.ObtenerPorOrigenesAsync(moduloTipado, referenciaId);
        return asientos
            .Where(a => a.Estado)
            .Select(a => ProyectarAlModeloLegacy(a, a.Detalles.ToList()))
            .OrderByDescending(m => m.Fecha)
            .ToList();
    }

    /// <summary>
    /// Proyecta el asiento contable canónico (Finanzas.Shared) al modelo legacy de caja
    /// que consumen hoy UI/reportes. El lado dinero se deriva del tipo del asiento.
    /// </summary>
    private static MovimientoFinanciero ProyectarAlModeloLegacy(
        ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero asiento,
        IReadOnlyList<ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento> lineas)
    {
        // The money side is DEBE for INGRESO and HABER for any other type, and only lines on that
        // side become Detalles. Example: an EGRESO with a DEBE expense line and a HABER cash line
        // projects to just the HABER line.
        var ladoDinero = asiento.TipoMovimiento == TipoMovimientoFinanciero.INGRESO
            ? TipoLineaContable.DEBE : TipoLineaContable.HABER;

        // Enum values become their names as strings; a null MonedaVuelto becomes "BASE" and a null
        // TasaVuelto becomes 1.
        var proyectado = new MovimientoFinanciero
        {
            IdMovimiento = asiento.IdMovimiento,
            IdSesion = asiento.IdSesion,
            IdUsuario = asiento.IdUsuario,
            Fecha = asiento.Fecha,
            TipoMovimiento = asiento.TipoMovimiento.ToString(),
            ModuloOrigen = asiento.ModuloOrigen.ToString(),
            ReferenciaId = asiento.ReferenciaId,
            Descripcion = asiento.Descripcion,
            MontoTotal = asiento.MontoTotal,
            MontoRecibido = asiento.MontoRecibido,
            Vuelto = asiento.Vuelto,
            MonedaVuelto = asiento.MonedaVuelto ?? "BASE",
            TasaVuelto = asiento.TasaVuelto ?? 1m,
            Estado = asiento.Estado
        };

        foreach (var l in lineas.Where(l => l.Estado && l.TipoLinea == ladoDinero))
        {
            // Projected lines are always marked active; the nested payment method carries only id,
            // name and RequiereReferencia, with Estado forced true and no order or account ids.
            proyectado.Detalles.Add(new DetalleMovimiento
            {
                IdDetalleMovimiento = l.IdDetalleMovimiento,
                IdMovimiento = l.IdMovimiento,
                IdFormaPago = l.IdFormaPago,
                Monto = l.Monto,
                Moneda = l.Moneda,
                TasaCambio = l.TasaCambio,
                MontoBase = l.MontoBase,
                NumeroOperacion = l.NumeroOperacion,
                Estado = true,
                FormaPago = l.FormaPago is null ? null : new FormaPago
                {
                    IdFormaPago = l.FormaPago.IdFormaPago,
                    Nombre = l.FormaPago.Nombre,
                    RequiereReferencia = l.FormaPago.RequiereReferencia,
                    Estado = true
                }
            });
        }
        return proyectado;
    }

    // ──────────────────────────────────────────────────────────────
    // 4. GASTOS OPERATIVOS Y CATEGORÍAS (Reconciliación)
    // ──────────────────────────────────────────────────────────────

    public async Task<List<CategoriaGasto>> GetCategoriasGastosAsync()
    {
        // Active categories only, sorted by name and read without tracking.
        return await dbContext.CategoriasGastos
            .Where(c => c.Estado)
            .OrderBy(c => c.Nombre)
            .AsNoTracking()
            .ToListAsync();
    }

    public async Task<List<Gasto>> GetGastosAsync()
    {
        // Active expenses with user and category loaded, newest first, read without tracking.
        return await dbContext.Gastos
            .Include(g => g.Usuario)
            .Include(g => g.Categoria)
            .Where(g => g.Estado)
            .OrderByDescending(g => g.FechaRegistro)
            .AsNoTracking()
            .ToListAsync();
    }

    public async Task<List<GastoListadoDto>> GetGastosListadoAsync()
    {
        // The same query as GetGastosAsync; each row is then enriched with ledger and session
        // data.
        var gastos = await dbContext.Gastos
            .Include(g => g.Usuario)
            .Include(g => g.Categoria)
            .Where(g => g.Estado)
            .OrderByDescending(g => g.FechaRegistro)
            .AsNoTracking()
            .ToListAsync();

        var idsGasto = gastos.Select(g => g.IdGasto).ToList();

        // Returning early here also keeps Min and Max below from running on an empty sequence,
        // which would throw.
        if (idsGasto.Count == 0)
            return new List<GastoListadoDto>();

        // Ventana de fechas mínima+máxima de los gastos para limitar la lectura del adaptador,
        // luego proyectar + agrupar en memoria con el mapper (sin tabla local StoreDbContext).
        DateTime desde = gastos.Min(g => g.FechaRegistro).Date.AddDays(-1);
        // Each bound is padded by one day. Example: expenses on the 10th and the 12th give desde =
        // the 9th at 00:00 and hasta = the 13th at 00:00.
        DateTime hasta = gastos.Max(g => g.FechaRegistro).Date.AddDays(1);

        // Every ledger line in the window is fetched, then filtered in memory down to GASTO
        // movements that reference one of the listed expenses.
        var detallesAdapter = await finanzas.ObtenerDetallesAsync(new FiltroReporteDto { Desde = desde, Hasta = hasta });

        var lineasGasto = detallesAdapter
            .Where(d => d.Movimiento is not null
                && d.Movimiento.ModuloOrigen == ModuloOrigen.GASTO
                && idsGasto.Contains(d.Movimiento.ReferenciaId));

        var movimientos = lineasGasto
            .GroupBy(d => d.Movimiento!.IdMovimiento)
            .Select(g => ProyectarAlModeloLegacy(g.First().Movimiento!, g.ToList()))
            .OrderByDescending(m => m.Fecha)
            .ToList();

        // When one expense has several movements, the date-descending order makes First keep the
        // newest.
        var movimientoPorGasto = movimientos
            .GroupBy(m => m.ReferenciaId)
            .ToDictionary(g => g.Key, g => g.First());

        // All sessions are loaded with an empty filter and indexed by IdSesion; ToDictionary
        // throws if two share an id.
        var sesionesCaja = await cajaRepository.ObtenerSesionesAsync(new ZenvaRa.Caja.Shared.DTOs.FiltroCajaDto());
        var sesiones = sesionesCaja.ToDictionary(s => s.IdSesion);

        // Captured once so that every row is compared against the same date.
        var hoy = DateTime.Today;

        List<GastoListadoDto> resultados = [];
        foreach (var g in gastos)
        {
            movimientoPorGasto.TryGetValue(g.IdGasto, out var movimiento);
            var detalles = movimiento?.Detalles.Where(d => d.Estado).ToList() ?? new List<DetalleMovimiento>();

            // The distinct, non-blank payment method names are joined later with " + ".
            var formasPago = detalles
                .Select(d => d.FormaPago?.Nombre)
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Distinct()
                .ToList();

            // Only the first line sets the shown amount, currency and rate. A blank currency
            // becomes "BASE", a missing or non-positive rate becomes 1, and a missing line falls
            // back to the movement total and then to 0.
            var detallePrincipal = detalles.FirstOrDefault();
            var monedaPago = string.IsNullOrWhiteSpace(detallePrincipal?.Moneda) ? "BASE" : detallePrincipal.Moneda;
            var tasaPago = detallePrincipal?.TasaCambio > 0 ? detallePrincipal.TasaCambio : 1.0m;
            var montoPago = detallePrincipal?.Monto ?? movimiento?.MontoTotal ?? 0m;

            // The stored MontoBase is used when it is positive; otherwise the amount is converted
            // with the line rate. Without a line, the movement total is used, or 0.
            var montoBase = detallePrincipal != null
                ? (detallePrincipal.MontoBase > 0 ? detallePrincipal.MontoBase : conversorMoneda.ConvertirConTasa(montoPago, tasaPago))
                : (movimiento?.MontoTotal ?? 0m);

            // The first non-blank operation number, trimmed, is used, or "-" when there is none.
            var numeroOperacion = detalles
                .Where(d => !string.IsNullOrWhiteSpace(d.NumeroOperacion))
                .Select(d => d.NumeroOperacion.Trim())
                .FirstOrDefault() ?? "-";

            bool esHoy = g.FechaRegistro.Date == hoy;
            // With no movement or session id the lookup key is 0; a miss leaves sesion null, and
            // the row then shows SIN_TURNO.
            sesiones.TryGetValue(movimiento?.IdSesion ?? 0, out var sesion);

            string estadoSesion = sesion == null ? "SIN_TURNO" : (sesion.Estado == ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Abierta ? "ABIERTA" : "CERRADA");
            bool sesionEnDiaActual = sesion == null || (sesion.Estado == ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Abierta && sesion.FechaApertura.ToLocalTime().Date == hoy);
            // Editable only when the expense is dated today and either it has no session or its
            // session is open and was opened today. Example: today's expense in a session opened
            // yesterday and still open is locked with the generic audit reason, because the
            // session is not closed.
            bool puedeModificar = esHoy && sesionEnDiaActual;

            string? motivoBloqueo = null;
            if (!puedeModificar)
            {
                // Reason precedence: a past date first, then a closed session, then the generic
                // audit text.
                if (!esHoy) motivoBloqueo = $"Bloqueado: Registro inmutable de fecha anterior ({g.FechaRegistro:dd/MM/yyyy})";
                else if (sesion != null && sesion.Estado == ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Cerrada) motivoBloqueo = $"Bloqueado: El Turno de Caja #{sesion.IdSesion:D6} ya fue cerrado y auditado";
                else motivoBloqueo = "Bloqueado por auditoría contable";
            }

            // Without named payment lines, the first detail's method name is shown, or "EFECTIVO";
            // a missing category and user show "Sin Categoría" and "Operador".
            resultados.Add(new GastoListadoDto
            {
                Id = g.IdGasto,
                Fecha = g.FechaRegistro,
                Monto = montoPago,
                Moneda = monedaPago,
                TasaCambio = tasaPago,
                MontoBase = montoBase,
                IdCategoria = g.IdCategoria,
                Categoria = g.Categoria?.Nombre ?? "Sin Categoría",
                EsGastoFijo = g.Categoria?.EsGastoFijo ?? false,
                TipoGasto = g.Tipo,
                FormaPago = formasPago.Count > 0 ? string.Join(" + ", formasPago) : (movimiento?.Detalles.FirstOrDefault()?.FormaPago?.Nombre ?? "EFECTIVO"),
                Referencia = numeroOperacion,
                Concepto = g.Descripcion,
                Usuario = g.Usuario?.NombreCompleto ?? "Operador",
                IdSesion = sesion?.IdSesion,
                EstadoSesion = estadoSesion,
                PuedeModificar = puedeModificar,
                MotivoBloqueo = motivoBloqueo
            });
        }

        return resultados;
    }

    public async Task<List<int>> GetAniosConGastosAsync()
    {
        // Distinct years of active expenses, newest first; the year extraction and Distinct are
        // part of the database query.
        return await dbContext.Gastos
            .Where(g => g.Estado)
            .Select(g => g.FechaRegistro.Year)
            .Distinct()
            .OrderByDescending(y => y)
            .ToListAsync();
    }

    /// <summary>
    /// A non-zero IdGasto goes to the update path, which ignores pagos and idSesion. A new header
    /// gets local now as its date and is committed in its own save, so IdGasto exists before it is
    /// used as the ledger reference; the two writes are separate.
    /// </summary>
    public async Task<int> UpsertGastoAsync(Gasto gasto, List<ZenvaRa.Finanzas.Shared.DTOs.MovimientoPagoItem>? pagos = null, decimal montoGasto = 0, string formaPagoNombre = "EFECTIVO", string numeroOperacion = "", string moneda = "USD", decimal tasaCambio = 1m, int? idSesion = null)
    {
        // 1. Persistir la cabecera del gasto
        if (gasto.IdGasto != 0)
            return await ActualizarGastoExistenteAsync(gasto, montoGasto, formaPagoNombre, numeroOperacion, moneda, tasaCambio);

        gasto.FechaRegistro = DateTime.Now;
        dbContext.Gastos.Add(gasto);
        await SaveChangesAsync();

        // 2. Preparar lista de pagos a ledger (soporta parámetros únicos y listas concurrentes)
        var formasPago = await GetFormasPagoAsync();
        // A non-empty pagos list takes precedence; the single-payment parameters are used only
        // when pagos is null or empty and montoGasto is positive. Otherwise no movement is
        // registered.
        var lineasPago = new List<LineaPagoDTO>();

        if (pagos is not null && pagos.Any())
        {
            foreach (var p in pagos)
            {
                // A non-positive rate becomes 1 and a null operation number becomes an empty
                // string.
                var tasaLinea = p.TasaCambio > 0 ? p.TasaCambio : 1.0m;
                lineasPago.Add(new LineaPagoDTO(p.IdFormaPago, p.Monto, p.NumeroOperacion ?? "", p.Moneda, tasaLinea));
            }
        }
        else if (montoGasto > 0)
        {
            // Resolution order: first name containing formaPagoNombre, ignoring case, then id 1,
            // then the first method, then a bare id 1. Example: "efec" matches "EFECTIVO"; an
            // empty name matches the first method, because Contains with an empty string is true.
            var formaPago = formasPago.FirstOrDefault(f => f.Nombre.Contains(formaPagoNombre, StringComparison.OrdinalIgnoreCase))
                            ?? formasPago.FirstOrDefault(f => f.IdFormaPago == 1)
                            ?? formasPago.FirstOrDefault();

            var idFormaPago = formaPago?.IdFormaPago ?? 1;
            var tasaLinea = tasaCambio > 0 ? tasaCambio : 1.0m;

            lineasPago.Add(new LineaPagoDTO(idFormaPago, montoGasto, numeroOperacion, moneda, tasaLinea));
        }

        // 3. Registrar salida de caja en el ledger canónico de finanzas
        if (lineasPago.Any())
        {
            // Convertir el total de cada línea a moneda base para el monto contable del asiento
            var montoBaseTotal = lineasPago.Sum(l => conversorMoneda.ConvertirConTasa(l.Monto, l.TasaCambio));

            // The category name comes from the navigation, then from a lookup when IdCategoria is
            // positive, and finally "General". The entry amount is the sum of every line converted
            // with its own rate.
            var nombreCategoria = gasto.Categoria?.Nombre;
            if (string.IsNullOrWhiteSpace(nombreCategoria) && gasto.IdCategoria > 0)
            {
                var cat = await dbContext.CategoriasGastos.FindAsync(gasto.IdCategoria);
                nombreCategoria = cat?.Nombre;
            }
            nombreCategoria ??= "General";

            // Built as an EGRESO from GASTO that references the new expense; a non-positive user
            // id falls back to 1.
            var (movimiento, detallesMov) = MovimientoFinancieroBuilder.CrearMovimiento(
                tipoMovimiento: "EGRESO",
                moduloOrigen: "GASTO",
                referenciaId: gasto.IdGasto,
                idUsuario: gasto.IdUsuario > 0 ? gasto.IdUsuario : 1,
                idSesion: idSesion,
                descripcion: $"Gasto Operativo [{nombreCategoria}]: {gasto.Descripcion}",
                montoRequerido: montoBaseTotal,
                lineasPago: lineasPago);

            // Going through RegistrarMovimientoAsync applies its license check and session
            // relinking rules; the returned movement id is discarded.
            await RegistrarMovimientoAsync(movimiento, detallesMov);
        }

        return gasto.IdGasto;
    }

    private async Task<int> ActualizarGastoExistenteAsync(Gasto gasto, decimal montoGasto, string formaPagoNombre, string numeroOperacion, string moneda, decimal tasaCambio)
    {
        // Returns 0 for an unknown id; an expense registered before today throws instead of being
        // edited.
        var existente = await dbContext.Gastos.FirstOrDefaultAsync(g => g.IdGasto == gasto.IdGasto);
        if (existente == null)
            return 0;

        if (existente.FechaRegistro.Date < DateTime.Today)
            throw new InvalidOperationException($"No se puede editar un gasto de una fecha anterior ({existente.FechaRegistro:dd/MM/yyyy}). Los registros contables de días pasados son inmutables.");

        var movimientos = await finanzas.ObtenerPorOrigenesAsync(ModuloOrigen.GASTO, gasto.IdGasto);
        // The first active entry of the expense, if any, fixes the session check and the date and
        // session of the replacement.
        var movimientoActivo = movimientos.FirstOrDefault(a => a.Estado);

        // Binds the session id only when the active entry has one; without one, the closed-session
        // check is skipped.
        if (movimientoActivo?.IdSesion is int idSesionOrigen)
        {
            var sesionOrigen = await cajaRepository.ObtenerSesionAsync(idSesionOrigen);
            if (sesionOrigen != null && sesionOrigen.Estado == ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Cerrada)
                throw new InvalidOperationException($"No se puede editar el gasto porque pertenece al Turno de Caja #{sesionOrigen.IdSesion:D6}, que ya fue CERRADO y auditado.");
        }

        // Category, description and Estado are always updated; the ledger entry is replaced only
        // when montoGasto is positive, so otherwise its description keeps the old category name.
        existente.IdCategoria = gasto.IdCategoria;
        existente.Descripcion = gasto.Descripcion;
        existente.Estado = gasto.Estado;

        if (montoGasto > 0)
        {
            var tasaLinea = tasaCambio > 0 ? tasaCambio : 1.0m;
            // One converted value is used for MontoTotal, MontoRecibido and the line's MontoBase.
            var montoBase = conversorMoneda.ConvertirConTasa(montoGasto, tasaLinea);

            var formasPago = await GetFormasPagoAsync();
            var formaPago = formasPago.FirstOrDefault(f => f.Nombre.Contains(formaPagoNombre, StringComparison.OrdinalIgnoreCase))
                            ?? formasPago.FirstOrDefault(f => f.IdFormaPago == 1)
                            ?? formasPago.FirstOrDefault();
            var idFormaPago = formaPago?.IdFormaPago ?? 1;

            var categoria = await dbContext.CategoriasGastos.FindAsync(existente.IdCategoria);
            var nombreCategoria = categoria?.Nombre ?? "General";

            // Keeps the original session and date when an active entry exists; otherwise it takes
            // the active session and now. This path does not go through the relinking rules of
            // RegistrarMovimientoAsync.
            var movimiento = new MovimientoFinanciero
            {
                IdSesion = movimientoActivo?.IdSesion ?? (await cajaRepository.ObtenerSesionActivaAsync())?.IdSesion,
                IdUsuario = gasto.IdUsuario > 0 ? gasto.IdUsuario : 1,
                Fecha = movimientoActivo?.Fecha ?? DateTime.Now,
                TipoMovimiento = "EGRESO",
                ModuloOrigen = "GASTO",
                ReferenciaId = gasto.IdGasto,
                Descripcion = $"Gasto Operativo [{nombreCategoria}]: {gasto.Descripcion}",
                MontoTotal = montoBase,
                MontoRecibido = montoBase,
                Vuelto = 0m,
                MonedaVuelto = "BASE",
                TasaVuelto = 1m,
                Estado = true,
                Detalles = new List<DetalleMovimiento>
                {
                    new DetalleMovimiento
                    {
                        // Only one payment line is written, resolved with the same fallbacks used
                        // when an expense is created.
                        IdFormaPago = idFormaPago,
                        Monto = montoGasto,
                        Moneda = moneda,
                        TasaCambio = tasaLinea,
                        MontoBase = montoBase,
                        NumeroOperacion = numeroOperacion,
                        Estado = true,
                        FormaPago = formaPago is null ? null : new FormaPago
                        {
                            IdFormaPago = formaPago.IdFormaPago,
                            Nombre = formaPago.Nombre,
                            Estado = true
                        }
                    }
                }
            };

            // The ledger is replaced before the local save below, so the license check in
            // SaveChangesAsync runs after the ledger call.
            await finanzas.ActualizarPorOrigenAsync(ModuloOrigen.GASTO, gasto.IdGasto, LibroMayorMapper.Mapear(movimiento));
        }

        await SaveChangesAsync();
        return gasto.IdGasto;
    }

    public async Task<bool> DeleteGastoAsync(int idGasto)
    {
        // Returns false for an unknown id. It throws when the expense, or any of its active
        // movements, is dated before today, or when a movement belongs to a closed session.
        var gasto = await dbContext.Gastos.FirstOrDefaultAsync(g => g.IdGasto == idGasto);
        if (gasto == null)
            return false;

        if (gasto.FechaRegistro.Date < DateTime.Today)
            throw new InvalidOperationException($"No se puede eliminar un gasto de una fecha anterior ({gasto.FechaRegistro:dd/MM/yyyy}). Los registros contables de días pasados son inmutables para proteger el histórico financiero.");

        var movimientos = await finanzas.ObtenerPorOrigenesAsync(ModuloOrigen.GASTO, idGasto);
        foreach (var mov in movimientos.Where(a => a.Estado))
        {
            if (mov.Fecha.Date < DateTime.Today)
                throw new InvalidOperationException($"No se puede eliminar el gasto porque su movimiento financiero se registró en una fecha anterior ({mov.Fecha:dd/MM/yyyy}).");

            if (mov.IdSesion.HasValue)
            {
                var sesionOrigen = await cajaRepository.ObtenerSesionAsync(mov.IdSesion.Value);
                if (sesionOrigen != null && sesionOrigen.Estado == ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Cerrada)
                    throw new InvalidOperationException($"No se puede eliminar el gasto porque su egreso pertenece al Turno de Caja #{sesionOrigen.IdSesion:D6}, que ya fue CERRADO y arqueado.");
            }
        }

        // 1. Anular la cabecera del gasto
        gasto.Estado = false;

        // 2. Anular su movimiento financiero e inyectar contrapartida Reversa en ledger canónico
        await movimientoFinancieroService.AnularPorOrigenAsync("GASTO", idGasto);

        // The header is only marked inactive, and the annulment is sent to the ledger before this
        // save commits that flag.
        await SaveChangesAsync();
        return true;
    }
}
