/*
 * Checks the customer lifecycle of the third-parties service over the in-memory store, with the
 * store-backed repository plugged in: creation, rejection of a duplicate, and logical delete.
 */
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.Desktop.Services.Terceros;
using ZenvaRa.Terceros.Shared;
using ZenvaRa.Terceros.Shared.DTOs;
using ZenvaRa.Terceros.Shared.Ports;
using ZenvaRa.Terceros.Shared.Services;
using ZenvaRa.Tests.Caja;

namespace ZenvaRa.Tests.Terceros;

public class TercerosServiceTests
{
    [Fact]
    public async Task Crea_un_cliente_rechaza_su_documento_repetido_y_lo_elimina_de_forma_logica()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        store.Servicios.AddTerceros();
        store.Servicios.AddScoped<ITercerosRepository, StoreTercerosRepository>();
        var servicio = store.Servicios.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<ITercerosService>();

        // The document " v-123 " is expected to come back trimmed and upper-cased, with the new
        // client active.
        var creado = await servicio.CrearClienteAsync(new CrearClienteDto { Documento = " v-123 ", NombreCompleto = "Ana Pérez" });
        Assert.Equal("V-123", creado.Documento);
        Assert.True(creado.Estado);
        // The repeat "V-123" is rejected, so duplicates are checked against the normalized
        // document.
        await Assert.ThrowsAsync<InvalidOperationException>(() => servicio.CrearClienteAsync(new CrearClienteDto { Documento = "V-123", NombreCompleto = "Otra" }));

        await servicio.EliminarClienteAsync(creado.IdCliente);
        // Listing with SoloActivos false still returns the client, now inactive, so deletion keeps
        // the row.
        var cliente = Assert.Single(await servicio.ObtenerClientesAsync(new TercerosFiltroDto { SoloActivos = false }));
        Assert.False(cliente.Estado);
    }
}
