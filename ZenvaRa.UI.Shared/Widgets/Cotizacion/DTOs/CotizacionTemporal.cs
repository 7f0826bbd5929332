using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

/// <summary>
/// Estado reactivo editable en memoria para la cotización (antes de persistir).
/// </summary>
public class CotizacionTemporal
{
    /// <summary>
    /// Line subtotals are each rounded before they are summed. An empty list gives a Subtotal of 0.
    /// </summary>
    public List<LineaCotizacion> ItemsSeleccionados { get; set; } = new();
    
    /// <summary>
    /// Límite de presupuesto opcional que especifica el cliente (null si no hay control restrictivo).
    /// </summary>
    public decimal? Presupuesto { get; set; }

    /// <summary>
    /// The sum is rounded again to two decimals, midpoint away from zero. For example, lines of
    /// 1.005 and 2.005 become 1.01 and 2.01, for a total of 3.02.
    /// </summary>
    public decimal Subtotal => Math.Round(ItemsSeleccionados.Sum(l => l.Subtotal), 2, MidpointRounding.AwayFromZero);
    
    // Actualmente el total equivale al subtotal sin impuestos adicionales.
    public decimal Total => Subtotal;

    /// <summary>
    /// Monto disponible restante del presupuesto (null si no hay presupuesto configurado).
    /// </summary>
    public decimal? Restante => Presupuesto.HasValue ? Presupuesto.Value - Total : null;

    /// <summary>
    /// Indica si el presupuesto configurado fue superado en el carrito actual.
    /// </summary>
    public bool ExcedePresupuesto => Presupuesto.HasValue && Total > Presupuesto.Value;

    /// <summary>
    /// Porcentaje del presupuesto consumido (0 a 100). Retorna 0 si no hay presupuesto.
    /// </summary>
    public decimal PorcentajeConsumido => Presupuesto.HasValue && Presupuesto.Value > 0 
        ? Math.Min(100m, Math.Round((Total / Presupuesto.Value) * 100m, 1)) 
        : 0;
}
