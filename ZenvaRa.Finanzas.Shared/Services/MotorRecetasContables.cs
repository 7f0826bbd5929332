/*
 * Turns a business fact (RegistrarHechoContableDTO) into a MovimientoFinanciero whose
 * DetalleMovimiento lines debit and credit accounts according to a recipe chosen by the fact's
 * TipoOperacion. GenerarAsientoAsync fills the header, sends the fact to one private
 * Construir…Async recipe, then sets payment method 1 on any line left at 0, and returns the
 * movement without persisting it. Each recipe resolves accounts through
 * ObtenerCuentaIdPorTipoAsync unless the fact names a treasury account. That lookup reads an
 * in-memory account cache, which AsegurarCacheAsync fills from the repository on first use under a
 * semaphore. The cache and its flag are the only mutable state kept between calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Ports;
using ZenvaRa.Moneda.Shared.Ports;

namespace ZenvaRa.Finanzas.Shared.Services
{
    /// <summary>
    /// Motor central de compilación de recetas contables.
    /// Traduce hechos de negocio (eventos de otros microservicios) en asientos contables balanceados.
    /// </summary>
    public class MotorRecetasContables
    {
        /// <summary>
        /// Source of the account list; only ObtenerCuentasActivasAsync is called on it, from
        /// AsegurarCacheAsync, until one load succeeds.
        /// </summary>
        private readonly IMovimientoFinancieroRepository _repo;
        private readonly IConversorMoneda _conversor;
        /// <summary>
        /// Becomes true only after a repository load completes, so a failed or cancelled load
        /// leaves it false and the next lookup loads again.
        /// </summary>
        private bool _cacheInicializada;
        /// <summary>
        /// Accounts keyed by Id; an Id the repository returns twice overwrites the earlier entry
        /// rather than throwing.
        /// </summary>
        private readonly ConcurrentDictionary<int, CuentaFinanciera> _cacheCuentas = new();
        /// <summary>
        /// Lets one caller load at a time, so concurrent first lookups do not both query the
        /// repository.
        /// </summary>
        private readonly SemaphoreSlim _semaforo = new(1, 1);

        /// <summary>
        /// Only keeps the dependencies; no account is read until the first recipe asks for one.
        /// </summary>
        public MotorRecetasContables(IMovimientoFinancieroRepository repo, IConversorMoneda conversor)
        {
            _repo = repo;
            _conversor = conversor;
        }

        /// <summary>
        /// Punto de entrada: recibe un hecho contable y genera el movimiento completo con sus detalles balanceados.
        /// </summary>
        public async Task<MovimientoFinanciero> GenerarAsientoAsync(RegistrarHechoContableDTO hecho, CancellationToken ct = default)
        {
            // A null fact throws here, before any header or lookup work.
            ArgumentNullException.ThrowIfNull(hecho);

            // Header values default from the fact: a default Fecha becomes the current UTC time, a
            // ReferenciaId that is not an integer such as "F-42" becomes 0 while "42" becomes 42,
            // and a blank Descripcion becomes the operation plus document number, e.g. just
            // "VENTA_CONTADO" when the number is empty, because TrimEnd drops the trailing space.
            var mov = new MovimientoFinanciero
            {
                IdSesion = hecho.IdSesionCaja,
                IdUsuario = hecho.IdUsuario,
                Fecha = hecho.Fecha == default ? DateTime.UtcNow : hecho.Fecha,
                ModuloOrigen = hecho.ModuloOrigen,
                ReferenciaId = int.TryParse(hecho.ReferenciaId, out var refId) ? refId : 0,
                Descripcion = string.IsNullOrWhiteSpace(hecho.Descripcion)
                    ? $"{hecho.TipoOperacion} {hecho.NumeroDocumento}".TrimEnd()
                    : hecho.Descripcion,
                Detalles = new List<DetalleMovimiento>()
            };

            // One recipe per operation; each recipe sets GrupoContable and appends its lines to
            // mov.Detalles, and any enum value without a case reaches default and throws
            // NotSupportedException.
            switch (hecho.TipoOperacion)
            {
                case TipoOperacionContable.VENTA_CONTADO:
                    await ConstruirVentaContadoAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.VENTA_CREDITO:
                    await ConstruirVentaCreditoAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.COSTO_VENTA_KARDEX:
                    await ConstruirCostoVentaKardexAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.ABONO_CLIENTE:
                    await ConstruirAbonoClienteAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.DEVOLUCION_VENTA:
                    await ConstruirDevolucionVentaAsync(mov, hecho, ct);
                    break;
                // Returned goods reverse the cost entry: inventory is debited and cost credited.
                case TipoOperacionContable.DEVOLUCION_COSTO_VENTA_KARDEX:
                    // The full cost pair is built first so the swap below reverses both lines;
                    // GrupoContable stays NEUTRAL as set by the cost recipe.
                    await ConstruirCostoVentaKardexAsync(mov, hecho, ct);
                    foreach (var linea in mov.Detalles)
                        linea.TipoLinea = linea.TipoLinea == TipoLineaContable.DEBE ? TipoLineaContable.HABER : TipoLineaContable.DEBE;
                    break;
                // All four purchase kinds share one recipe, which picks the debited account from
                // TipoOperacion itself.
                case TipoOperacionContable.COMPRA_MERCANCIA:
                case TipoOperacionContable.COMPRA_MATERIA_PRIMA:
                case TipoOperacionContable.COMPRA_SERVICIO:
                case TipoOperacionContable.COMPRA_ACTIVO_FIJO:
                    await ConstruirCompraAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.PAGO_PROVEEDOR:
                    await ConstruirPagoProveedorAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.DEVOLUCION_COMPRA:
                    await ConstruirDevolucionCompraAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.GASTO_OPERATIVO:
                    await ConstruirGastoOperativoAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.TRANSFERENCIA_CUENTAS:
                    await ConstruirTransferenciaCuentasAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.APORTE_CAPITAL_EFECTIVO:
                    await ConstruirAporteCapitalEfectivoAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.APORTE_CAPITAL_ESPECIE:
                    await ConstruirAporteCapitalEspecieAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.NOMINA_DEVENGO:
                    await ConstruirNominaDevengoAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.NOMINA_PAGO:
                    await ConstruirNominaPagoAsync(mov, hecho, ct);
                    break;
                case TipoOperacionContable.NOMINA_ADELANTO:
                    await ConstruirNominaAdelantoAsync(mov, hecho, ct);
                    break;
                default:
                    throw new NotSupportedException($"La operación contable '{hecho.TipoOperacion}' no tiene una receta registrada.");
            }

            // Lines a recipe builds without a payment method take method 1, as DesgloseCobroDTO
            // does; 0 names no FormaPago and the foreign key refuses it.
            foreach (var linea in mov.Detalles.Where(d => d.IdFormaPago == 0))
                linea.IdFormaPago = 1;

            // Detalles keeps the order in which the recipe added its lines.
            return mov;
        }

        // ── Recetas de construcción de movimientos ─────────────────────

        private async Task ConstruirVentaContadoAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Cash sale: debit treasury with the total, credit revenue with the base and, when not
            // exempt with a positive tax, credit tax payable. With base 100, tax 16 and total 116
            // the lines are debit 116, credit 100, credit 16, so they balance when MontoTotal
            // equals the base plus the tax posted.
            mov.GrupoContable = "INGRESO";

            // Si viene desglose de cobro con múltiples medios, generar una línea DEBE por cada medio
            if (hecho.DesgloseCobro != null && hecho.DesgloseCobro.Count > 0)
            {
                // Each payment in the breakdown becomes its own debit with its own account,
                // method, currency and rate; hecho.MontoTotal is not used on this path, so the
                // breakdown amounts are what must match base plus tax for the entry to balance.
                foreach (var cobro in hecho.DesgloseCobro)
                {
                    mov.Detalles.Add(new DetalleMovimiento
                    {
                        TipoLinea = TipoLineaContable.DEBE,
                        IdCuentaFinanciera = cobro.IdCuentaTesoreria,
                        IdFormaPago = cobro.IdFormaPago,
                        Monto = cobro.Monto,
                        Moneda = cobro.Moneda,
                        TasaCambio = cobro.TasaCambio,
                        NumeroOperacion = cobro.NumeroOperacion
                    });
                }
            }
            else
            {
                // Without a breakdown, the fact's treasury account is used, falling back to the
                // Caja account, and a single debit carries method 1 and the whole total.
                var ctaTesoreria = hecho.IdCuentaTesoreria ?? await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Caja, ct);
                mov.Detalles.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = ctaTesoreria,
                    IdFormaPago = 1,
                    Monto = hecho.MontoTotal,
                    Moneda = hecho.Moneda,
                    TasaCambio = hecho.TasaCambio,
                    NumeroOperacion = hecho.NumeroOperacion
                });
            }

            // Revenue takes the base, not the total, because the tax goes on its own line below.
            var ctaIngresos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Ingresos, ct);
            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaIngresos,
                Monto = hecho.MontoBaseImponible,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });
            // Registrar impuesto si la venta no es exenta
            if (!hecho.EsExento && hecho.MontoImpuesto > 0)
            {
                var ctaImpuestos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.ImpuestosPorPagar, ct);
                mov.Detalles.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.HABER,
                    IdCuentaFinanciera = ctaImpuestos,
                    Monto = hecho.MontoImpuesto,
                    Moneda = hecho.Moneda,
                    TasaCambio = hecho.TasaCambio
                });
            }
        }

        private async Task ConstruirVentaCreditoAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Credit sale: same credits as a cash sale, but the total is debited to receivables
            // with payment method 3, and no treasury account from the fact is consulted.
            mov.GrupoContable = "INGRESO";

            var ctaCxC = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.CuentasPorCobrar, ct);
            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaCxC,
                IdFormaPago = 3,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });

            var ctaIngresos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Ingresos, ct);
            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaIngresos,
                Monto = hecho.MontoBaseImponible,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });

            if (!hecho.EsExento && hecho.MontoImpuesto > 0)
            {
                var ctaImpuestos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.ImpuestosPorPagar, ct);
                mov.Detalles.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.HABER,
                    IdCuentaFinanciera = ctaImpuestos,
                    Monto = hecho.MontoImpuesto,
                    Moneda = hecho.Moneda,
                    TasaCambio = hecho.TasaCambio
                });
            }
        }

        private async Task ConstruirCostoVentaKardexAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Cost of sale: moves MontoTotal from inventory (credit) to the cost account (debit);
            // both lines carry the same amount, so the pair balances for any total. The cost
            // account falls back to an active Gastos account when no Costos account is cached.
            mov.GrupoContable = "NEUTRAL";

            var ctaGastosCosto = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Costos, ct);
            var ctaInventario = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Inventario, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaGastosCosto,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaInventario,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });
        }

        private async Task ConstruirAbonoClienteAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Customer payment: debit treasury (the fact's account, else Caja) and credit
            // receivables with the same total; no tax line is posted.
            mov.GrupoContable = "ACTIVO";

            var ctaTesoreria = hecho.IdCuentaTesoreria ?? await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Caja, ct);
            var ctaCxC = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.CuentasPorCobrar, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaTesoreria,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaCxC,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });
        }

        private async Task ConstruirDevolucionVentaAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Sale return: revenue and tax are debited back and the total is credited to the
            // fact's treasury account when given, otherwise to receivables. With base 100, tax 16,
            // total 116: debit revenue 100, debit tax 16, credit 116.
            mov.GrupoContable = "INGRESO";

            var ctaIngresos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Ingresos, ct);
            var ctaContraparte = hecho.IdCuentaTesoreria ?? await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.CuentasPorCobrar, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaIngresos,
                Monto = hecho.MontoBaseImponible,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });

            if (!hecho.EsExento && hecho.MontoImpuesto > 0)
            {
                var ctaImpuestos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.ImpuestosPorPagar, ct);
                mov.Detalles.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = ctaImpuestos,
                    Monto = hecho.MontoImpuesto,
                    Moneda = hecho.Moneda,
                    TasaCambio = hecho.TasaCambio
                });
            }

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaContraparte,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });
        }

        private async Task ConstruirCompraAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Purchase: debit the charge account with the base and, when not exempt, tax payable
            // with the tax; credit the total to the fact's treasury account when one is given,
            // else to payables.
            mov.GrupoContable = "ACTIVO";

            // COMPRA_SERVICIO charges Gastos, COMPRA_ACTIVO_FIJO charges ActivoFijo, and the
            // merchandise and raw-material purchases fall through to Inventario.
            var tipoCuentaCargo = hecho.TipoOperacion switch
            {
                TipoOperacionContable.COMPRA_SERVICIO => TipoCuentaFinanciera.Gastos,
                TipoOperacionContable.COMPRA_ACTIVO_FIJO => TipoCuentaFinanciera.ActivoFijo,
                _ => TipoCuentaFinanciera.Inventario
            };

            var ctaCargo = await ObtenerCuentaIdPorTipoAsync(tipoCuentaCargo, ct);
            // Resolved every time, though it is used only when IdCuentaTesoreria is null.
            var ctaCxP = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.CuentasPorPagar, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaCargo,
                Monto = hecho.MontoBaseImponible,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });

            if (!hecho.EsExento && hecho.MontoImpuesto > 0)
            {
                var ctaImpuestos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.ImpuestosPorPagar, ct);
                mov.Detalles.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = ctaImpuestos,
                    Monto = hecho.MontoImpuesto,
                    Moneda = hecho.Moneda,
                    TasaCambio = hecho.TasaCambio
                });
            }

            var ctaHaber = hecho.IdCuentaTesoreria ?? ctaCxP;
            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaHaber,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });
        }

        private async Task ConstruirPagoProveedorAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Supplier payment: debit payables with the full total, then split the credit into a
            // treasury part and a tax part. EsExento is not consulted in this recipe; only
            // MontoImpuesto decides whether a tax line is added.
            mov.GrupoContable = "PASIVO";

            var ctaCxP = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.CuentasPorPagar, ct);
            // Paid from the fact's treasury account, or the Banco account when none is given.
            var ctaBancoCaja = hecho.IdCuentaTesoreria ?? await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Banco, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaCxP,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });

            // With total 116 and tax 16: debit 116, credit treasury 100, credit tax 16; with tax 0
            // the treasury line takes all 116 and no tax line follows.
            var montoBaseHaber = hecho.MontoImpuesto > 0 ? hecho.MontoTotal - hecho.MontoImpuesto : hecho.MontoTotal;

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaBancoCaja,
                Monto = montoBaseHaber,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });

            if (hecho.MontoImpuesto > 0)
            {
                var ctaImpuestos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.ImpuestosPorPagar, ct);
                mov.Detalles.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.HABER,
                    IdCuentaFinanciera = ctaImpuestos,
                    Monto = hecho.MontoImpuesto,
                    Moneda = hecho.Moneda,
                    TasaCambio = hecho.TasaCambio
                });
            }
        }

        private async Task ConstruirDevolucionCompraAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Purchase return: debit payables with the total, credit inventory with the base and,
            // when not exempt, tax payable with the tax. Inventory is credited whatever kind of
            // purchase is returned, and the fact's treasury account is not consulted. With 100, 16
            // and 116: debit 116, credit 100, credit 16.
            mov.GrupoContable = "ACTIVO";

            var ctaCxP = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.CuentasPorPagar, ct);
            var ctaInventario = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Inventario, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaCxP,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaInventario,
                Monto = hecho.MontoBaseImponible,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });

            if (!hecho.EsExento && hecho.MontoImpuesto > 0)
            {
                var ctaImpuestos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.ImpuestosPorPagar, ct);
                mov.Detalles.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.HABER,
                    IdCuentaFinanciera = ctaImpuestos,
                    Monto = hecho.MontoImpuesto,
                    Moneda = hecho.Moneda,
                    TasaCambio = hecho.TasaCambio
                });
            }
        }

        /// <summary>
        /// Expense: when no base is given (0 or less), the total less any tax posted is used as the
        /// expense, so a positive tax on a non-exempt fact still leaves the debits equal to the credit.
        /// </summary>
        private async Task ConstruirGastoOperativoAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            mov.GrupoContable = "GASTO";

            var ctaGasto = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Gastos, ct);
            // Paid from the fact's treasury account, or Caja when none is given.
            var ctaTesoreria = hecho.IdCuentaTesoreria ?? await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Caja, ct);

            // With base 0, total 116 and tax 16 not exempt: expense 100 and tax 16 debited, 116
            // credited; if exempt, the expense takes all 116 and no tax line is added. A positive
            // base is used as given.
            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaGasto,
                Monto = hecho.MontoBaseImponible > 0
                    ? hecho.MontoBaseImponible
                    : (!hecho.EsExento && hecho.MontoImpuesto > 0 ? hecho.MontoTotal - hecho.MontoImpuesto : hecho.MontoTotal),
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });

            if (!hecho.EsExento && hecho.MontoImpuesto > 0)
            {
                var ctaImpuestos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.ImpuestosPorPagar, ct);
                mov.Detalles.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = ctaImpuestos,
                    Monto = hecho.MontoImpuesto,
                    Moneda = hecho.Moneda,
                    TasaCambio = hecho.TasaCambio
                });
            }

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaTesoreria,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });
        }

        private async Task ConstruirTransferenciaCuentasAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Transfer: debit the destination and credit the origin with the same total. The
            // origin is the fact's treasury account or Banco; the destination comes from
            // MetricasAuxiliares["IdCuentaDestino"], else Caja.
            mov.GrupoContable = "ACTIVO";

            var ctaOrigen = hecho.IdCuentaTesoreria ?? await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Banco, ct);
            // The stored value is unboxed with (int), so it has to be a boxed int; a long, string
            // or null stored under that key throws instead of falling back to Caja.
            var ctaDestino = (hecho.MetricasAuxiliares != null && hecho.MetricasAuxiliares.TryGetValue("IdCuentaDestino", out var idDestObj))
                ? (int)idDestObj
                : await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Caja, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaDestino,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio
            });

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaOrigen,
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });
        }

        // ── Helpers de Búsqueda de Cuentas por Tipo ─────────────────

        private async Task<int> ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera tipo, CancellationToken ct)
        {
            // Loads the cache on first use; later calls return at the flag check without waiting
            // on the semaphore.
            await AsegurarCacheAsync(ct);

            // The first active cached account of the type wins; if several share a type, the pick
            // follows ConcurrentDictionary enumeration order, which that type does not guarantee.
            var cuenta = _cacheCuentas.Values.FirstOrDefault(c => c.TipoCuenta == tipo && c.Estado);
            if (cuenta != null) return cuenta.Id;

            // Only Costos has a second choice: an active Gastos account, tried before the fixed
            // table.
            if (tipo == TipoCuentaFinanciera.Costos)
            {
                var gasto = _cacheCuentas.Values.FirstOrDefault(c => c.TipoCuenta == TipoCuentaFinanciera.Gastos && c.Estado);
                if (gasto != null) return gasto.Id;
            }

            // When no cached account matches, a fixed Id per type is returned, so a lookup yields
            // an Id even with an empty cache; any type not listed maps to 1.
            return tipo switch
            {
                TipoCuentaFinanciera.Caja => 1,
                TipoCuentaFinanciera.Banco => 2,
                TipoCuentaFinanciera.ActivoFijo => 3,
                TipoCuentaFinanciera.Inventario => 4,
                TipoCuentaFinanciera.CuentasPorCobrar => 5,
                TipoCuentaFinanciera.CuentasPorPagar => 6,
                TipoCuentaFinanciera.ImpuestosPorPagar => 7,
                TipoCuentaFinanciera.Ingresos => 8,
                TipoCuentaFinanciera.Gastos => 9,
                TipoCuentaFinanciera.Patrimonio => 10,
                TipoCuentaFinanciera.Costos => 11,
                _ => 1
            };
        }

        private async Task AsegurarCacheAsync(CancellationToken ct)
        {
            // Fast path without the semaphore once a load has finished.
            if (_cacheInicializada) return;

            // The wait sits outside try, so a cancelled wait throws without calling Release for a
            // slot it never acquired.
            await _semaforo.WaitAsync(ct);
            try
            {
                // Checked again under the lock because another caller may have finished the load
                // while this one waited.
                if (_cacheInicializada) return;

                // If this throws or ct is cancelled, the flag stays false and finally releases the
                // semaphore, so a later call loads again.
                var cuentas = await _repo.ObtenerCuentasActivasAsync(ct);
                foreach (var c in cuentas)
                {
                    _cacheCuentas[c.Id] = c;
                }
                // Set only after the loop ends; an exception mid-loop leaves partial entries in
                // place but the flag false, and the next load overwrites them by Id.
                _cacheInicializada = true;
            }
            finally
            {
                // Also runs on the early return above, so every acquired slot is given back.
                _semaforo.Release();
            }
        }

        // ── Recetas de Capital y Nómina ─────────────────────────────────────

        private async Task ConstruirAporteCapitalEfectivoAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Cash capital contribution: debit treasury (the fact's account, else Banco) and
            // credit equity with the total, both marked method 1. The capital and payroll recipes
            // also set TipoMovimiento; the other recipes leave it as the entity initializes it.
            mov.GrupoContable = "INGRESO";
            mov.TipoMovimiento = TipoMovimientoFinanciero.INGRESO;

            var ctaTesoreria = hecho.IdCuentaTesoreria ?? await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Banco, ct);
            var ctaPatrimonio = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Patrimonio, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaTesoreria,
                IdFormaPago = 1, // EFECTIVO
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaPatrimonio,
                IdFormaPago = 1, // EFECTIVO
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });
        }

        private async Task ConstruirAporteCapitalEspecieAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // In-kind contribution: the total is debited to fixed assets and credited to equity;
            // no treasury account is involved, and the movement type is NEUTRAL.
            mov.GrupoContable = "PATRIMONIO";
            mov.TipoMovimiento = TipoMovimientoFinanciero.NEUTRAL;

            var ctaActivoFijo = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.ActivoFijo, ct);
            var ctaPatrimonio = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Patrimonio, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaActivoFijo,
                IdFormaPago = 1, // EFECTIVO
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaPatrimonio,
                IdFormaPago = 1, // EFECTIVO
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });
        }

        private async Task ConstruirNominaAdelantoAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Payroll advance: the amount is booked through the CuentasPorCobrar lookup and
            // credited to treasury (the fact's account, else Banco) as an outflow.
            mov.GrupoContable = "ACTIVO";
            mov.TipoMovimiento = TipoMovimientoFinanciero.EGRESO;

            var ctaAnticipo = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.CuentasPorCobrar, ct);
            var ctaTesoreria = hecho.IdCuentaTesoreria ?? await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Banco, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaAnticipo,
                IdFormaPago = 1, // EFECTIVO
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaTesoreria,
                IdFormaPago = 1, // EFECTIVO
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });
        }

        private async Task ConstruirNominaPagoAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Payroll payment: debits the account found by the CuentasPorPagar lookup and credits
            // treasury (the fact's account, else Banco) with the same total.
            mov.GrupoContable = "PASIVO";
            mov.TipoMovimiento = TipoMovimientoFinanciero.EGRESO;

            var ctaPasivoSueldos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.CuentasPorPagar, ct);
            var ctaTesoreria = hecho.IdCuentaTesoreria ?? await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Banco, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaPasivoSueldos,
                IdFormaPago = 1, // EFECTIVO
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaTesoreria,
                IdFormaPago = 1, // EFECTIVO
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });
        }

        private async Task ConstruirNominaDevengoAsync(MovimientoFinanciero mov, RegistrarHechoContableDTO hecho, CancellationToken ct)
        {
            // Payroll accrual: debits expenses and credits the CuentasPorPagar account with the
            // total; no treasury line is posted, so the type is NEUTRAL. NOMINA_PAGO debits the
            // account that same type lookup resolves to.
            mov.GrupoContable = "GASTO";
            mov.TipoMovimiento = TipoMovimientoFinanciero.NEUTRAL;

            var ctaGastoSueldos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.Gastos, ct);
            var ctaPasivoSueldos = await ObtenerCuentaIdPorTipoAsync(TipoCuentaFinanciera.CuentasPorPagar, ct);

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = ctaGastoSueldos,
                IdFormaPago = 1, // EFECTIVO
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });

            mov.Detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = ctaPasivoSueldos,
                IdFormaPago = 1, // EFECTIVO
                Monto = hecho.MontoTotal,
                Moneda = hecho.Moneda,
                TasaCambio = hecho.TasaCambio,
                NumeroOperacion = hecho.NumeroOperacion
            });
        }
    }
}
