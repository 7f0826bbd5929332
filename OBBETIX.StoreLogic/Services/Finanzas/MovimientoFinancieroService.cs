/*
 * Records a store financial movement in three stages. It first converts each payment line to the
 * base currency and totals the active lines. It then builds an enriched copy, using the
 * payment-form catalog, and sends it to the ledger through the gateway. Last, when a treasury
 * repository is present, it writes one treasury entry for each active line whose payment form has
 * a bank account. Annulment reverses both sides: the ledger by module and reference, and the
 * treasury by matching the "MODULE #ref" text that registration writes into each treasury entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Finanzas;
using ZenvaRa.Finanzas.Shared.Ports;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace OBBETIX.StoreLogic.Services.Finanzas
{
    /// <summary>
    /// Transaction script de movimientos financieros multimoneda.
    /// Responsable de: asignar montos base en moneda maestra, calcular <see cref="MovimientoFinanciero.MontoTotal"/>
    /// sobre detalles con <c>Estado = true</c> y delegar la proyección al Libro Mayor vía
    /// <see cref="IFinanzasModuleGateway"/>.
    /// </summary>
    /// <remarks>
    /// <para><b>Responsabilidad del conversor (<see cref="IConversorMoneda"/>):</b> obtener la moneda base (<c>ObtenerMonedaBaseAsync</c>) y la tasa contra ella (<c>ObtenerTasaCambioAsync</c>).</para>
    /// <para><b>Propietario del dominio:</b> este transaction script y la entidad <see cref="MovimientoFinanciero"/> calculan <c>MontoTotal</c> y los valores <c>MontoBase</c>; el gateway solo proyecta.</para>
    /// </remarks>
    public class MovimientoFinancieroService : IMovimientoFinancieroService
    {
        private readonly StoreDbContext _dbContext;
        private readonly IConversorMoneda _conversor;
        private readonly IFinanzasModuleGateway _finanzasGateway;
        private readonly IFormaPagoRepository _formaPagos;
        /// <summary>
        /// Optional dependency: when it is null, the treasury projection during registration and
        /// the treasury annulment are both skipped.
        /// </summary>
        private readonly ITesoreriaRepository? _tesoreria;

        public MovimientoFinancieroService(
            StoreDbContext dbContext,
            IConversorMoneda conversor,
            IFinanzasModuleGateway finanzasGateway,
            IFormaPagoRepository formaPagos,
            ITesoreriaRepository? tesoreria = null)
        {
            // Every required dependency is rejected at construction if null; only the treasury
            // repository may be absent.
            _dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
            _conversor = conversor ?? throw new ArgumentNullException(nameof(conversor));
            _finanzasGateway = finanzasGateway ?? throw new ArgumentNullException(nameof(finanzasGateway));
            _formaPagos = formaPagos ?? throw new ArgumentNullException(nameof(formaPagos));
            _tesoreria = tesoreria;
        }

        /// <summary>
        /// Orquesta la persistencia de un movimiento financiero:
        ///   1. Determina la moneda maestra vía <c>IConversorMoneda</c>.
        ///   2. Resuelve la tasa de cada detalle mediante <c>ObtenerTasaCambioAsync</c>.
        ///   3. Calcula y asigna <c>MontoBase</c> a cada detalle.
        ///   4. Calcula <c>MontoTotal</c> del movimiento como la sumatoria de <c>MontoBase</c> de detalles activos.
        ///   5. Delega la proyección al Libro Mayor a través de <c>IFinanzasModuleGateway</c>.
        /// </summary>
        public async Task<int> RegistrarMovimientoAsync(
            MovimientoFinanciero movimiento,
            IEnumerable<DetalleMovimiento> detalles,
            CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(movimiento);
            // A null sequence is treated as empty. The list is built once, so the currency, rate
            // and base amount written into each detail below stay on the caller's objects.
            var detallesList = (detalles ?? Array.Empty<DetalleMovimiento>()).ToList();
            // A movement is rejected only when it has no details and its incoming total is not
            // positive. With no details and MontoTotal 50 it passes, and 50 is kept as the total.
            if (detallesList.Count == 0 && movimiento.MontoTotal <= 0)
            {
                throw new InvalidOperationException("Un MovimientoFinanciero debe contener al menos una línea de pago con monto mayor a cero.");
            }

            foreach (var det in detallesList)
            {
                // A blank currency becomes the base currency code, fetched once for each blank
                // detail. Any other value is trimmed and upper-cased, so " usd " becomes "USD"
                // before the rate lookup.
                if (string.IsNullOrWhiteSpace(det.Moneda))
                    det.Moneda = (await _conversor.ObtenerMonedaBaseAsync(ct)).Codigo;
                else
                    det.Moneda = det.Moneda.Trim().ToUpperInvariant();
                // A rate supplied as a positive number is kept; zero or a negative rate is
                // replaced by the conversor's rate for the normalized code.
                if (det.TasaCambio <= 0)
                    det.TasaCambio = await _conversor.ObtenerTasaCambioAsync(det.Moneda, ct);
                // MontoBase is computed for every detail, inactive ones included, but only active
                // details count toward the total below.
                det.MontoBase = _conversor.ConvertirConTasa(det.Monto, det.TasaCambio);
            }

            // With active details at base 100 and an inactive one at 40, the total is 100. If
            // details exist but none is active, the sum is 0. The incoming total survives only
            // when no details were given.
            var montoTotal = detallesList.Any()
                ? detallesList.Where(d => d.Estado).Sum(d => d.MontoBase)
                : movimiento.MontoTotal;

            movimiento.MontoTotal = montoTotal;
            // MontoRecibido is filled with the total only when the caller left it at zero or
            // below.
            if (movimiento.MontoRecibido <= 0)
                movimiento.MontoRecibido = montoTotal;
            // Vuelto y moneda/tasa de vuelto llegan del POS (Cobro.Vuelto / VueltoMoneda / TasaVuelto)
            // y no se sobrescriben.
            if (movimiento.Fecha == default) movimiento.Fecha = DateTime.Now;

            // This stays null when the copy is not migrable or the gateway returns null. In that
            // case the method returns 0 and the treasury entries carry no ledger reference.
            ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero? asientoModulo = null;
            // The copy is built after the total, received amount and date are settled, so it
            // carries the final values. The payment-form map it returns is reused below to find
            // bank accounts.
            var (legacy, formasMap) = await PrepararParaDoblePartidaAsync(movimiento, detallesList, ct);
            // A non-migrable movement (inactive, APERTURA/CIERRE, or no active details) skips the
            // ledger, but the treasury step below still runs.
            if (LibroMayorMapper.EsMigrable(legacy))
            {
                try
                {
                    asientoModulo = await _finanzasGateway.RegistrarEnDoblePartidaAsync(legacy, ct);
                }
                catch (Exception ex)
                {
                    // Any ledger failure is rethrown with the module and reference attached.
                    // Because this leaves the method, no treasury entry is attempted for this
                    // movement.
                    throw new InvalidOperationException(
                        $"No se pudo registrar el asiento en el Libro Mayor del módulo Finanzas ({movimiento.ModuloOrigen} #{movimiento.ReferenciaId}).",
                        ex);
                }
            }

            if (_tesoreria is not null)
            {
                // The comparison ignores case; any type other than INGRESO is projected as an
                // Egreso.
                var esIngreso = string.Equals(movimiento.TipoMovimiento, "INGRESO", StringComparison.OrdinalIgnoreCase);

                foreach (var det in detallesList.Where(d => d.Estado))
                {
                    // Only active details whose payment form was found in the catalog and has a
                    // positive bank account id get a treasury entry, one entry per detail.
                    if (formasMap.TryGetValue(det.IdFormaPago, out var formaPago) &&
                        formaPago.IdCuentaBancaria.HasValue &&
                        formaPago.IdCuentaBancaria.Value > 0)
                    {
                        try
                        {
                            // Local and Unspecified dates are converted with ToUniversalTime,
                            // which treats Unspecified as local time; UTC dates pass unchanged.
                            var fecha = movimiento.Fecha == default
                                ? DateTime.UtcNow
                                : (movimiento.Fecha.Kind == DateTimeKind.Utc ? movimiento.Fecha : movimiento.Fecha.ToUniversalTime());

                            // With no description, the concept reads like "VENTA #15 - Efectivo".
                            // That "MODULE #ref" prefix followed by a space is what
                            // AnularPorOrigenAsync matches on.
                            var concepto = !string.IsNullOrWhiteSpace(movimiento.Descripcion)
                                ? movimiento.Descripcion
                                : $"{movimiento.ModuloOrigen} #{movimiento.ReferenciaId} - {formaPago.Nombre}";

                            // BeneficiarioOrdenante always starts with "MODULE #ref", so annulment
                            // can still find the entry when Concepto holds a free description. A
                            // non-positive user id is stored as "1".
                            var movTesoreria = new MovimientoTesoreria
                            {
                                IdCuenta = formaPago.IdCuentaBancaria.Value,
                                FechaOperacion = fecha,
                                Tipo = esIngreso ? TipoMovimientoTesoreria.Ingreso : TipoMovimientoTesoreria.Egreso,
                                Monto = det.Monto,
                                Moneda = det.Moneda,
                                TasaCambio = det.TasaCambio,
                                MontoBase = det.MontoBase,
                                ReferenciaBancaria = string.IsNullOrWhiteSpace(det.NumeroOperacion)
                                    ? $"{movimiento.ModuloOrigen} #{movimiento.ReferenciaId}"
                                    : det.NumeroOperacion,
                                BeneficiarioOrdenante = $"{movimiento.ModuloOrigen} #{movimiento.ReferenciaId} ({formaPago.Nombre})",
                                Concepto = concepto,
                                IdMovimientoFinanzasRef = asientoModulo?.IdMovimiento,
                                EstaConciliado = false,
                                FechaCreacionUtc = DateTime.UtcNow,
                                IdUsuario = movimiento.IdUsuario > 0 ? movimiento.IdUsuario.ToString() : "1"
                            };

                            // Any failure here is swallowed for this detail only; the loop goes on
                            // with the remaining details.
                            await _tesoreria.RegistrarMovimientoAsync(movTesoreria, ct);
                        }
                        catch
                        {
                            // Un fallo de proyección a Tesorería no aborta la transacción financiera principal
                        }
                    }
                }
            }

            // Returns the ledger entry id, or 0 when no ledger entry was created.
            return asientoModulo?.IdMovimiento ?? 0;
        }

        /// <summary>
        /// Enriquece un movimiento y sus líneas con la información del catálogo de formas de pago antes
        /// de delegar al Libro Mayor. Las cuentas se toman de los datos del catálogo maestro.
        /// </summary>
        private async Task<(MovimientoFinanciero legacy, Dictionary<int, ZenvaRa.Finanzas.Shared.Entities.FormaPago> formasMap)> PrepararParaDoblePartidaAsync(
            MovimientoFinanciero movimiento,
            List<DetalleMovimiento> detallesList,
            CancellationToken ct)
        {
            // The catalog is queried once per distinct payment-form id. Ids not found are left out
            // of the map.
            var formas = new Dictionary<int, ZenvaRa.Finanzas.Shared.Entities.FormaPago>();
            foreach (var id in detallesList.Select(d => d.IdFormaPago).Distinct())
            {
                var canonica = await _formaPagos.ObtenerPorIdAsync(id, ct);
                if (canonica is not null)
                    formas[id] = canonica;
            }

            // A separate object graph is built, so the mapper reads this copy and never touches
            // the caller's movement or details.
            var legacy = new MovimientoFinanciero
            {
                IdSesion = movimiento.IdSesion,
                IdUsuario = movimiento.IdUsuario,
                Fecha = movimiento.Fecha,
                TipoMovimiento = movimiento.TipoMovimiento,
                ModuloOrigen = movimiento.ModuloOrigen,
                ReferenciaId = movimiento.ReferenciaId,
                Descripcion = movimiento.Descripcion,
                MontoTotal = movimiento.MontoTotal,
                MontoRecibido = movimiento.MontoRecibido,
                Vuelto = movimiento.Vuelto,
                MonedaVuelto = movimiento.MonedaVuelto,
                TasaVuelto = movimiento.TasaVuelto,
                Estado = movimiento.Estado,
                Detalles = detallesList.Select(d =>
                {
                    var detalle = new DetalleMovimiento
                    {
                        IdFormaPago = d.IdFormaPago,
                        Monto = d.Monto,
                        Moneda = d.Moneda,
                        TasaCambio = d.TasaCambio,
                        MontoBase = d.MontoBase,
                        NumeroOperacion = d.NumeroOperacion,
                        Estado = d.Estado
                    };
                    // A detail whose form is missing from the catalog gets a null FormaPago.
                    // LibroMayorMapper.CuentaDinero then falls to the Banco account, because a
                    // null name is not "Efectivo". A positive IdCuentaFinanciera from the catalog
                    // takes precedence over the name.
                    detalle.FormaPago = formas.TryGetValue(d.IdFormaPago, out var c)
                        ? new OBBETIX.StoreLogic.Entities.Finanzas.FormaPago
                        {
                            IdFormaPago = d.IdFormaPago,
                            Nombre = c.Nombre,
                            Estado = c.Estado,
                            IdCuentaBancaria = c.IdCuentaBancaria,
                            IdCuentaFinanciera = c.IdCuentaFinanciera
                        }
                        : null!;
                    return detalle;
                }).ToList()
            };
            return (legacy, formas);
        }

        public async Task<int> AnularPorOrigenAsync(string moduloOrigen, int referenciaId, CancellationToken ct = default)
        {
            // A null module becomes an empty string, and like any unknown text it maps to
            // ModuloOrigen.GASTO.
            var mod = LibroMayorMapper.MapearModulo(moduloOrigen ?? string.Empty);
            var anulados = await _finanzasGateway.AnularPorOrigenAsync(mod, referenciaId, ct);

            // Treasury annulment is skipped when there is no treasury repository or the reference
            // is not positive. Only the ledger count is returned either way.
            if (_tesoreria is not null && referenciaId > 0)
            {
                try
                {
                    // Treasury movements are loaded and then filtered in memory by text, since
                    // entries are linked to their origin only through Concepto and
                    // BeneficiarioOrdenante.
                    var lineas = await _tesoreria.ObtenerMovimientosAsync(0, null, null, null, ct);
                    // The prefix uses the raw module string, not the mapped enum. "VENTA #12"
                    // matches "VENTA #12 - Efectivo" and "VENTA #12 (Tarjeta)", but entries
                    // registered under "ABONO" are not found by an "ABONO_CLIENTE" annulment.
                    var prefijo = $"{moduloOrigen} #{referenciaId}";
                    // An exact match or the prefix plus a space is required, so "VENTA #1" never
                    // matches "VENTA #12". A described movement keeps its origin only in BeneficiarioOrdenante.
                    bool DeOrigen(string? texto) => !string.IsNullOrEmpty(texto) && (texto == prefijo || texto.StartsWith(prefijo + " "));
                    // An entry that matches on both fields is still selected only once, because
                    // the filter tests each entry a single time.
                    var anular = lineas.Where(m => DeOrigen(m.Concepto) || DeOrigen(m.BeneficiarioOrdenante)).ToList();
                    foreach (var linea in anular)
                    {
                        // The catch surrounds the whole loop, so one failed annulment stops the
                        // remaining ones without surfacing an error.
                        await _tesoreria.AnularMovimientoAsync(linea.IdMovimientoTesoreria, ct);
                    }
                }
                catch
                {
                }
            }

            return anulados;
        }
    }
}
