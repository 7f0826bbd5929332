/*
 * Drives the licence state service in three situations: a local HTTP server that rejects the
 * licence, a loopback port where nothing listens, and an offline check of a tampered clock record.
 * Each test builds its own container from an in-memory configuration whose Production API base URL
 * points at the chosen address. All tests share the temp data folder set in the static
 * constructor, so a fresh slug per test keeps their token, record and session files apart.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Licensing;
using ZenvaRa.Licensing.Servicios;
using ZenvaRa.Licensing.Tokens;
using ZenvaRa.Networking;

namespace ZenvaRa.Tests.Licensing;

public class LicenciaStateServiceTests
{
    /// <summary>
    /// Runs once before the first test of the class, so every test shares one temp folder.
    /// </summary>
    static LicenciaStateServiceTests()
    {
        // Token, registro anti-retroceso y sesión cloud van a LocalApplicationData: en Linux, a una carpeta temporal.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("zenvara-licencia-").FullName);
    }

    [Fact]
    public async Task Servidor_que_rechaza_deja_solo_lectura_y_EnsureWritable_rechaza_la_escritura()
    {
        // The server binds port 0, and after StartAsync its Urls holds the address the OS actually
        // assigned.
        await using var servidor = await IniciarServidorQueRechazaAsync();
        await using var sp = CrearServicios(servidor.Urls.First());
        var licencia = sp.GetRequiredService<ILicenciaStateService>();

        await licencia.InicializarAsync(NuevoSlug(), "1.0.0");

        Assert.False(licencia.EsValida);
        Assert.True(licencia.EsSoloLectura);
        Assert.True(licencia.RequiereVinculacionObligatoria);
        Assert.Throws<InvalidOperationException>(() => licencia.EnsureWritable());
        Assert.False(await licencia.RecargarYaPagueAsync());
    }

    [Fact]
    public async Task Servidor_inalcanzable_no_da_la_licencia_por_valida_aunque_haya_token_local()
    {
        await using var sp = CrearServicios($"http://127.0.0.1:{PuertoLibre()}");
        var slug = NuevoSlug();
        // The token carries only an email claim and a 30-day expiry, with no signing credentials.
        // It is saved under the slug before InicializarAsync, so the service finds it locally.
        var jwt = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            claims: new[] { new Claim("email", "dueno@ejemplo.com") },
            expires: DateTime.UtcNow.AddDays(30)));
        await sp.GetRequiredService<ITokenLocalService>().GuardarTokenAsync(jwt, slug);
        var licencia = sp.GetRequiredService<ILicenciaStateService>();

        await licencia.InicializarAsync(slug, "1.0.0");

        // An unexpired local token does not make the licence valid when the server is unreachable.
        // The linked email is still read from the token's claim.
        Assert.False(licencia.EsValida);
        Assert.True(licencia.EsSoloLectura);
        Assert.Equal("dueno@ejemplo.com", licencia.EmailCuentaVinculada);
        Assert.Throws<InvalidOperationException>(() => licencia.EnsureWritable());
    }

    [Fact]
    public async Task Registro_de_reloj_alterado_se_informa_como_manipulacion_en_la_validacion_offline()
    {
        await using var sp = CrearServicios($"http://127.0.0.1:{PuertoLibre()}");
        var slug = NuevoSlug();
        var carpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenvaRa", slug);
        Directory.CreateDirectory(carpeta);
        // The record's first line holds the ticks of a time one day back and the second a
        // signature that does not match, so offline validation must answer ManipulacionReloj.
        await File.WriteAllLinesAsync(Path.Combine(carpeta, ".zenvara_sec.dat"), new[] { DateTime.UtcNow.AddDays(-1).Ticks.ToString(), "FIRMA-FALSA" });

        var estado = await sp.GetRequiredService<ITelemetriaClienteService>().ValidarOfflineAsync(slug);

        Assert.False(estado.EsValida);
        Assert.Equal("ManipulacionReloj", estado.Codigo);
    }

    private static ServiceProvider CrearServicios(string apiBaseUrl)
    {
        // Only the Production entry is set: its ApiBaseUrl receives the test server or the dead
        // port, with a 5-second timeout.
        var configuracion = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ZenvaRaNetworking:Entornos:Production:ApiBaseUrl"] = apiBaseUrl,
                ["ZenvaRaNetworking:Entornos:Production:TimeoutSegundos"] = "5"
            })
            .Build();

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(configuracion);
        services.AddZenvaRaNetworking(configuracion);
        services.AddZenvaRaLicensing();
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Responde la validación de arranque como stubs/LicenciaServidor: licencia no válida, sin fechas ni días.
    /// </summary>
    private static async Task<WebApplication> IniciarServidorQueRechazaAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        app.MapPost("/sistemas/{slug}/terminales/validar-arranque", (string slug) => Results.Json(new
        {
            estado = "SoloLectura",
            codigo = "LicenciaNoValida",
            mensaje = "Licencia no válida",
            esValida = false,
            diasRestantes = 0
        }));
        await app.StartAsync();
        return app;
    }

    /// <summary>
    /// Binds loopback port 0 so the OS picks a free port, reads that port and stops listening, so
    /// later connections to it are refused.
    /// </summary>
    private static int PuertoLibre()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return puerto;
    }

    /// <summary>
    /// Takes eight hex characters of a new GUID. The slug also names the folder under
    /// LocalApplicationData/ZenvaRa that holds the offline record, as the third test shows.
    /// </summary>
    private static string NuevoSlug() => "prueba-" + Guid.NewGuid().ToString("N")[..8];
}
