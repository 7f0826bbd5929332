using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Ports;
using ZenvaRa.Moneda.Shared.Ports;

namespace ZenvaRa.Finanzas.Shared.Services
{
    /// <summary>
    /// Servicio de dominio financiero (subdominio de Tesorería). Gestiona el
    /// libro mayor: registra movimientos/asientos de doble entrada validando su cuadratura,
    /// deriva el tipo del movimiento desde su naturaleza y alimenta el balance del cuadre
    /// de caja, con soporte multimoneda vía la inyección del conversor (Shared, sin EF).
    /// </summary>
    public class MovimientoFinancieroService : IMovimientoFinancieroService
    {
        private readonly IMovimientoFinancieroRepository _repo;
        private readonly IConversorMoneda _conversor;
        private readonly MotorRecetasContables _recetas;

        public MovimientoFinancieroService(IMovimientoFinancieroRepository repo, IConversorMoneda conversor)
        {
            _repo = repo;
            _conversor = conversor;
            _recetas = new MotorRecetasContables(repo, conversor);
        }

        // ----- Motor de recetas contables -----------------------

        /// <summary>
        /// Traduce un hecho de negocio a un asiento cuadrado (motor de recetas)
        /// y lo registra. Es el punto único de traducción hecho→asiento.
        /// </summary>
        public async Task<long> RegistrarHechoAsync(RegistrarHechoContableDTO hecho, CancellationToken ct = default)
        {
            var asiento = await _recetas.GenerarAsientoAsync(hecho, ct);
            var creado = await RegistrarAsync(asiento, ct);
            return creado.IdMovimiento;
        }

        /// <inheritdoc />
        public async Task<MovimientoFinanciero> RegistrarAsync(MovimientoFinanciero movimiento, CancellationToken ct = default)
        {
            var tipoMovimiento = await ValidarYCalcularAsync(movimiento, ct);
            movimiento.TipoMovimiento = tipoMovimiento;
            return await _repo.CrearAsync(movimiento, ct);
        }

        /// <inheritdoc />
        public Task<bool> AnularAsientoPorIdAsync(int idMovimiento, CancellationToken ct = default)
            => _repo.AnularAsientoPorIdAsync(idMovimiento, ct);

        /// <inheritdoc />
        public Task<int> AnularPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default)
            => _repo.AnularPorOrigenAsync(moduloOrigen, referenciaId, ct);

        /// <inheritdoc />
        public Task<int> AnularPorOrigenAsync(ModuloOrigen moduloOrigen, string referenciaId, CancellationToken ct = default)
            => _repo.AnularPorOrigenAsync(moduloOrigen, int.TryParse(referenciaId, out var id) ? id : 0, ct);

        /// <inheritdoc />
        public async Task<MovimientoFinanciero> ActualizarPorOrigenAsync(
            ModuloOrigen moduloOrigen, int referenciaId, MovimientoFinanciero datos, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(datos);

            // El asiento resultante debe estar cuadrado antes de persistir
            var tipoMovimiento = await ValidarYCalcularAsync(datos, ct);

            // Only an active entry for this origin gets updated. If the origin has only annulled
            // entries, a new one is created next to them.
            var actual = (await _repo.ObtenerPorOrigenesAsync(moduloOrigen, referenciaId, ct))
                .FirstOrDefault(m => m.Estado);

            if (actual == null)
            {
                // Resetting the Id forces an insert, and the origin fields are overwritten with
                // the arguments whatever the caller sent.
                datos.IdMovimiento = 0;
                datos.ModuloOrigen = moduloOrigen;
                datos.ReferenciaId = referenciaId;
                datos.TipoMovimiento = tipoMovimiento;
                datos.Estado = true;
                return await _repo.CrearAsync(datos, ct);
            }

            // IdSesion, IdUsuario and Fecha keep their stored value when the new data leaves them
            // null, zero or default. All the other header fields are overwritten, even with empty
            // values.
            actual.IdSesion = datos.IdSesion ?? actual.IdSesion;
            actual.IdUsuario = datos.IdUsuario > 0 ? datos.IdUsuario : actual.IdUsuario;
            actual.Fecha = datos.Fecha == default ? actual.Fecha : datos.Fecha;
            actual.Descripcion = datos.Descripcion;
            actual.MontoRecibido = datos.MontoRecibido;
            actual.Vuelto = datos.Vuelto;
            actual.MonedaVuelto = datos.MonedaVuelto;
            actual.TasaVuelto = datos.TasaVuelto;
            actual.MontoTotal = datos.MontoTotal;
            actual.TipoMovimiento = tipoMovimiento;
            actual.Estado = true;

            // New detail objects are built, without their ids, and contain the MontoBase just
            // recalculated by ValidarYCalcularAsync. The repository swaps the old lines for these.
            var nuevosDetalles = datos.Detalles.Select(d => new DetalleMovimiento
            {
                TipoLinea = d.TipoLinea,
                IdCuentaFinanciera = d.IdCuentaFinanciera,
                IdFormaPago = d.IdFormaPago,
                Monto = d.Monto,
                Moneda = d.Moneda,
                TasaCambio = d.TasaCambio,
                MontoBase = d.MontoBase,
                NumeroOperacion = d.NumeroOperacion,
                Estado = true
            }).ToList();

            return await _repo.ReemplazarDetallesAsync(actual, nuevosDetalles, ct);
        }

