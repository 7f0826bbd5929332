/*
 * Checks how the landed-cost calculator spreads additional costs over invoice lines, once with no
 * method given and once by volume ("CBM"). Each test builds lines with the Linea helper and passes
 * them to CalcularLandedCost with cost entries tagged by category. It then compares the per-line
 * prorated amounts and the totals against hand-computed values.
 */
using OBBETIX.StoreLogic.Services.Abastecimiento;

namespace ZenvaRa.Tests.StoreLogic;

public class LandedCostCalculatorTests
{
    /// <summary>
    /// Width, length and quantities are fixed at 1, so a line's volume equals its alto and its
    /// value equals its price; the id doubles as product id.
    /// </summary>
    private static LineaProrrateoInput Linea(int id, decimal precio, decimal alto) => new()
    {
        LineaId = id, ProductoId = id, CantidadPresentacion = 1, CantidadBase = 1,
        PrecioUnitarioFactura = precio, Alto = alto, Ancho = 1, Largo = 1
    };

    [Fact]
    public void PorValor_ComisionSobreFobMasOrigenYCentavosALaUltimaLinea()
    {
        ILandedCostCalculatorService calc = new LandedCostCalculatorService();
        var lineas = new[] { Linea(1, 100, 1), Linea(2, 100, 1), Linea(3, 100, 1) };
        var costos = new[]
        {
            new CostoAdicionalInput { IdCosto = 1, CategoriaCosto = "ORIGEN", Monto = 30 },
            new CostoAdicionalInput { IdCosto = 2, CategoriaCosto = "LOGISTICA_INTERNACIONAL", Monto = 100 }
        };

        // Commission of 10% is taken on FOB plus ORIGEN, (300 + 30) × 0.10 = 33, and the grand
        // total is 300 + 30 + 100 + 33 = 463.
        var r = calc.CalcularLandedCost(lineas, costos, porcentajeComisionPlataforma: 10m);

        Assert.Equal(33m, r.MontoComisionCalculada);
        Assert.Equal(463m, r.GranTotalLanded);
        // The 100 of freight split in thirds gives 33.33 twice, and the last line takes the
        // leftover cent so the parts add up to exactly 100.
        Assert.Equal(new[] { 33.33m, 33.33m, 33.34m }, r.Lineas.Select(l => l.CostoFleteInternacionalProrrateado));
        Assert.Equal(r.TotalCostosAdicionales, r.Lineas.Sum(l => l.CostoProrrateadoTotalLinea));
    }

    [Fact]
    public void PorCbm_FleteSegunVolumenYAduanaSegunValor()
    {
        ILandedCostCalculatorService calc = new LandedCostCalculatorService();
        // Volumes are 1 and 3 and values are 300 and 100, so freight of 100 splits 25/75 by volume
        // while customs of 40 splits 30/10 by value.
        var lineas = new[] { Linea(1, 300, 1), Linea(2, 100, 3) };
        var costos = new[]
        {
            new CostoAdicionalInput { IdCosto = 1, CategoriaCosto = "LOGISTICA_INTERNACIONAL", Monto = 100 },
            new CostoAdicionalInput { IdCosto = 2, CategoriaCosto = "ADUANAS_LOCALES", Monto = 40 }
        };

        var r = calc.CalcularLandedCost(lineas, costos, metodoProrrateoPredeterminado: "CBM");

        Assert.Equal(new[] { 25m, 75m }, r.Lineas.Select(l => l.CostoFleteInternacionalProrrateado));
        Assert.Equal(new[] { 30m, 10m }, r.Lineas.Select(l => l.CostoAduanaProrrateado));
    }
}
