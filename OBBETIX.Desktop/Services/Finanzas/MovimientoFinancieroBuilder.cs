/*
 * Turns a list of payment lines into an unsaved MovimientoFinanciero with one DetalleMovimiento
 * per line, replacing blank or invalid inputs with defaults. Each line's amount is converted to
 * base currency first. The header's received amount is the sum of those converted amounts. Apart
 * from reading the clock, the method uses no outside state and touches no database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBETIX.StoreLogic.Entities.Finanzas;

namespace OBBETIX.Desktop.Services.Finanzas
{
    /// <summary>DTO para cada línea de pago del cobro mixto.</summary>
    public record LineaPagoDTO(
        int    FormaPagoId,
        decimal Monto,
        string  NumeroOperacion = "",
        string  Moneda          = "BASE",
        decimal TasaCambio      = 1m);

    /// <summary>
    /// Construye el par MovimientoFinanciero + List&lt;DetalleMovimiento&gt; a partir de las líneas de pago.
    /// </summary>
    public static class MovimientoFinancieroBuilder
    {
        public static (MovimientoFinanciero movimiento, List<DetalleMovimiento> detalles) CrearMovimiento(
            string              tipoMovimiento,
            string              moduloOrigen,
            int                 referenciaId,
            int                 idUsuario,
            int?                idSesion,
            string              descripcion,
            decimal             montoRequerido,
            List<LineaPagoDTO>  lineasPago,
            decimal             vuelto       = 0m,
            string              monedaVuelto = "BASE",
            decimal             tasaVuelto   = 1m)
        {
            // A null list yields no details and a received amount of zero. The total is then
            // montoRequerido, or 0 if that is not positive.
            var detalles = (lineasPago ?? new List<LineaPagoDTO>())
                .Select(l =>
                {
                    // A zero or negative rate is treated as 1. Other amounts are divided by the
                    // rate and rounded to two decimals, half away from zero: 365.00 at rate 36.5
                    // gives 10.00, and 100 at rate 3 gives 33.33.
                    var tasa      = l.TasaCambio > 0m ? l.TasaCambio : 1m;
                    var montoBase = tasa == 1m ? l.Monto : System.Math.Round(l.Monto / tasa, 2, System.MidpointRounding.AwayFromZero);

                    return new DetalleMovimiento
                    {
                        IdFormaPago     = l.FormaPagoId,
                        Monto           = l.Monto,
                        Moneda          = string.IsNullOrWhiteSpace(l.Moneda) ? "BASE" : l.Moneda,
                        TasaCambio      = tasa,
                        MontoBase       = montoBase,
                        NumeroOperacion = l.NumeroOperacion ?? string.Empty,
                        Estado          = true
                    };
                })
                .ToList();

            var montoRecibido = detalles.Sum(d => d.MontoBase);
            // A positive montoRequerido wins; otherwise the total is what was received. Lines
            // worth 10.00 and 5.50 in base, with montoRequerido 0, give a MontoTotal of 15.50.
            var total = montoRequerido > 0m ? montoRequerido : montoRecibido;

            // Non-positive user ids become 1. Type and module are upper-cased, defaulting to
            // INGRESO and GENERAL. A blank description is built from the raw, not upper-cased,
            // type, module and reference id. The vuelto is stored as given, and a non-positive
            // vuelto rate becomes 1.
            var movimiento = new MovimientoFinanciero
            {
                IdSesion        = idSesion,
                IdUsuario       = idUsuario > 0 ? idUsuario : 1,
                TipoMovimiento  = string.IsNullOrWhiteSpace(tipoMovimiento) ? "INGRESO" : tipoMovimiento.ToUpper(),
                ModuloOrigen    = string.IsNullOrWhiteSpace(moduloOrigen) ? "GENERAL" : moduloOrigen.ToUpper(),
                ReferenciaId    = referenciaId,
                Descripcion     = string.IsNullOrWhiteSpace(descripcion)
                    ? $"{tipoMovimiento} {moduloOrigen} #{referenciaId}"
                    : descripcion.Trim(),
                MontoTotal      = total,
                MontoRecibido   = montoRecibido,
                Vuelto          = vuelto,
                MonedaVuelto    = string.IsNullOrWhiteSpace(monedaVuelto) ? "BASE" : monedaVuelto,
                TasaVuelto      = tasaVuelto > 0m ? tasaVuelto : 1m,
                Estado          = true,
                Fecha           = System.DateTime.Now
            };

            return (movimiento, detalles);
        }
    }
}
