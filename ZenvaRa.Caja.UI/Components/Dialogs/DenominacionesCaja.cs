/*
 * Builds one count row per base denomination, all sharing the given currency and rate.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenvaRa.Caja.UI.Components.Dialogs;

public static class DenominacionesCaja
{
    public static readonly decimal[] MonedaBase =
    [
        100000m, 50000m, 20000m, 10000m, 5000m, 2000m, 1000m, 500m, 200m, 100m, 50m
    ];

    /// <summary>
    /// Returns eleven rows from 100000 down to 50, each starting with a zero count.
    /// </summary>
    public static List<ArqueoFila> CrearFilas(string codigoMoneda, decimal tasaCambio = 1m)
    {
        return
        [
            .. MonedaBase.Select(d => new ArqueoFila { Moneda = codigoMoneda, Denominacion = d, TasaCambio = tasaCambio })
        ];
    }
}
