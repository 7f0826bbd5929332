using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Empresa.Shared;
using ZenvaRa.Empresa.Shared.DTOs;
using ZenvaRa.Empresa.Shared.Entities;
using ZenvaRa.Empresa.Shared.Ports;
using ZenvaRa.Empresa.Shared.Services;

namespace ZenvaRa.Tests.Empresa;

public class EmpresaServiceTests
{
    private static IEmpresaService CrearServicio()
    {
        var services = new ServiceCollection();
        services.AddEmpresa();
        // The host (OBBETIX) supplies this port over its own StoreDbContext.
        services.AddSingleton<IEmpresaRepository, RepositorioEnMemoria>();
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IEmpresaService>();
    }

    [Fact]
    public async Task Guarda_y_lee_los_datos_de_la_empresa()
    {
        var servicio = CrearServicio();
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
        Assert.Equal("Bodega Central", leida.NombreComercial);
        Assert.Equal("RUC", leida.TipoDocumento);
        Assert.Equal(16m, leida.PorcentajeImpuesto);
        Assert.True(leida.ImpuestoActivo);
        await Assert.ThrowsAsync<ArgumentException>(() => servicio.ActualizarEmpresaAsync(new ActualizarEmpresaDto { NombreComercial = " " }));
    }

    [Fact]
    public async Task Un_codigo_ISO_repetido_con_otro_formato_se_rechaza()
    {
        var servicio = CrearServicio();
        await servicio.CrearPaisAsync(new CrearPaisDto { Nombre = "Perú", CodigoISO = "pe" });

        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.CrearPaisAsync(new CrearPaisDto { Nombre = "Otro", CodigoISO = " PE " }));
        Assert.Equal("PE", Assert.Single(await servicio.ObtenerPaisesAsync()).CodigoISO);
    }

    private sealed class RepositorioEnMemoria : IEmpresaRepository
    {
        private ConfiguracionEmpresa? _empresa;
        private readonly List<Pais> _paises = new();

        public Task<ConfiguracionEmpresa?> ObtenerEmpresaAsync(CancellationToken ct = default) => Task.FromResult(_empresa);
        public Task GuardarEmpresaAsync(ConfiguracionEmpresa empresa, CancellationToken ct = default) { _empresa = empresa; return Task.CompletedTask; }
        public Task<List<Pais>> ObtenerPaisesAsync(CancellationToken ct = default) => Task.FromResult(_paises.ToList());
        public Task<Pais?> ObtenerPaisPorCodigoIsoAsync(string codigoIso, CancellationToken ct = default) => Task.FromResult(_paises.FirstOrDefault(p => p.CodigoISO == codigoIso));
        public Task<Pais> CrearPaisAsync(Pais pais, CancellationToken ct = default) { pais.IdPais = _paises.Count + 1; _paises.Add(pais); return Task.FromResult(pais); }
        public Task ActualizarPaisAsync(Pais pais, CancellationToken ct = default) => Task.CompletedTask;
        public Task EliminarPaisAsync(int id, CancellationToken ct = default) { _paises.RemoveAll(p => p.IdPais == id); return Task.CompletedTask; }
        public Task GuardarCambiosAsync(CancellationToken ct = default) => Task.CompletedTask;
    }
}
