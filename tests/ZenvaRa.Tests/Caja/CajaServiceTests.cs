/*
 * These tests exercise the cash service from AddCaja over OBBETIX's StoreCajaRepository on an
 * in-memory store. They check opening, closing with multi-currency counts, the stored result, and
 * the rule that a user has at most one open session and a session closes once.
 */
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.Desktop.Services.Caja;
using ZenvaRa.Caja.Shared;
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Enums;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Caja.Shared.Services;

namespace ZenvaRa.Tests.Caja;

public class CajaServiceTests
{
    /// <summary>
    /// The caja registrations are added to the store's own service collection, so the repository
    /// resolves against that store.
    /// </summary>
    private static ICajaService CrearServicio(StoreEnMemoria store)
    {
        store.Servicios.AddCaja();
        store.Servicios.AddScoped<ICajaRepository, StoreCajaRepository>();
        return store.Servicios.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<ICajaService>();
    }

    /// <summary>
    /// 5 × 20 USD = 100, plus 3 × 100 VES at 40 per USD = 7.5, gives 107.5 counted. The difference
    /// is 107.5 − 150 = −42.5. The lower-case "usd" comes back as "USD", and the closed session is
    /// read back with both counts.
    /// </summary>
    [Fact]
    public async Task Sesion_abre_cuenta_en_dos_monedas_y_cierra_con_su_diferencia()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        var caja = CrearServicio(store);
        var abierta = await caja.AbrirAsync(new AbrirCajaDto { IdUsuario = 7, MontoInicial = 100m });
        Assert.Equal(EstadoSesionCaja.Abierta, abierta.Estado);

        var cerrada = await caja.CerrarAsync(abierta.IdSesion, new CerrarCajaDto
        {
            IdUsuarioCierre = 7,
            TotalEsperado = 150m,
            Conteos = new List<ConteoCajaInputDto>
            {
                new() { Moneda = "usd", Denominacion = 20m, Cantidad = 5 },
                new() { Moneda = "VES", Denominacion = 100m, Cantidad = 3, TasaCambio = 40m }
            }
        });

        Assert.Equal(EstadoSesionCaja.Cerrada, cerrada.Estado);
        Assert.Equal(107.5m, cerrada.TotalContado);
        Assert.Equal(-42.5m, cerrada.Diferencia);
        Assert.Equal("USD", cerrada.Conteos[0].Moneda);
        var guardada = Assert.Single(await caja.ObtenerSesionesAsync(new FiltroCajaDto { Estado = EstadoSesionCaja.Cerrada }));
        Assert.Equal((107.5m, 2), (guardada.TotalContado, guardada.Conteos.Count));
    }

    /// <summary>
    /// A second open for user 1 while the first is open throws. Closing with an empty DTO succeeds,
    /// and a second close of the same session throws.
    /// </summary>
    [Fact]
    public async Task Un_usuario_no_abre_dos_sesiones_y_una_sesion_no_cierra_dos_veces()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        var caja = CrearServicio(store);
        var sesion = await caja.AbrirAsync(new AbrirCajaDto { IdUsuario = 1 });

        await Assert.ThrowsAsync<InvalidOperationException>(() => caja.AbrirAsync(new AbrirCajaDto { IdUsuario = 1 }));
        await caja.CerrarAsync(sesion.IdSesion, new CerrarCajaDto());
        await Assert.ThrowsAsync<InvalidOperationException>(() => caja.CerrarAsync(sesion.IdSesion, new CerrarCajaDto()));
    }
}
