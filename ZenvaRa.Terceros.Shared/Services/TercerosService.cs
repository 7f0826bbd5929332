/*
 * Validates and normalizes client and supplier input, keeps documents unique within each kind, and
 * maps between entities and DTOs around ITercerosRepository. Create runs in a fixed order:
 * validate the document, then the name, check for a document clash, build the entity, persist it,
 * and map the result. Update does the same after first loading the record by Id. Deletes set
 * Estado to false and go through the repository's update methods. Failures surface as
 * ArgumentException for blank required fields, InvalidOperationException for a duplicate document,
 * and KeyNotFoundException for an unknown Id.
 */
using ZenvaRa.Terceros.Shared.DTOs;
using ZenvaRa.Terceros.Shared.Entities;
using ZenvaRa.Terceros.Shared.Ports;

namespace ZenvaRa.Terceros.Shared.Services;

public class TercerosService : ITercerosService
{
    private readonly ITercerosRepository _repo;

    public TercerosService(ITercerosRepository repo)
    {
        _repo = repo;
    }

    // ── Clientes ─────────────────────────────────────────────────
    public async Task<List<ClienteDto>> ObtenerClientesAsync(
        TercerosFiltroDto filtro, CancellationToken ct = default)
    {
        var lista = await _repo.ObtenerClientesAsync(filtro, ct);
        // Sorting runs in memory with the default string comparer, so the order follows the
        // current culture.
        return lista.OrderBy(c => c.NombreCompleto).Select(Mapear).ToList();
    }

    public async Task<ClienteDto> CrearClienteAsync(CrearClienteDto dto, CancellationToken ct = default)
    {
        // The document is validated before the name, so input with both fields blank reports the
        // document error. Normalizing before the lookup makes " ab-1 " and "AB-1" the same
        // document, "AB-1".
        string documento = ValidarDocumento(dto.Documento);
        string nombre = ValidarNombre(dto.NombreCompleto, "nombre del cliente");

        var existente = await _repo.ObtenerClientePorDocumentoAsync(documento, ct);
        if (existente is not null)
            throw new InvalidOperationException($"Ya existe un cliente con el documento '{documento}'.");

        var cliente = new Cliente
        {
            Documento = documento,
            NombreCompleto = nombre,
            Telefono = dto.Telefono,
            Correo = dto.Correo,
            Direccion = dto.Direccion,
            Estado = true
        };

        // The DTO is built from the client the repository returns, which carries the stored Id.
        cliente = await _repo.CrearClienteAsync(cliente, ct);
        return Mapear(cliente);
    }

    public async Task<ClienteDto> ActualizarClienteAsync(
        int id, ActualizarClienteDto dto, CancellationToken ct = default)
    {
        // Loading first means an unknown Id raises KeyNotFoundException even when the DTO fields
        // are also invalid.
        var cliente = await ObtenerClienteOExcepcionAsync(id, ct);
        string documento = ValidarDocumento(dto.Documento);
        string nombre = ValidarNombre(dto.NombreCompleto, "nombre del cliente");

        // El documento no puede duplicar el de OTRO cliente
        var otroConMismoDoc = await _repo.ObtenerClientePorDocumentoAsync(documento, ct);
        // Finding this same client is not a clash. For example, client 5 updated with its current
        // document gets client 5 back from the lookup and passes.
        if (otroConMismoDoc is not null && otroConMismoDoc.IdCliente != id)
            throw new InvalidOperationException($"Ya existe un cliente con el documento '{documento}'.");

        cliente.Documento = documento;
        cliente.NombreCompleto = nombre;
        cliente.Telefono = dto.Telefono;
        cliente.Correo = dto.Correo;
        cliente.Direccion = dto.Direccion;
        // Copied from the DTO, so an update can reactivate a soft-deleted client.
        cliente.Estado = dto.Estado;

        await _repo.ActualizarClienteAsync(cliente, ct);
        return Mapear(cliente);
    }

    public async Task EliminarClienteAsync(int id, CancellationToken ct = default)
    {
        // An already inactive client is accepted as well; deleting it again just writes Estado
        // false once more.
        var cliente = await ObtenerClienteOExcepcionAsync(id, ct);
        cliente.Estado = false; // Eliminación lógica
        await _repo.ActualizarClienteAsync(cliente, ct);
    }

    // ── Proveedores ──────────────────────────────────────────────
    public async Task<List<ProveedorDto>> ObtenerProveedoresAsync(
        TercerosFiltroDto filtro, CancellationToken ct = default)
    {
        var lista = await _repo.ObtenerProveedoresAsync(filtro, ct);
        // Same flow as for clients, with suppliers ordered by RazonSocial.
        return lista.OrderBy(p => p.RazonSocial).Select(Mapear).ToList();
    }

