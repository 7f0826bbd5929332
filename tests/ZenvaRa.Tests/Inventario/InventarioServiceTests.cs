using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Inventario.Shared;
using ZenvaRa.Inventario.Shared.DTOs;
using ZenvaRa.Inventario.Shared.Entities;
using ZenvaRa.Inventario.Shared.Ports;
using ZenvaRa.Inventario.Shared.Services;

namespace ZenvaRa.Tests.Inventario;

public class InventarioServiceTests
{
    private static IInventarioService CrearServicio()
    {
        var services = new ServiceCollection();
        services.AddInventario();
        services.AddSingleton<IInventarioRepository>(new FakeInventarioRepository());
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IInventarioService>();
    }

    [Fact]
    public async Task Perdida_suma_sus_lineas_redondeadas_y_se_anula_sin_borrarse()
    {
        var inventario = CrearServicio();
        var perdida = await inventario.RegistrarPerdidaAsync(new RegistrarPerdidaDto
        {
            IdUsuario = 1,
            Motivo = " Vencidos ",
            Detalles = new List<DetallePerdidaInputDto>
            {
                new() { IdProducto = 1, Cantidad = 3, CostoUnitario = 0.335m },
                new() { IdProducto = 2, Cantidad = 2, CostoUnitario = 5m }
            }
        });

        Assert.Equal(("Vencidos", 5, 11.01m), (perdida.Motivo, perdida.TotalArticulosPerdidos, perdida.CostoTotalEstimado));
        Assert.False((await inventario.AnularPerdidaAsync(perdida.IdPerdida)).Estado);
        Assert.NotNull(await inventario.ObtenerPerdidaPorIdAsync(perdida.IdPerdida));
    }

    [Fact]
    public async Task Perdida_sin_motivo_o_con_cantidad_cero_se_rechaza()
    {
        var inventario = CrearServicio();
        var linea = new DetallePerdidaInputDto { IdProducto = 1, Cantidad = 1 };

        await Assert.ThrowsAsync<ArgumentException>(() => inventario.RegistrarPerdidaAsync(
            new RegistrarPerdidaDto { Motivo = " ", Detalles = new() { linea } }));
        await Assert.ThrowsAsync<ArgumentException>(() => inventario.RegistrarPerdidaAsync(
            new RegistrarPerdidaDto { Motivo = "Rotura", Detalles = new() { linea, new() { IdProducto = 2, Cantidad = 0 } } }));
    }

    /// <summary>Port kept in memory; the only implementation (OBBETIX StoreInventarioRepository) needs the OBBETIX store.</summary>
    private sealed class FakeInventarioRepository : IInventarioRepository
    {
        private readonly List<PerdidaProducto> _perdidas = new();

        public Task<List<PerdidaProducto>> ObtenerPerdidasAsync(FiltroPerdidasDto filtro, CancellationToken ct = default) => Task.FromResult(_perdidas.ToList());
        public Task<PerdidaProducto?> ObtenerPerdidaPorIdAsync(int id, CancellationToken ct = default) => Task.FromResult(_perdidas.FirstOrDefault(p => p.IdPerdida == id));
        public Task<PerdidaProducto> CrearPerdidaAsync(PerdidaProducto perdida, CancellationToken ct = default) { perdida.IdPerdida = _perdidas.Count + 1; _perdidas.Add(perdida); return Task.FromResult(perdida); }
        public Task ActualizarPerdidaAsync(PerdidaProducto perdida, CancellationToken ct = default) => Task.CompletedTask;
        public Task GuardarCambiosAsync(CancellationToken ct = default) => Task.CompletedTask;
    }
}
