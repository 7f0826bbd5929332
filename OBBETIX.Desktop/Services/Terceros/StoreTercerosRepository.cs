/*
 * Adapts the store's Entity Framework context to the ITercerosRepository port by translating
 * between the store's Cliente and Proveedor entities and the package types of the same names.
 * Reads use AsNoTracking and map each row into a new package object, so changing a returned object
 * does not affect the context. Writes either build a new entity or load a tracked one, copy the
 * fields across, and save immediately. Updating a missing id throws KeyNotFoundException, while
 * deleting a missing id does nothing. Clients and suppliers follow the same pattern: filtered
 * list, lookup by id, lookup by document, create, update and delete.
 */
using OBBETIX.StoreLogic.Data;
using ZenvaRa.Terceros.Shared.DTOs;
using ZenvaRa.Terceros.Shared.Entities;
using ZenvaRa.Terceros.Shared.Ports;
using Microsoft.EntityFrameworkCore;

namespace OBBETIX.Desktop.Services.Terceros;

/// <summary>
/// Adaptador: mapea OBBETIX.StoreLogic.Entities.Comercial.{Cliente,Proveedor}
/// hacia los tipos del paquete ZenvaRa.Terceros.Shared.
/// </summary>
public class StoreTercerosRepository : ITercerosRepository
{
    /// <summary>
    /// One context is shared by every method. Each SaveChangesAsync here also saves any other
    /// changes that context is tracking at that moment.
    /// </summary>
    private readonly StoreDbContext _db;

    public StoreTercerosRepository(StoreDbContext db) => _db = db;

    // ════════════ CLIENTES ════════════

    public async Task<List<Cliente>> ObtenerClientesAsync(
        TercerosFiltroDto filtro, CancellationToken ct = default)
    {
        // Filters are added to the IQueryable before ToListAsync, so they form part of the
        // database query. SoloActivos keeps only rows whose Estado is true.
        var q = _db.Clientes.AsNoTracking().AsQueryable();
        if (filtro.SoloActivos)
            q = q.Where(c => c.Estado);

        if (!string.IsNullOrWhiteSpace(filtro.Busqueda))
        {
            // The search text is trimmed and matched anywhere in either the name or the document.
            var b = filtro.Busqueda.Trim();
            q = q.Where(c => c.NombreCompleto.Contains(b) || c.Documento.Contains(b));
        }

        // Rows are loaded first and then mapped in memory to the package type.
        var lista = await q.ToListAsync(ct);
        return lista.Select(Mapear).ToList();
    }

    public async Task<Cliente?> ObtenerClientePorIdAsync(int id, CancellationToken ct = default)
    {
        var c = await _db.Clientes.AsNoTracking()
                    .FirstOrDefaultAsync(x => x.IdCliente == id, ct);
        return c == null ? null : Mapear(c);
    }