        /// <summary>
        /// Valida el cuadre del asiento (Σ DEBE_base = Σ HABER_base) y deriva el tipo
        /// del movimiento a partir de su naturaleza contable.
        /// </summary>
        private async Task<TipoMovimientoFinanciero> ValidarYCalcularAsync(MovimientoFinanciero movimiento, CancellationToken ct)
        {
            if (movimiento.Detalles == null || movimiento.Detalles.Count == 0)
            {
                throw new ArgumentException("El asiento debe contener al menos una línea.");
            }

            // MontoBase es un cache DERIVADO (Monto ÷ Tasa): siempre se
            // recalcula, nunca se confía en el que traiga la entrada.
            foreach (var d in movimiento.Detalles)
            {
                // The recalculation must come before the sums below, because the balance check and
                // MontoTotal are computed from MontoBase and never from Monto.
                d.MontoBase = _conversor.ConvertirConTasa(d.Monto, d.TasaCambio);
            }

            var debe = movimiento.Detalles.Where(d => d.TipoLinea == TipoLineaContable.DEBE).Sum(d => d.MontoBase);
            var haber = movimiento.Detalles.Where(d => d.TipoLinea == TipoLineaContable.HABER).Sum(d => d.MontoBase);

            // Tolerancia de un céntimo para diferencias de redondeo
            if (Math.Abs(debe - haber) > 0.01m)
            {
                throw new InvalidOperationException($"Asiento descuadrado: DEBE={debe:N2}, HABER={haber:N2}.");
            }

            // MontoTotal equals the DEBE side in base currency. For example, a DEBE line of 100 at
            // rate 1 against two HABER lines of 60 and 40 gives MontoTotal = 100.
            movimiento.MontoTotal = debe;
            return await DerivarTipoMovimientoAsync(movimiento.Detalles, ct);
        }

        /// <summary>
        /// Un movimiento es INGRESO si alguna línea DEBE afecta una cuenta de activo/caja
        /// (incrementa la tesorería), EGRESO si alguna línea HABER afecta esa misma cuenta,
        /// y NEUTRAL en caso contrario.
        /// </summary>
        private async Task<TipoMovimientoFinanciero> DerivarTipoMovimientoAsync(
            IEnumerable<DetalleMovimiento> detalles, CancellationToken ct)
        {
            var ids = detalles.Select(d => d.IdCuentaFinanciera).Distinct().ToArray();
            var tipos = await _repo.ObtenerTiposCuentaAsync(ids, ct);

            // An account whose type the repository does not return counts as not being an asset,
            // so that line cannot make the movement INGRESO or EGRESO.
            bool EsActivo(int id) => tipos.TryGetValue(id, out var t) &&
                                     (t == TipoCuentaFinanciera.Caja || t == TipoCuentaFinanciera.Banco);

            bool aumentaCaja = detalles.Any(d => d.TipoLinea == TipoLineaContable.DEBE && EsActivo(d.IdCuentaFinanciera));
            bool disminuyeCaja = detalles.Any(d => d.TipoLinea == TipoLineaContable.HABER && EsActivo(d.IdCuentaFinanciera));

            // INGRESO is checked first, so an entry that debits one cash account and credits
            // another, such as a transfer, is classed as INGRESO and not NEUTRAL.
            if (aumentaCaja) return TipoMovimientoFinanciero.INGRESO;
            if (disminuyeCaja) return TipoMovimientoFinanciero.EGRESO;
            return TipoMovimientoFinanciero.NEUTRAL;
        }