    public async Task<ProveedorDto> CrearProveedorAsync(
        CrearProveedorDto dto, CancellationToken ct = default)
    {
        string documento = ValidarDocumento(dto.Documento);
        string razonSocial = ValidarNombre(dto.RazonSocial, "razón social");

        var existente = await _repo.ObtenerProveedorPorDocumentoAsync(documento, ct);
        if (existente is not null)
            throw new InvalidOperationException($"Ya existe un proveedor con el documento '{documento}'.");

        var proveedor = new Proveedor
        {
            Documento = documento,
            RazonSocial = razonSocial,
            Correo = dto.Correo,
            Telefono = dto.Telefono,
            Direccion = dto.Direccion,
            SitioWeb = dto.SitioWeb,
            EsExtranjero = dto.EsExtranjero,
            IdPais = dto.IdPais,
            DiasPromedioEntrega = dto.DiasPromedioEntrega,
            Estado = true
        };

        // As with clients, the returned entity is mapped so the DTO carries the stored
        // IdProveedor.
        proveedor = await _repo.CrearProveedorAsync(proveedor, ct);
        return Mapear(proveedor);
    }

    public async Task<ProveedorDto> ActualizarProveedorAsync(
        int id, ActualizarProveedorDto dto, CancellationToken ct = default)
    {
        var proveedor = await ObtenerProveedorOExcepcionAsync(id, ct);
        string documento = ValidarDocumento(dto.Documento);
        string razonSocial = ValidarNombre(dto.RazonSocial, "razón social");

        var otroConMismoDoc = await _repo.ObtenerProveedorPorDocumentoAsync(documento, ct);
        // Same rule as for clients, keyed by IdProveedor: only a different supplier holding the
        // document is a clash.
        if (otroConMismoDoc is not null && otroConMismoDoc.IdProveedor != id)
            throw new InvalidOperationException($"Ya existe un proveedor con el documento '{documento}'.");

        proveedor.Documento = documento;
        proveedor.RazonSocial = razonSocial;
        proveedor.Correo = dto.Correo;
        proveedor.Telefono = dto.Telefono;
        proveedor.Direccion = dto.Direccion;
        proveedor.SitioWeb = dto.SitioWeb;
        // These three fields are copied without cross-checks, so a null IdPais is stored even when
        // EsExtranjero is true.
        proveedor.EsExtranjero = dto.EsExtranjero;
        proveedor.IdPais = dto.IdPais;
        proveedor.DiasPromedioEntrega = dto.DiasPromedioEntrega;
        proveedor.Estado = dto.Estado;

        await _repo.ActualizarProveedorAsync(proveedor, ct);
        return Mapear(proveedor);
    }

    public async Task EliminarProveedorAsync(int id, CancellationToken ct = default)
    {
        var proveedor = await ObtenerProveedorOExcepcionAsync(id, ct);
        // As with clients, any supplier found by Id is deactivated, whether or not it was already
        // inactive.
        proveedor.Estado = false; // Eliminación lógica
        await _repo.ActualizarProveedorAsync(proveedor, ct);
    }

    // ── Helpers privados ─────────────────────────────────────────
    private static string ValidarDocumento(string? documento)
    {
        // Rejects null, "" and whitespace-only input. Passing this check guarantees that the
        // trimmed result is non-empty.
        if (string.IsNullOrWhiteSpace(documento))
            throw new ArgumentException("El documento es obligatorio.");
        // Upper-casing with the invariant culture makes documents that differ only in letter case
        // collide, whatever the server culture.
        return documento.Trim().ToUpperInvariant();
    }

    private static string ValidarNombre(string? nombre, string campo)
    {
        if (string.IsNullOrWhiteSpace(nombre))
            throw new ArgumentException($"El {campo} es obligatorio.");
        // Names are trimmed but keep their case, unlike documents.
        return nombre.Trim();
    }

    /// <summary>
    /// Shared by client update and delete. A null from the repository becomes KeyNotFoundException
    /// with the Id in the message, so callers never handle null.
    /// </summary>
    private async Task<Cliente> ObtenerClienteOExcepcionAsync(int id, CancellationToken ct)
        => await _repo.ObtenerClientePorIdAsync(id, ct)
           ?? throw new KeyNotFoundException($"No existe el cliente con Id {id}.");

    private async Task<Proveedor> ObtenerProveedorOExcepcionAsync(int id, CancellationToken ct)
        => await _repo.ObtenerProveedorPorIdAsync(id, ct)
           ?? throw new KeyNotFoundException($"No existe el proveedor con Id {id}.");

    /// <summary>
    /// One-to-one copy of every field. Both overloads are used as method groups in the Select calls
    /// and after each write.
    /// </summary>
    private static ClienteDto Mapear(Cliente c) => new()
    {
        IdCliente = c.IdCliente,
        Documento = c.Documento,
        NombreCompleto = c.NombreCompleto,
        Telefono = c.Telefono,
        Correo = c.Correo,
        Direccion = c.Direccion,
        Estado = c.Estado,
        FechaRegistro = c.FechaRegistro
    };

    private static ProveedorDto Mapear(Proveedor p) => new()
    {
        IdProveedor = p.IdProveedor,
        Documento = p.Documento,
        RazonSocial = p.RazonSocial,
        Correo = p.Correo,
        Telefono = p.Telefono,
        Direccion = p.Direccion,
        SitioWeb = p.SitioWeb,
        EsExtranjero = p.EsExtranjero,
        IdPais = p.IdPais,
        DiasPromedioEntrega = p.DiasPromedioEntrega,
        Estado = p.Estado,
        FechaRegistro = p.FechaRegistro
    };
}
