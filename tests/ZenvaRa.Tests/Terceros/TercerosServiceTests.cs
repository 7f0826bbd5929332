using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Terceros.Shared;
using ZenvaRa.Terceros.Shared.DTOs;
using ZenvaRa.Terceros.Shared.Entities;
using ZenvaRa.Terceros.Shared.Ports;
using ZenvaRa.Terceros.Shared.Services;

namespace ZenvaRa.Tests.Terceros;

public class TercerosServiceTests
{
    [Fact]
    public async Task Crea_un_cliente_rechaza_su_documento_repetido_y_lo_elimina_de_forma_logica()
    {
        var services = new ServiceCollection();
        services.AddTerceros();
        // The host (OBBETIX) supplies this port over its own StoreDbContext.
        services.AddSingleton<ITercerosRepository, RepositorioEnMemoria>();
        var servicio = services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<ITercerosService>();

        var creado = await servicio.CrearClienteAsync(new CrearClienteDto { Documento = " v-123 ", NombreCompleto = "Ana Pérez" });
        Assert.Equal("V-123", creado.Documento);
        Assert.True(creado.Estado);
        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.CrearClienteAsync(new CrearClienteDto { Documento = "V-123", NombreCompleto = "Otra" }));

        await servicio.EliminarClienteAsync(creado.IdCliente);
        var cliente = Assert.Single(await servicio.ObtenerClientesAsync(new TercerosFiltroDto { SoloActivos = false }));
        Assert.False(cliente.Estado);
    }

    private sealed class RepositorioEnMemoria : ITercerosRepository
    {
        private readonly List<Cliente> _clientes = new();

        public Task<List<Cliente>> ObtenerClientesAsync(TercerosFiltroDto filtro, CancellationToken ct = default)
            => Task.FromResult(_clientes.Where(c => !filtro.SoloActivos || c.Estado).ToList());
        public Task<Cliente?> ObtenerClientePorIdAsync(int id, CancellationToken ct = default) => Task.FromResult(_clientes.FirstOrDefault(c => c.IdCliente == id));
        public Task<Cliente?> ObtenerClientePorDocumentoAsync(string documento, CancellationToken ct = default) => Task.FromResult(_clientes.FirstOrDefault(c => c.Documento == documento));
        public Task<Cliente> CrearClienteAsync(Cliente cliente, CancellationToken ct = default) { cliente.IdCliente = _clientes.Count + 1; _clientes.Add(cliente); return Task.FromResult(cliente); }
        public Task ActualizarClienteAsync(Cliente cliente, CancellationToken ct = default) => Task.CompletedTask;
        public Task EliminarClienteAsync(int id, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<List<Proveedor>> ObtenerProveedoresAsync(TercerosFiltroDto filtro, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<Proveedor?> ObtenerProveedorPorIdAsync(int id, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<Proveedor?> ObtenerProveedorPorDocumentoAsync(string documento, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<Proveedor> CrearProveedorAsync(Proveedor proveedor, CancellationToken ct = default) => throw new NotSupportedException();
        public Task ActualizarProveedorAsync(Proveedor proveedor, CancellationToken ct = default) => throw new NotSupportedException();
        public Task EliminarProveedorAsync(int id, CancellationToken ct = default) => throw new NotSupportedException();
        public Task GuardarCambiosAsync(CancellationToken ct = default) => Task.CompletedTask;
    }
}
