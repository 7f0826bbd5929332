using System;
using System.Collections.Generic;
using System.Linq;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;

namespace OBBETIX.StoreLogic.Services.Finanzas
{
    /// <summary>
    /// Responsabilidad única: traducir <see cref="Entities.Finanzas.MovimientoFinanciero"/> de
    /// StoreLogic al esquema canónico de partida doble de <c>ZenvaRa.Finanzas</c>.
    /// No contiene lógica de persistencia ni de negocio — solo conversión pura.
    /// </summary>
    /// <remarks>
    /// Asignación de cuentas canónicas (catálogo ZenvaRa):
    ///   1 = Caja (efectivo)   · 2 = Banco   · 4 = Inventario
    ///   8 = Ingresos          · 9 = Gastos
    /// El par débito/crédito de cada detalle se determina con el tipo del movimiento:
    ///   INGRESO (venta/abono): DÉBITO dinero · CRÉDITO ingresos
    ///   EGRESO  (gasto):       DÉBITO gastos · CRÉDITO dinero
    /// </remarks>
    public static class LibroMayorMapper
    {
        public const int CuentaCaja = 1;
        public const int CuentaBanco = 2;
        public const int CuentaInventario = 4;
        public const int CuentaIngresos = 8;
        public const int CuentaGastos = 9;

        // Módulos operativos sin contrapartida económica definida en el Libro Mayor:
        //   APERTURA / CIERRE → reajustes de caja que no crean una contrapartida de ingreso/gasto/dinero unívoca.
        private static readonly string[] ModulosNoMigrables = { "APERTURA", "CIERRE" };

        /// <summary>
        /// Decide si un movimiento legacy puede proyectarse al Libro Mayor. Un movimiento inactivo,
        /// de apertura o cierre, o sin detalles activos no se migra.
        /// </summary>
        public static bool EsMigrable(OBBETIX.StoreLogic.Entities.Finanzas.MovimientoFinanciero? legacy)
        {
            if (legacy is null || !legacy.Estado) return false;
            // The check runs before the detail check, so an opening or closing is rejected even
            // when it has active lines.
            if (ModulosNoMigrables.Contains(legacy.ModuloOrigen)) return false;
            if (legacy.Detalles is null || !legacy.Detalles.Any(d => d.Estado)) return false;
            return true;
        }

        /// <summary>Mapea la referencia textual de origen legacy al enum del módulo canónico.</summary>
        public static ModuloOrigen MapearModulo(string moduloOrigen) => moduloOrigen switch
        {
            "VENTA"                           => ModuloOrigen.VENTA,
            "COMPRA" or "COTIZACION_COMPRA"   => ModuloOrigen.COMPRA,
            "GASTO"                           => ModuloOrigen.GASTO,
            "APERTURA"                        => ModuloOrigen.APERTURA,
            "CIERRE"                          => ModuloOrigen.CIERRE,
            "ABONO" or "ABONO_CLIENTE"        => ModuloOrigen.COBRO_CREDITO,
            _                                 => ModuloOrigen.GASTO
        };

        /// <summary>
        /// Proyecta un <see cref="Entities.Finanzas.MovimientoFinanciero"/> legacy a su agregado canónico.
        /// El resultado de este método es el que consume el Libro Mayor vía <c>IFinanzasModuleGateway</c>.
        /// </summary>
        public static MovimientoFinanciero Mapear(OBBETIX.StoreLogic.Entities.Finanzas.MovimientoFinanciero legacy)
        {
            ArgumentNullException.ThrowIfNull(legacy);
            if (!EsMigrable(legacy))
                throw new InvalidOperationException($"El movimiento {legacy.IdMovimiento} no es migrable.");
            return MapearAgregado(new[] { legacy });
        }

