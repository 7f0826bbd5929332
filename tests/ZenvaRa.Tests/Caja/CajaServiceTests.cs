using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Caja.Shared;
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Entities;
using ZenvaRa.Caja.Shared.Enums;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Caja.Shared.Services;

namespace ZenvaRa.Tests.Caja;

public class CajaServiceTests
{
    private static ICajaService CrearServicio()
    {
        var services = new ServiceCollection();
        services.AddCaja();
        services.AddSingleton<ICajaRepository>(new FakeCajaRepository());
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<ICajaService>();
    }

    [Fact]
    public async Task Sesion_abre_cuenta_en_dos_monedas_y_cierra_con_su_diferencia()
    {
        var caja = CrearServicio();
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
        Assert.Single(await caja.ObtenerSesionesAsync(new FiltroCajaDto { Estado = EstadoSesionCaja.Cerrada }));
    }

    [Fact]
    public async Task Un_usuario_no_abre_dos_sesiones_y_una_sesion_no_cierra_dos_veces()
    {
        var caja = CrearServicio();
        var sesion = await caja.AbrirAsync(new AbrirCajaDto { IdUsuario = 1 });

        await Assert.ThrowsAsync<InvalidOperationException>(() => caja.AbrirAsync(new AbrirCajaDto { IdUsuario = 1 }));
        await caja.CerrarAsync(sesion.IdSesion, new CerrarCajaDto());
        await Assert.ThrowsAsync<InvalidOperationException>(() => caja.CerrarAsync(sesion.IdSesion, new CerrarCajaDto()));
    }
}

/// <summary>Port kept in memory; the only implementation (OBBETIX StoreCajaRepository) needs the OBBETIX store.</summary>
internal sealed class FakeCajaRepository : ICajaRepository
{
    private readonly List<SesionCaja> _sesiones = new();

    public Task<SesionCaja?> ObtenerSesionAsync(int idSesion, CancellationToken ct = default) =>
        Task.FromResult(_sesiones.FirstOrDefault(s => s.IdSesion == idSesion));
    public Task<SesionCaja?> ObtenerSesionActivaAsync(int? idUsuario = null, CancellationToken ct = default) =>
        Task.FromResult(_sesiones.FirstOrDefault(s => s.Estado == EstadoSesionCaja.Abierta && (idUsuario == null || s.IdUsuario == idUsuario)));
    public Task<List<SesionCaja>> ObtenerSesionesAsync(FiltroCajaDto filtro, CancellationToken ct = default) =>
        Task.FromResult(_sesiones.Where(s => filtro.Estado == null || s.Estado == filtro.Estado).ToList());
    public Task<SesionCaja> CrearSesionAsync(SesionCaja sesion, CancellationToken ct = default)
    {
        sesion.IdSesion = _sesiones.Count + 1;
        _sesiones.Add(sesion);
        return Task.FromResult(sesion);
    }
    public Task ActualizarSesionAsync(SesionCaja sesion, CancellationToken ct = default) => Task.CompletedTask;
    public Task GuardarCambiosAsync(CancellationToken ct = default) => Task.CompletedTask;
}