    public async Task<Cliente?> ObtenerClientePorDocumentoAsync(
        string documento, CancellationToken ct = default)
    {
        // Both sides are upper-cased, so "abc123" matches a stored "ABC123". If several rows
        // match, the first one is returned.
        var docUpper = documento.ToUpperInvariant();
        var c = await _db.Clientes.AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Documento.ToUpper() == docUpper, ct);
        return c == null ? null : Mapear(c);
    }

    public async Task<Cliente> CrearClienteAsync(Cliente cliente, CancellationToken ct = default)
    {
        // IdCliente and FechaRegistro from the input are not copied. The result is mapped from the
        // saved entity, so it carries whatever id and date that entity holds after the save.
        var entidad = new OBBETIX.StoreLogic.Entities.Comercial.Cliente
        {
            Documento      = cliente.Documento,
            NombreCompleto = cliente.NombreCompleto,
            Telefono       = cliente.Telefono,
            Correo         = cliente.Correo,
            Direccion      = cliente.Direccion,
            Estado         = cliente.Estado
        };
        _db.Clientes.Add(entidad);
        await _db.SaveChangesAsync(ct);
        return Mapear(entidad);
    }

    public async Task ActualizarClienteAsync(Cliente cliente, CancellationToken ct = default)
    {
        // Loaded without AsNoTracking, so the property assignments below are detected and written
        // by SaveChangesAsync.
        var entidad = await _db.Clientes
            .FirstOrDefaultAsync(x => x.IdCliente == cliente.IdCliente, ct)
            ?? throw new KeyNotFoundException($"No existe el cliente con Id {cliente.IdCliente}.");

        // FechaRegistro is not copied, so an update keeps the stored registration date.
        entidad.Documento      = cliente.Documento;
        entidad.NombreCompleto = cliente.NombreCompleto;
        entidad.Telefono       = cliente.Telefono;
        entidad.Correo         = cliente.Correo;
        entidad.Direccion      = cliente.Direccion;
        entidad.Estado         = cliente.Estado;

        await _db.SaveChangesAsync(ct);
    }

    public async Task EliminarClienteAsync(int id, CancellationToken ct = default)
    {
        // An id with no matching row is ignored without an error, and no save happens in that
        // case.
        var entidad = await _db.Clientes.FirstOrDefaultAsync(x => x.IdCliente == id, ct);
        if (entidad != null)
        {
            _db.Clientes.Remove(entidad);
            await _db.SaveChangesAsync(ct);
        }
    }

    // ════════════ PROVEEDORES ════════════

    public async Task<List<Proveedor>> ObtenerProveedoresAsync(
        TercerosFiltroDto filtro, CancellationToken ct = default)
    {
        var q = _db.Proveedores.AsNoTracking().AsQueryable();
        if (filtro.SoloActivos)
            q = q.Where(p => p.Estado);

        if (!string.IsNullOrWhiteSpace(filtro.Busqueda))
        {
            var b = filtro.Busqueda.Trim();
            q = q.Where(p => p.RazonSocial.Contains(b) || p.Documento.Contains(b));
        }

        var lista = await q.ToListAsync(ct);
        return lista.Select(Mapear).ToList();
    }

    public async Task<Proveedor?> ObtenerProveedorPorIdAsync(int id, CancellationToken ct = default)
    {
        var p = await _db.Proveedores.AsNoTracking()
                    .FirstOrDefaultAsync(x => x.IdProveedor == id, ct);
        return p == null ? null : Mapear(p);
    }

    public async Task<Proveedor?> ObtenerProveedorPorDocumentoAsync(
        string documento, CancellationToken ct = default)
    {
        // Same upper-case comparison as the client lookup by document.
        var docUpper = documento.ToUpperInvariant();
        var p = await _db.Proveedores.AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Documento.ToUpper() == docUpper, ct);
        return p == null ? null : Mapear(p);
    }

    public async Task<Proveedor> CrearProveedorAsync(Proveedor proveedor, CancellationToken ct = default)
    {
        // As with clients, IdProveedor and FechaRegistro from the input are not copied.
        var entidad = new OBBETIX.StoreLogic.Entities.Comercial.Proveedor
        {
            Documento           = proveedor.Documento,
            RazonSocial         = proveedor.RazonSocial,
            Correo              = proveedor.Correo,
            Telefono            = proveedor.Telefono,
            Direccion           = proveedor.Direccion,
            SitioWeb            = proveedor.SitioWeb,
            EsExtranjero        = proveedor.EsExtranjero,
            IdPais              = proveedor.IdPais,
            DiasPromedioEntrega = proveedor.DiasPromedioEntrega,
            Estado              = proveedor.Estado
        };
        _db.Proveedores.Add(entidad);
        await _db.SaveChangesAsync(ct);
        return Mapear(entidad);
    }

    public async Task ActualizarProveedorAsync(Proveedor proveedor, CancellationToken ct = default)
    {
        // Tracked load followed by a field copy; throws KeyNotFoundException if the id does not
        // exist.
        var entidad = await _db.Proveedores
            .FirstOrDefaultAsync(x => x.IdProveedor == proveedor.IdProveedor, ct)
            ?? throw new KeyNotFoundException($"No existe el proveedor con Id {proveedor.IdProveedor}.");

        entidad.Documento           = proveedor.Documento;
        entidad.RazonSocial         = proveedor.RazonSocial;
        entidad.Correo              = proveedor.Correo;
        entidad.Telefono            = proveedor.Telefono;
        entidad.Direccion           = proveedor.Direccion;
        entidad.SitioWeb            = proveedor.SitioWeb;
        entidad.EsExtranjero        = proveedor.EsExtranjero;
        entidad.IdPais              = proveedor.IdPais;
        entidad.DiasPromedioEntrega = proveedor.DiasPromedioEntrega;
        entidad.Estado              = proveedor.Estado;

        await _db.SaveChangesAsync(ct);
    }

    public async Task EliminarProveedorAsync(int id, CancellationToken ct = default)
    {
        // A missing id is ignored without saving.
        var entidad = await _db.Proveedores.FirstOrDefaultAsync(x => x.IdProveedor == id, ct);
        if (entidad != null)
        {
            _db.Proveedores.Remove(entidad);
            await _db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Each write method above already saves, so this only persists other changes pending in the
    /// shared context.
    /// </summary>
    public Task GuardarCambiosAsync(CancellationToken ct = default)
        => _db.SaveChangesAsync(ct);

    // ────── MAPEADORES (entidad interna ↔ entidad del paquete) ──────

    private static Cliente Mapear(OBBETIX.StoreLogic.Entities.Comercial.Cliente c) => new()
    {
        IdCliente      = c.IdCliente,
        Documento      = c.Documento,
        NombreCompleto = c.NombreCompleto,
        Telefono       = c.Telefono,
        Correo         = c.Correo,
        Direccion      = c.Direccion,
        Estado         = c.Estado,
        FechaRegistro  = c.FechaRegistro
    };

    /// <summary>
    /// Overload of Mapear selected by parameter type, which is how Select(Mapear) in each list
    /// method picks the right conversion.
    /// </summary>
    private static Proveedor Mapear(OBBETIX.StoreLogic.Entities.Comercial.Proveedor p) => new()
    {
        IdProveedor         = p.IdProveedor,
        Documento           = p.Documento,
        RazonSocial         = p.RazonSocial,
        Correo              = p.Correo,
        Telefono            = p.Telefono,
        Direccion           = p.Direccion,
        SitioWeb            = p.SitioWeb,
        EsExtranjero        = p.EsExtranjero,
        IdPais              = p.IdPais,
        DiasPromedioEntrega = p.DiasPromedioEntrega,
        Estado              = p.Estado,
        FechaRegistro       = p.FechaRegistro
    };
}