        /// <summary>
        /// Proyecta múltiples movimientos legacy en un único agregado canónico.
        /// </summary>
        public static MovimientoFinanciero MapearAgregado(IReadOnlyList<OBBETIX.StoreLogic.Entities.Finanzas.MovimientoFinanciero> legacyMovs)
        {
            // Every movement must be migrable, otherwise the whole batch is rejected with no
            // partial result.
            ArgumentNullException.ThrowIfNull(legacyMovs);
            if (legacyMovs.Count == 0) throw new InvalidOperationException("No hay movimientos para agregar.");
            if (legacyMovs.Any(m => !EsMigrable(m))) throw new InvalidOperationException("Uno o más movimientos no son migrables.");

            // Header fields and the ledger group come from the first movement only, even when
            // later movements differ in type or module.
            var primero = legacyMovs[0];
            var esIngreso = string.Equals(primero.TipoMovimiento, "INGRESO", StringComparison.OrdinalIgnoreCase);
            var grupoCuenta = CuentaContrapartida(primero.ModuloOrigen, esIngreso);

            var mov = new MovimientoFinanciero
            {
                IdSesion = primero.IdSesion,
                IdUsuario = primero.IdUsuario,
                Fecha = primero.Fecha,
                ModuloOrigen = MapearModulo(primero.ModuloOrigen),
                GrupoContable = GrupoDe(grupoCuenta),
                ReferenciaId = primero.ReferenciaId,
                Descripcion = primero.Descripcion ?? string.Empty,
                MontoRecibido = primero.MontoRecibido,
                Vuelto = primero.Vuelto,
                MonedaVuelto = primero.MonedaVuelto,
                TasaVuelto = primero.TasaVuelto,
                Estado = true,
                Detalles = new List<DetalleMovimiento>()
            };

            foreach (var legacy in legacyMovs)
            {
                // Type and counter account are worked out per movement, so each movement's lines
                // balance on their own.
                var esIngresoLocal = string.Equals(legacy.TipoMovimiento, "INGRESO", StringComparison.OrdinalIgnoreCase);
                var cuentaContra = CuentaContrapartida(legacy.ModuloOrigen, esIngresoLocal);
                // Income debits money and credits the counter account; any other type, including
                // unknown text, takes the expense direction.
                var lineaDinero = esIngresoLocal ? TipoLineaContable.DEBE : TipoLineaContable.HABER;
                var lineaContra = esIngresoLocal ? TipoLineaContable.HABER : TipoLineaContable.DEBE;

                // The null-forgiving operator holds because EsMigrable already rejected movements
                // whose Detalles is null.
                foreach (var det in legacy.Detalles!.Where(x => x.Estado))
                {
                    var cuentaDinero = CuentaDinero(det.FormaPago);
                    // Each active line yields one debit and one credit with the same MontoBase, so
                    // the entry always balances.
                    mov.Detalles.Add(new DetalleMovimiento
                    {
                        TipoLinea = lineaDinero,
                        IdCuentaFinanciera = cuentaDinero,
                        IdFormaPago = det.IdFormaPago,
                        Monto = det.Monto,
                        Moneda = det.Moneda,
                        TasaCambio = det.TasaCambio,
                        MontoBase = det.MontoBase,
                        NumeroOperacion = det.NumeroOperacion,
                        Estado = true
                    });
                    mov.Detalles.Add(new DetalleMovimiento
                    {
                        TipoLinea = lineaContra,
                        IdCuentaFinanciera = cuentaContra,
                        IdFormaPago = det.IdFormaPago,
                        Monto = det.Monto,
                        Moneda = det.Moneda,
                        TasaCambio = det.TasaCambio,
                        MontoBase = det.MontoBase,
                        NumeroOperacion = det.NumeroOperacion,
                        Estado = true
                    });
                }
            }

            // El total del asiento es el cargo sobre cada cuenta (la suma de los débitos), nunca
            // la suma de débitos y créditos — eso duplicaría el valor al tener ambos lados completos:
            // débito sobre dinero + crédito sobre ingresos/gastos.
            mov.MontoTotal = mov.Detalles
                .Where(x => x.TipoLinea == TipoLineaContable.DEBE)
                .Sum(x => x.MontoBase);
            // Example: two active lines of 30 and 70 base units give four detail rows and
            // MontoTotal 100, not 200.
            return mov;
        }

        // ─── Reglas de cuenta canónica ─────────────────────────────────────

        /// <summary>Cuenta de dinero a partir de la forma de pago. La caja (efectivo) conserva su id canónico; el resto cae en Banco.</summary>
        public static int CuentaDinero(OBBETIX.StoreLogic.Entities.Finanzas.FormaPago? formaPago)
        {
            // La asignación de cuenta es una responsabilidad derivada de la forma de pago.
            // Sin cuenta financiera asignada, se decide por el nombre de la forma de pago.
            if (formaPago is not null && formaPago.IdCuentaFinanciera is > 0)
                return formaPago.IdCuentaFinanciera.Value;
            // Used only when the payment method has no positive IdCuentaFinanciera. A null payment
            // method falls to Banco.
            return string.Equals(formaPago?.Nombre, "Efectivo", StringComparison.OrdinalIgnoreCase)
                ? CuentaCaja
                : CuentaBanco;
        }

        /// <summary>Compatible para código sin la relación de navegación a forma de pago.</summary>
        public static int CuentaDinero(string? formaPago)
            => string.Equals(formaPago, "Efectivo", StringComparison.OrdinalIgnoreCase) ? CuentaCaja : CuentaBanco;

        /// <summary>
        /// Cuenta de contrapartida del movimiento. Ventas y abonos se imputan a <see cref="CuentaIngresos"/>,
        /// gastos a <see cref="CuentaGastos"/> y compras a <see cref="CuentaInventario"/>; el resto según el tipo del movimiento.
        /// </summary>
        private static int CuentaContrapartida(string moduloOrigen, bool esIngreso) => moduloOrigen switch
        {
            "VENTA" or "ABONO" or "ABONO_CLIENTE" => CuentaIngresos,
            "GASTO"                               => CuentaGastos,
            "COMPRA" or "COTIZACION_COMPRA"       => CuentaInventario,
            _                                     => esIngreso ? CuentaIngresos : CuentaGastos
        };

        /// <summary>Grupo ERP derivado de la clasificación de la cuenta contable (nunca del lado de la partida).</summary>
        private static string GrupoDe(int cuenta) => cuenta switch
        {
            CuentaIngresos                    => "INGRESO",
            CuentaGastos                      => "GASTO",
            CuentaCaja or CuentaBanco
            or CuentaInventario               => "ACTIVO",
            _                                 => "NEUTRAL"
        };
    }
}
