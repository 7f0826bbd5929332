using ZenvaRa.Moneda.Shared.Services;

namespace ZenvaRa.Tests.Moneda;

public class ConversorMonedaTests
{
    [Fact]
    public void ConvertirConTasa_redondea_a_dos_decimales_y_rechaza_tasa_no_positiva()
    {
        Assert.Equal(26.67m, ConversorMonedaHelper.ConvertirConTasa(100m, 3.75m));
        Assert.Equal(100.01m, ConversorMonedaHelper.ConvertirDesdeMonedaBase(26.67m, 3.75m));
        Assert.Throws<ArgumentOutOfRangeException>(() => ConversorMonedaHelper.ConvertirConTasa(10m, 0m));
    }
}
