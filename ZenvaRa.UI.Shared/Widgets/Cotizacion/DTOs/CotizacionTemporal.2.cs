/*
 * Adds up the selected lines into a total rounded to two decimals and measures it against an
 * optional budget.
 */
namespace ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

public class CotizacionTemporal
{
    public List<LineaCotizacion> ItemsSeleccionados { get; set; } = new();

    public decimal Subtotal => Math.Round(ItemsSeleccionados.Sum(l => l.Subtotal), 2, MidpointRounding.AwayFromZero);
    public decimal Total => Subtotal;
    public decimal? Presupuesto { get; set; }
    public decimal? Restante => Presupuesto.HasValue ? Presupuesto.Value - Total : null;
    public bool ExcedePresupuesto => Presupuesto.HasValue && Total > Presupuesto.Value;
    /// <summary>
    /// Budget 200 and total 250 give 125.0, which is capped at 100; a missing budget, or one of
    /// zero or less, yields 0 with no division.
    /// </summary>
    public decimal PorcentajeConsumido => Presupuesto.HasValue && Presupuesto.Value > 0
        ? Math.Min(100m, Math.Round((Total / Presupuesto.Value) * 100m, 1))
        : 0m;
}
