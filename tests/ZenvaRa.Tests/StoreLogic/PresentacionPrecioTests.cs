/*
 * Checks how a product presentation derives its sale price from its purchase price by markup, by
 * commercial margin or from a fixed price.
 */
using OBBETIX.StoreLogic.Entities.Inventario;

namespace ZenvaRa.Tests.StoreLogic;

public class PresentacionPrecioTests
{
    [Fact]
    public void Precio_de_venta_sigue_la_formula_de_margen_o_el_precio_fijo()
    {
        // Type 1 adds the percent to cost, 10 × 1.25 = 12.50; type 2 divides by one minus it, 10 /
        // 0.80 = 12.50.
        var markup = new PresentacionProducto { PrecioCompra = 10m, EsPrecioPorcentaje = true, PorcentajeGanancia = 25m, TipoFormulaMargen = 1 };
        var margenComercial = new PresentacionProducto { PrecioCompra = 10m, EsPrecioPorcentaje = true, PorcentajeGanancia = 20m, TipoFormulaMargen = 2 };
        // The fixed price 11.999 is expected back rounded to 12.00.
        var fijo = new PresentacionProducto { PrecioCompra = 10m, EsPrecioPorcentaje = false, PorcentajeGanancia = 25m, PrecioVentaFijo = 11.999m };

        Assert.Equal((12.50m, 2.50m), (markup.PrecioVentaFinal, markup.GananciaBruta));
        Assert.Equal(12.50m, margenComercial.PrecioVentaFinal);
        Assert.Equal(12.00m, fijo.PrecioVentaFinal);
        // A commercial margin of 100% would divide by zero, and the price is expected to be 0
        // instead.
        Assert.Equal(0m, new PresentacionProducto { PrecioCompra = 10m, EsPrecioPorcentaje = true, PorcentajeGanancia = 100m, TipoFormulaMargen = 2 }.PrecioVentaFinal);
    }
}