        // ----- Reportes y auditoría ----------------------------------------

        /// <inheritdoc />
        public async Task<decimal> CalcularTotalEsperadoCajaAsync(int idSesion, CancellationToken ct = default)
        {
            var detalles = await _repo.ObtenerDetallesAsync(new FiltroReporteDto { IdSesion = idSesion }, ct);

            // Saldo de las cuentas que afectan el cuadre de caja: DEBE suma, HABER resta.
            var cuadre = detalles
                .Where(d => d.CuentaFinanciera != null && d.CuentaFinanciera.AfectaCuadreDeCaja)
                .Sum(d => d.TipoLinea == TipoLineaContable.DEBE ? d.MontoBase : -d.MontoBase);

            // Vueltos de los movimientos de ingreso, convertidos con la tasa del
            // snapshot del vuelto; se restan del total esperado.
            var vueltos = detalles
                .Where(d => d.Movimiento != null && d.Movimiento.TipoMovimiento == TipoMovimientoFinanciero.INGRESO)
                .GroupBy(d => d.IdMovimiento)
                .Sum(g =>
                {
                    // The group is non-empty and the filter guarantees Movimiento is not null, so
                    // First() and the ! cannot fail.
                    var mov = g.First().Movimiento!;
                    return EnMonedaBase(mov.Vuelto, mov.TasaVuelto);
                });

            return cuadre - vueltos;
        }

        // — Conversión del vuelto con su tasa (1 si no hay tasa válida);
        //   un monto en cero devuelve 0.
        private static decimal EnMonedaBase(decimal monto, decimal? tasaCambio)
        {
            if (monto == 0) return 0m;
            // A null, zero or negative rate falls back to 1, so the change is taken as already
            // being in base currency.
            var tasa = tasaCambio is > 0 ? tasaCambio.Value : 1m;
            return Moneda.Shared.Services.ConversorMonedaHelper.ConvertirConTasa(monto, tasa);
        }

