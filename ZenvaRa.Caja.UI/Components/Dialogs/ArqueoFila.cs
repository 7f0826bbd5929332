/*
 * Models one row of a cash count (a denomination, its piece count, currency and exchange rate) and
 * yields a converted subtotal and an input DTO.
 */
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Services;

namespace ZenvaRa.Caja.UI.Components.Dialogs;

public sealed class ArqueoFila
{
    public decimal Denominacion { get; set; }
    public int Cantidad { get; set; }
    public string Moneda { get; set; } = "COP";
    public decimal TasaCambio { get; set; } = 1m;

    /// <summary>Subtotal en COP = denominación × cantidad × tasa.</summary>
    public decimal Subtotal
    {
        get
        {
            // A zero or negative rate gives a zero subtotal without calling the converter.
            if (TasaCambio <= 0m) return 0m;
            return ConversorMonedaHelper.ConvertirConTasa(Denominacion * Cantidad, TasaCambio);
        }
    }

    public bool EsUtil => Cantidad > 0 && TasaCambio > 0m;

    /// <summary>
    /// A blank currency becomes COP; otherwise " usd" is sent as "USD".
    /// </summary>
    public ConteoCajaInputDto ToDto() =>
        new ConteoCajaInputDto
        {
            Moneda = string.IsNullOrWhiteSpace(Moneda) ? "COP" : Moneda.Trim().ToUpperInvariant(),
            Denominacion = Denominacion,
            Cantidad = Cantidad,
            TasaCambio = TasaCambio
        };
}
