/*
 * Persistence port for clients and suppliers that TercerosService depends on. Lookups by Id or by
 * document return null when nothing matches. The service turns a null Id lookup into
 * KeyNotFoundException and treats a null document lookup as "document not taken". The service uses
 * the update methods both for edits and for soft deletes, setting Estado to false.
 */
using ZenvaRa.Terceros.Shared.DTOs;
using ZenvaRa.Terceros.Shared.Entities;

namespace ZenvaRa.Terceros.Shared.Ports;

public interface ITercerosRepository
{
    // ── Clientes ─────────────────────────────────────────────────
    Task<List<Cliente>> ObtenerClientesAsync(TercerosFiltroDto filtro, CancellationToken ct = default);
    Task<Cliente?> ObtenerClientePorIdAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// The service always passes a trimmed, upper-cased document. Records it created or updated are
    /// stored in that same form, so exact matching finds them.
    /// </summary>
    Task<Cliente?> ObtenerClientePorDocumentoAsync(string documento, CancellationToken ct = default);
    /// <summary>
    /// The returned entity must carry its assigned IdCliente. The service maps the returned object,
    /// not the one it passed in.
    /// </summary>
    Task<Cliente> CrearClienteAsync(Cliente cliente, CancellationToken ct = default);
    /// <summary>
    /// Receives the entity already loaded through ObtenerClientePorIdAsync, with its fields
    /// overwritten.
    /// </summary>
    Task ActualizarClienteAsync(Cliente cliente, CancellationToken ct = default);
    Task EliminarClienteAsync(int id, CancellationToken ct = default);

    // ── Proveedores ──────────────────────────────────────────────
    Task<List<Proveedor>> ObtenerProveedoresAsync(TercerosFiltroDto filtro, CancellationToken ct = default);
    Task<Proveedor?> ObtenerProveedorPorIdAsync(int id, CancellationToken ct = default);
    Task<Proveedor?> ObtenerProveedorPorDocumentoAsync(string documento, CancellationToken ct = default);
    Task<Proveedor> CrearProveedorAsync(Proveedor proveedor, CancellationToken ct = default);
    Task ActualizarProveedorAsync(Proveedor proveedor, CancellationToken ct = default);
    Task EliminarProveedorAsync(int id, CancellationToken ct = default);

    // ── General ──────────────────────────────────────────────────
    Task GuardarCambiosAsync(CancellationToken ct = default);
}
