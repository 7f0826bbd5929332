/*
 * Checks how LandedCostCalculator spreads extra costs over three purchase lines by value, quantity
 * or volume, and where the rounding lands. The shared lines have subtotals 300, 100 and 100 (sum
 * 500) and units 10, 30 and 10 (sum 50). The shared costs total 70 + 30 = 100.
 */
using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;
using ZenvaRa.Compras.Shared.Services;

namespace ZenvaRa.Tests.Compras;

public class LandedCostCalculatorTests
{
    private static List<DetalleCompra> Lineas() => new()
    {
        new DetalleCompra { CantidadPresentacion = 1, Cantidad = 10, Subtotal = 300m, Cbm = 0m },
        new DetalleCompra { CantidadPresentacion = 1, Cantidad = 30, Subtotal = 100m, Cbm = 0m },
        new DetalleCompra { CantidadPresentacion = 1, Cantidad = 10, Subtotal = 100m, Cbm = 0m },
    };

    private static List<CostoAdicionalCompra> Costos() => new()
    {
        new CostoAdicionalCompra { Concepto = "Flete", Monto = 70m },
        new CostoAdicionalCompra { Concepto = "Seguro", Monto = 30m },
    };

    [Fact]
    public void Por_valor_reparte_segun_subtotal_y_calcula_el_costo_unitario_real()
    {
        var lineas = Lineas();
        new LandedCostCalculator().DistribuirCostos(lineas, Costos(), MetodoProrrateo.VALOR);

        // 100 × 300/500 = 60, then 20 and 20. The unit landed cost is (300 + 60) / 10 = 36 and
        // (100 + 20) / 30 = 4.
        Assert.Equal(new[] { 60m, 20m, 20m }, lineas.Select(l => l.CostoProrrateado));
        Assert.Equal(36m, lineas[0].CostoUnitarioRealLanded);
        Assert.Equal(4m, lineas[1].CostoUnitarioRealLanded);
    }

    [Fact]
    public void Por_cantidad_reparte_por_unidades_y_la_ultima_linea_absorbe_el_redondeo()
    {
        var lineas = Lineas();
        var costos = new List<CostoAdicionalCompra> { new() { Concepto = "Flete", Monto = 100.03m } };
        new LandedCostCalculator().DistribuirCostos(lineas, costos, MetodoProrrateo.CANTIDAD);

        // 100.03 × 10/50 = 20.006 → 20.01 and 100.03 × 30/50 = 60.018 → 60.02. The last line takes
        // the remainder, 100.03 − 80.03 = 20.00, so the sum stays exact.
        Assert.Equal(new[] { 20.01m, 60.02m, 20.00m }, lineas.Select(l => l.CostoProrrateado));
        Assert.Equal(100.03m, lineas.Sum(l => l.CostoProrrateado));
    }

    [Fact]
    public void Por_volumen_reparte_segun_cbm()
    {
        var lineas = Lineas();
        lineas[0].Cbm = 0.5m;
        lineas[1].Cbm = 1.5m;
        lineas[2].Cbm = 0m;
        new LandedCostCalculator().DistribuirCostos(lineas, Costos(), MetodoProrrateo.CBM);

        // Cbm 0.5 and 1.5 out of 2 give 25 and 75, and the zero-volume line gets nothing.
        Assert.Equal(new[] { 25m, 75m, 0m }, lineas.Select(l => l.CostoProrrateado));
    }

    [Fact]
    public void Por_volumen_sin_medidas_reparte_por_igual_entre_lineas()
    {
        var lineas = Lineas();
        new LandedCostCalculator().DistribuirCostos(lineas, Costos(), MetodoProrrateo.CBM);

        // Every Cbm is zero, so the split is 100 / 3 = 33.33 each, with the last line absorbing
        // 33.34.
        Assert.Equal(new[] { 33.33m, 33.33m, 33.34m }, lineas.Select(l => l.CostoProrrateado));
    }
}
