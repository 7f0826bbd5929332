/*
 * This test runs OBBETIX's own MauiProgram.CreateMauiApp and opens and closes a cash session with
 * the services it registers. This checks that the app's registrations work together: the operator
 * provider, the expected-total provider and RBAC.
 */
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.Desktop;
using OBBETIX.Desktop.Services.Seguridad;
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Enums;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Caja.Shared.Services;
using ZenvaRa.Rbac.Shared.Services;

namespace ZenvaRa.Tests.Caja;

/// <summary>MauiProgram reads LocalApplicationData from the environment, so this runs in the startup tests' collection.</summary>
[Collection("ArranqueObbetixTests")]
public class CajaObbetixTests
{
    [Fact]
    public async Task Turno_abre_cuenta_y_cierra_con_los_servicios_que_registra_OBBETIX()
    {
        // On Linux, .NET resolves LocalApplicationData from XDG_DATA_HOME, so each run starts in a
        // fresh temporary data folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("obbetix-caja-").FullName);
        using var scope = MauiProgram.CreateMauiApp().Services.CreateScope();
        var sp = scope.ServiceProvider;
        await sp.GetRequiredService<IUserSessionService>().CrearAdministradorInicialAsync("1", "Ana", "ana@tienda.pe", "clave");
        var caja = sp.GetRequiredService<ICajaService>();

        var operador = await sp.GetRequiredService<IOperadorCajaProvider>().ObtenerIdOperadorAsync();
        var sesion = await caja.AbrirAsync(new AbrirCajaDto { IdUsuario = operador, MontoInicial = 50m });
        var esperado = await sp.GetRequiredService<ITotalEsperadoCajaProvider>().ObtenerTotalEsperadoAsync(sesion.IdSesion);
        var cerrada = await caja.CerrarAsync(sesion.IdSesion, new CerrarCajaDto
        {
            IdUsuarioCierre = operador,
            TotalEsperado = esperado,
            Conteos = new() { new() { Moneda = "USD", Denominacion = 20m, Cantidad = 2 } }
        });

        // With no sales the expected total is the opening 50. Two 20 notes count 40, so the
        // difference is 40 − 50 = −10.
        Assert.Equal(50m, esperado);
        Assert.Equal((EstadoSesionCaja.Cerrada, 40m, -10m), (cerrada.Estado, cerrada.TotalContado, cerrada.Diferencia));
        Assert.True(await sp.GetRequiredService<IRbacService>().TienePermisoAsync(operador, "CAJA.CERRAR"));
    }
}