        /// <inheritdoc />
        public async Task<BalanceGeneralDto> ObtenerBalanceGeneralAsync(DateTime fechaCorte, CancellationToken ct = default)
        {
            // — Incluye todo el día de corte hasta su último tick
            var fechaLimite = fechaCorte.Date.AddDays(1).AddTicks(-1);
            var detalles = await _repo.ObtenerDetallesAsync(new FiltroReporteDto { Hasta = fechaLimite }, ct);

            var saldos = detalles
                .Where(d => d.CuentaFinanciera != null)
                .GroupBy(d => new { d.IdCuentaFinanciera, d.CuentaFinanciera!.Nombre, d.CuentaFinanciera.TipoCuenta })
                .Select(g =>
                {
                    // The grouping comes from the account type. Any group other than PASIVO or
                    // PATRIMONIO uses debit nature, including groups not listed here.
                    var grupoCuenta = g.Key.TipoCuenta.GrupoDe();

                    // Pasivos y Patrimonio: naturaleza acreedora (saldo positivo con HABER)
                    // Resto (Activo, Ingresos, Gastos): naturaleza deudora
                    var saldo = grupoCuenta is "PASIVO" or "PATRIMONIO"
                        ? g.Sum(x => x.TipoLinea == TipoLineaContable.HABER ? x.MontoBase : -x.MontoBase)
                        : g.Sum(x => x.TipoLinea == TipoLineaContable.DEBE ? x.MontoBase : -x.MontoBase);

                    return new SaldoCuentaDto(g.Key.IdCuentaFinanciera, g.Key.Nombre, g.Key.TipoCuenta, saldo);
                })
                .Where(s => s.Saldo != 0)
                .ToList();

            // La cuenta de resultados se cierra al patrimonio: ingresos - gastos
            var ingresos = detalles
                .Where(d => d.CuentaFinanciera?.TipoCuenta == TipoCuentaFinanciera.Ingresos)
                .Sum(d => d.TipoLinea == TipoLineaContable.HABER ? d.MontoBase : -d.MontoBase);
            var egresos = detalles
                .Where(d => d.CuentaFinanciera?.TipoCuenta == TipoCuentaFinanciera.Gastos ||
                            d.CuentaFinanciera?.TipoCuenta == TipoCuentaFinanciera.Costos)
                .Sum(d => d.TipoLinea == TipoLineaContable.DEBE ? d.MontoBase : -d.MontoBase);
            // For example, ingresos 1000 and costos plus gastos 700 give 300, reported as
            // "Utilidad del Ejercicio". A result of -50 gives "Pérdida del Ejercicio" with balance
            // -50.
            var resultado = ingresos - egresos;

            var patrimonioNominal = saldos.Where(s => s.TipoCuenta.GrupoDe() == "PATRIMONIO").ToList();
            if (resultado != 0)
            {
                // A synthetic line with Id 0 that exists only in the report. It does not
                // correspond to any stored account.
                patrimonioNominal.Add(new SaldoCuentaDto(
                    0,
                    resultado >= 0 ? "Utilidad del Ejercicio" : "Pérdida del Ejercicio",
                    TipoCuentaFinanciera.Patrimonio,
                    resultado));
            }

            return new BalanceGeneralDto(
                saldos.Where(s => s.TipoCuenta.GrupoDe() == "ACTIVO").ToList(),
                saldos.Where(s => s.TipoCuenta.GrupoDe() == "PASIVO").ToList(),
                patrimonioNominal);
        }

        /// <inheritdoc />
        public async Task<EstadoResultadosDto> ObtenerEstadoResultadosAsync(DateTime inicio, DateTime fin, CancellationToken ct = default)
        {
            // — Normalizo el rango a días completos para no perder movimientos
            //   fechados durante el último día
            var desde = inicio.Date;
            // For example, fin = the 31st at 15:00 becomes the 31st at 23:59:59.9999999, which
            // takes in the whole day.
            var fechaLimite = fin.Date.AddDays(1).AddTicks(-1);
            var detalles = await _repo.ObtenerDetallesAsync(new FiltroReporteDto { Desde = desde, Hasta = fechaLimite }, ct);

            var ingresos = detalles
                .Where(d => d.CuentaFinanciera?.TipoCuenta == TipoCuentaFinanciera.Ingresos)
                .GroupBy(d => new { d.IdCuentaFinanciera, d.CuentaFinanciera!.Nombre, d.CuentaFinanciera.TipoCuenta })
                .Select(g => new SaldoCuentaDto(g.Key.IdCuentaFinanciera, g.Key.Nombre, g.Key.TipoCuenta,
                    g.Sum(x => x.TipoLinea == TipoLineaContable.HABER ? x.MontoBase : -x.MontoBase)))
                .Where(s => s.Saldo != 0)
                .OrderByDescending(s => s.Saldo)
                .ToList();

            var gastos = detalles
                .Where(d => d.CuentaFinanciera?.TipoCuenta == TipoCuentaFinanciera.Gastos ||
                            d.CuentaFinanciera?.TipoCuenta == TipoCuentaFinanciera.Costos)
                .GroupBy(d => new { d.IdCuentaFinanciera, d.CuentaFinanciera!.Nombre, d.CuentaFinanciera.TipoCuenta })
                .Select(g => new SaldoCuentaDto(g.Key.IdCuentaFinanciera, g.Key.Nombre, g.Key.TipoCuenta,
                    g.Sum(x => x.TipoLinea == TipoLineaContable.DEBE ? x.MontoBase : -x.MontoBase)))
                .Where(s => s.Saldo != 0)
                .OrderByDescending(s => s.Saldo)
                .ToList();

            // The totals add up the per-account balances after the zero ones are filtered out.
            // Because those balances are zero, dropping them does not change the sum.
            var totalIngresos = ingresos.Sum(i => i.Saldo);
            var totalGastos = gastos.Sum(g => g.Saldo);

            return new EstadoResultadosDto(totalIngresos, totalGastos, totalIngresos - totalGastos, ingresos, gastos);
        }

