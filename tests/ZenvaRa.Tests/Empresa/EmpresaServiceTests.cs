/*
 * Runs the company service over the host's StoreEmpresaRepository on a fresh in-memory store per
 * test. It covers reading the default company, updating it with normalized input, and rejecting a
 * duplicate ISO country code.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Empresa.Shared;
using ZenvaRa.Empresa.Shared.DTOs;
using ZenvaRa.Empresa.Shared.Ports;
using ZenvaRa.Empresa.Shared.Services;
using ZenvaRa.Tests.Caja;

namespace ZenvaRa.Tests.Empresa;

public class EmpresaServiceTests
{
    private static IEmpresaService CrearServicio(StoreEnMemoria store)
    {
        store.Servicios.AddEmpresa();
        store.Servicios.AddScoped<IEmpresaRepository, OBBETIX.Desktop.Services.Configuracion.StoreEmpresaRepository>();
        return store.Servicios.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IEmpresaService>();
    }

    [Fact]
    public async Task Guarda_y_lee_los_datos_de_la_empresa()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        var servicio = CrearServicio(store);
        // Before any update, a company named "Mi Empresa" is already readable.
        Assert.Equal("Mi Empresa", (await servicio.ObtenerEmpresaAsync()).NombreComercial);

        await servicio.ActualizarEmpresaAsync(new ActualizarEmpresaDto
        {
            NombreComercial = "  Bodega Central ",
            NumeroDocumento = "J-123",
            Direccion = "Av. 1",
            Telefono = "555",
            PorcentajeImpuesto = 16m,
            ImpuestoActivo = true
        });

        var leida = await servicio.ObtenerEmpresaAsync();
        // The name is expected back trimmed of its outer spaces.
        Assert.Equal("Bodega Central", leida.NombreComercial);
        // The DTO sends no document type, yet "RUC" is expected back.
        Assert.Equal("RUC", leida.TipoDocumento);
        Assert.Equal(16m, leida.PorcentajeImpuesto);
        Assert.True(leida.ImpuestoActivo);
        // A name made only of spaces is rejected as an argument error.
        await Assert.ThrowsAsync<ArgumentException>(() => servicio.ActualizarEmpresaAsync(new ActualizarEmpresaDto { NombreComercial = " " }));
    }

    [Fact]
    public async Task Un_codigo_ISO_repetido_con_otro_formato_se_rechaza()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        var servicio = CrearServicio(store);
        await servicio.CrearPaisAsync(new CrearPaisDto { Nombre = "Perú", CodigoISO = "pe" });

        // " PE " trimmed and upper-cased matches the stored "pe", now "PE", so it is a duplicate
        // and only the first country remains.
        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.CrearPaisAsync(new CrearPaisDto { Nombre = "Otro", CodigoISO = " PE " }));
        Assert.Equal("PE", Assert.Single(await servicio.ObtenerPaisesAsync()).CodigoISO);
    }
}
