/*
 * Spreads the sum of a purchase's extra charges across its lines in proportion to volume, base
 * quantity or line subtotal, as chosen by the single method argument, and sets each line's landed
 * unit cost. Shares are rounded to 2 decimals and the last line takes whatever remains, so a
 * positive charge total is split exactly. Only CostoProrrateado and CostoUnitarioRealLanded are
 * written, so Subtotal, Cantidad and Cbm must be set before the call.
 */
using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.Services;

/// <summary>
/// Calculadora de Landed Cost and Prorrateo.
/// </summary>
public class LandedCostCalculator : ILandedCostCalculator
{
    /// <inheritdoc />
    public void DistribuirCostos(
        List<DetalleCompra> detalles,
        List<CostoAdicionalCompra> costosAdicionales,
        MetodoProrrateo metodo)
    {
        if (detalles.Count == 0) return;

        decimal totalCostosAdicionales = costosAdicionales.Sum(c => c.Monto);

        // With no positive charge total every share is 0 and the unit cost is subtotal per unit to
        // 4 decimals; a zero quantity falls back to the invoice price.
        if (totalCostosAdicionales <= 0m)
        {
            foreach (var det in detalles)
            {
                det.CostoProrrateado = 0m;
                det.CostoUnitarioRealLanded = det.Cantidad > 0 ? Math.Round(det.Subtotal / det.Cantidad, 4, MidpointRounding.AwayFromZero) : det.CostoUnitarioFactura;
            }
            return;
        }

        decimal baseTotalAProrratear = 0m;
        switch (metodo)
        {
            case MetodoProrrateo.CBM:
                baseTotalAProrratear = detalles.Sum(d => d.Cbm);
                break;
            case MetodoProrrateo.CANTIDAD:
                baseTotalAProrratear = detalles.Sum(d => d.Cantidad);
                break;
            case MetodoProrrateo.VALOR:
            default:
                baseTotalAProrratear = detalles.Sum(d => d.Subtotal);
                break;
        }

        // A zero base, such as CBM prorating over lines without dimensions, splits evenly instead:
        // 100 over 3 lines gives 33.33, 33.33 and 33.34.
        if (baseTotalAProrratear <= 0m)
        {
            decimal porItemLegacy = Math.Round(totalCostosAdicionales / detalles.Count, 2, MidpointRounding.AwayFromZero);
            decimal assignedLegacy = 0m;
            for (int i = 0; i < detalles.Count; i++)
            {
                var det = detalles[i];
                if (i == detalles.Count - 1) det.CostoProrrateado = totalCostosAdicionales - assignedLegacy;
                else
                {
                    det.CostoProrrateado = porItemLegacy;
                    assignedLegacy += porItemLegacy;
                }
                CalcularUnitarioReal(det);
            }
            return;
        }

        decimal assigned = 0m;
        for (int i = 0; i < detalles.Count; i++)
        {
            var det = detalles[i];
            if (i == detalles.Count - 1)
            {
                det.CostoProrrateado = totalCostosAdicionales - assigned;
            }
            else
            {
                decimal ratio;
                switch (metodo)
                {
                    case MetodoProrrateo.CBM:
                        ratio = det.Cbm / baseTotalAProrratear;
                        break;
                    case MetodoProrrateo.CANTIDAD:
                        ratio = det.Cantidad / baseTotalAProrratear;
                        break;
                    default:
                        ratio = det.Subtotal / baseTotalAProrratear;
                        break;
                }

                det.CostoProrrateado = Math.Round(totalCostosAdicionales * ratio, 2, MidpointRounding.AwayFromZero);
                assigned += det.CostoProrrateado;
            }

            CalcularUnitarioReal(det);
        }
    }

    private static void CalcularUnitarioReal(DetalleCompra d)
    {
        // A non-positive quantity divides by 1, so the unit cost becomes the subtotal plus its
        // share.
        int qty = d.Cantidad > 0 ? d.Cantidad : 1;
        d.CostoUnitarioRealLanded = Math.Round((d.Subtotal + d.CostoProrrateado) / qty, 4, MidpointRounding.AwayFromZero);
    }
}
