/*
 * Caller-facing operations for clients and suppliers, exposed only through DTOs. In
 * TercerosService, update and delete take the Id separately from the DTO and throw
 * KeyNotFoundException for an unknown Id. Delete only deactivates the record.
 */
using ZenvaRa.Terceros.Shared.DTOs;

namespace ZenvaRa.Terceros.Shared.Services;

public interface ITercerosService
{
    // Clientes
    Task<List<ClienteDto>> ObtenerClientesAsync(TercerosFiltroDto filtro, CancellationToken ct = default);
    Task<ClienteDto> CrearClienteAsync(CrearClienteDto dto, CancellationToken ct = default);
    Task<ClienteDto> ActualizarClienteAsync(int id, ActualizarClienteDto dto, CancellationToken ct = default);
    Task EliminarClienteAsync(int id, CancellationToken ct = default);

    // Proveedores
    Task<List<ProveedorDto>> ObtenerProveedoresAsync(TercerosFiltroDto filtro, CancellationToken ct = default);
    Task<ProveedorDto> CrearProveedorAsync(CrearProveedorDto dto, CancellationToken ct = default);
    Task<ProveedorDto> ActualizarProveedorAsync(int id, ActualizarProveedorDto dto, CancellationToken ct = default);
    Task EliminarProveedorAsync(int id, CancellationToken ct = default);
}
