/*
 * Checks the shared UI pieces: the theme service that AddZenvaRaUI registers, with its change
 * notifications and palette fallback, and the totals of a temporary quote.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.UI.Shared;
using ZenvaRa.UI.Shared.Themes;
using ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

namespace ZenvaRa.Tests.UIShared;

public class ZenvaRaThemeServiceTests
{
    [Fact]
    public async Task AddZenvaRaUI_comparte_un_tema_que_avisa_al_cambiar_y_vuelve_a_la_paleta_por_defecto()
    {
        var services = new ServiceCollection();
        services.AddZenvaRaUI();
        using var sp = services.BuildServiceProvider();
        var tema = sp.GetRequiredService<IThemeService>();
        // Resolving twice from the same provider yields one shared instance.
        Assert.Same(tema, sp.GetRequiredService<IThemeService>());

        var avisos = 0;
        tema.OnThemeChanged += () => { avisos++; return Task.CompletedTask; };

        await tema.SetPaletteAsync("midnight-navy");
        Assert.Equal("#2563EB", tema.CurrentMudTheme.PaletteLight.Primary.ToString(MudBlazor.Utilities.MudColorOutputFormats.Hex).ToUpperInvariant());

        await tema.SetPaletteAsync("no-existe");
        // An unknown key falls back to "slate-teal", and both calls raised the event, the fallback
        // included, for a count of 2.
        Assert.Equal("slate-teal", tema.CurrentPaletteKey);
        Assert.Equal(2, avisos);
    }

    [Fact]
    public void Cotizacion_redondea_cada_linea_y_mide_el_presupuesto_consumido()
    {
        var item = new ItemCotizable { Id = "1", PrecioUnitario = 1.005m, Tipo = TipoItemCotizable.Producto };
        var cotizacion = new CotizacionTemporal
        {
            Presupuesto = 2m,
            ItemsSeleccionados = { new LineaCotizacion { Item = item, Cantidad = 1 }, new LineaCotizacion { Item = item, Cantidad = 1 } }
        };

        // Each line of 1.005 is expected to round to 1.01, giving 2.02 rather than the 2.01 that
        // rounding the summed 2.010 would give.
        Assert.Equal(2.02m, cotizacion.Total);
        Assert.True(cotizacion.ExcedePresupuesto);
        // The percentage reads 100 even though 2.02 is 101% of the budget of 2.
        Assert.Equal(100m, cotizacion.PorcentajeConsumido);
    }
}