        /// <inheritdoc />
        public async Task<List<InconsistenciaContable>> AuditarInconsistenciasAsync(CancellationToken ct = default)
        {
            var movimientos = await _repo.ObtenerTodosAsync(ct);
            var inconsistencias = new List<InconsistenciaContable>();

            foreach (var mov in movimientos)
            {
                // Uses the stored MontoBase without recalculating it, so the audit checks what was
                // persisted. A movement with no lines sums 0 = 0 and is not reported.
                var debe = mov.Detalles.Where(d => d.TipoLinea == TipoLineaContable.DEBE).Sum(d => d.MontoBase);
                var haber = mov.Detalles.Where(d => d.TipoLinea == TipoLineaContable.HABER).Sum(d => d.MontoBase);

                // El ±0.01 cubre la pérdida por redondeo acumulada en líneas grandes
                if (Math.Abs(debe - haber) > 0.01m)
                {
                    inconsistencias.Add(new InconsistenciaContable(mov.IdMovimiento, "Asiento descuadrado"));
                }
                else if (Math.Abs(mov.MontoTotal - debe) > 0.01m)
                {
                    inconsistencias.Add(new InconsistenciaContable(mov.IdMovimiento, "MontoTotal incoherente con sus detalles"));
                }
            }

            return inconsistencias;
        }

        /// <inheritdoc />
        public async Task<decimal> SumarEnMonedaBaseAsync(IEnumerable<MontoMonedaDto> montos, CancellationToken ct = default)
        {
            if (montos == null) return 0m;

            // Secuencial y con un monto por variable para acumular con exactitud,
            // en la moneda base del sistema.
            decimal total = 0m;
            foreach (var m in montos)
            {
                // A zero amount is skipped before any conversion, so a missing rate or currency on
                // that record never gets looked up.
                if (m.Monto == 0) continue;
                decimal enBase;
                if (m.TasaCambio is > 0)
                {
                    // — El registro trae su propia tasa: se convierte con ella
                    //   aunque difiera de la vigente.
                    enBase = _conversor.ConvertirConTasa(m.Monto, m.TasaCambio.Value);
                }
                else
                {
                    // — Sin tasa registrada: fallback a la tasa vigente de la
                    //   moneda de origen.
                    enBase = await _conversor.ConvertirAMonedaBaseAsync(m.Monto, m.Moneda, ct);
                }
                total += enBase;
            }
            // Rounding is applied once to the accumulated total rather than to each amount, so the
            // per-line rounding differences do not build up.
            return Math.Round(total, 2, MidpointRounding.AwayFromZero);
        }

        // ----- Desglose del movimiento en su moneda base ---------

        /// <inheritdoc />
        public async Task<DesgloseMonedaBaseDto> DesglosarAsync(int idMovimiento, CancellationToken ct = default)
        {
            // Unlike RecalcularMontoTotalAsync, a nonexistent id throws here instead of returning
            // quietly.
            var mov = await _repo.ObtenerPorIdAsync(idMovimiento, ct)
                ?? throw new KeyNotFoundException($"No se encontró el movimiento financiero con Id {idMovimiento}.");

            var moneda = await _conversor.ObtenerMonedaBaseAsync(ct);

            var lineas = mov.Detalles
                .Where(d => d.Estado)
                .Select(d => new LineaDesgloseDto
                {
                    Moneda = d.Moneda,
                    MontoOriginal = d.Monto,
                    TasaCambio = d.TasaCambio,
                    MontoBase = d.MontoBase,
                    NumeroOperacion = d.NumeroOperacion,
                    FormaPago = d.FormaPago?.Nombre,
                    CuentaFinanciera = d.CuentaFinanciera?.Nombre
                })
                .ToList();

            return new DesgloseMonedaBaseDto
            {
                MonedaBase = moneda.Codigo,
                TotalBase = mov.Detalles.Where(d => d.Estado && d.TipoLinea == TipoLineaContable.DEBE).Sum(d => d.MontoBase),
                Lineas = lineas
            };
        }

        /// <inheritdoc />
        public async Task RecalcularMontoTotalAsync(int idMovimiento, CancellationToken ct = default)
        {
            var mov = await _repo.ObtenerPorIdAsync(idMovimiento, ct);
            // A nonexistent id does nothing and does not signal an error.
            if (mov == null) return;

            // Uses the stored MontoBase without recalculating it from Monto, and does not check
            // whether the entry balances.
            mov.MontoTotal = mov.Detalles
                .Where(d => d.TipoLinea == TipoLineaContable.DEBE)
                .Sum(d => d.MontoBase);

            await _repo.GuardarCambiosAsync(ct);
        }

        /// <inheritdoc />
        public async Task<List<AsientoContableDto>> ObtenerLibroDiarioAsync(DateTime? desde = null, DateTime? hasta = null, ModuloOrigen? modulo = null, CancellationToken ct = default)
        {
            var movimientos = await _repo.ObtenerAsientosAsync(desde, hasta, modulo, ct);

            // Cuentas activas indexadas por Id para resolver el nombre y tipo de cada
            // línea cuando el detalle no trae su cuenta cargada
            var cuentas = (await _repo.ObtenerCuentasActivasAsync(ct)).ToDictionary(c => c.Id);

            var resultado = new List<AsientoContableDto>();
            foreach (var mov in movimientos)
            {
                var lineas = new List<LineaAsientoDto>();
                foreach (var d in mov.Detalles.Where(d => d.Estado))
                {
                    var nombre = d.CuentaFinanciera?.Nombre
                                 ?? (cuentas.TryGetValue(d.IdCuentaFinanciera, out var cta) ? cta.Nombre : $"Cuenta #{d.IdCuentaFinanciera}");
                    var tipo = d.CuentaFinanciera?.TipoCuenta
                               ?? (cuentas.TryGetValue(d.IdCuentaFinanciera, out var ctaTipo) ? ctaTipo.TipoCuenta : TipoCuentaFinanciera.CuentasPorPagar);

                    lineas.Add(new LineaAsientoDto
                    {
                        IdDetalle = d.IdDetalleMovimiento,
                        IdCuentaFinanciera = d.IdCuentaFinanciera,
                        NombreCuenta = nombre,
                        TipoCuenta = tipo,
                        TipoLinea = d.TipoLinea,
                        Monto = d.Monto,
                        // Fallbacks multimoneda: el libro siempre reporta la pareja
                        // moneda origen → tasa → moneda base.
                        Moneda = string.IsNullOrWhiteSpace(d.Moneda) ? "USD" : d.Moneda,
                        TasaCambio = d.TasaCambio > 0 ? d.TasaCambio : 1.0m,
                        MontoBase = d.MontoBase > 0 ? d.MontoBase : d.Monto,
                        FormaPago = d.FormaPago?.Nombre,
                        NumeroOperacion = d.NumeroOperacion
                    });
                }

                resultado.Add(new AsientoContableDto
                {
                    IdMovimiento = mov.IdMovimiento,
                    Fecha = mov.Fecha,
                    Descripcion = mov.Descripcion,
                    TipoMovimiento = mov.TipoMovimiento,
                    GrupoContable = mov.GrupoContable,
                    ModuloOrigen = mov.ModuloOrigen,
                    ReferenciaId = mov.ReferenciaId,
                    MontoTotal = mov.MontoTotal,
                    Lineas = lineas
                });
            }

            return resultado;
        }
    }
}
