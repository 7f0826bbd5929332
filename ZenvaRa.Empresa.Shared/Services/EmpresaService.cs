/*
 * Sits between the DTOs and the repository for the company configuration and the country
 * catalogue. Reading the company returns a built-in default DTO when nothing is stored. Updating
 * the company validates the input, trims it, fills defaults, stamps a UTC time and saves it.
 * Country writes validate the name and ISO code, upper-case the code and reject a code already
 * held by another country. Update and delete first load the full country list to confirm the id
 * exists.
 */
using ZenvaRa.Empresa.Shared.DTOs;
using ZenvaRa.Empresa.Shared.Entities;
using ZenvaRa.Empresa.Shared.Ports;

namespace ZenvaRa.Empresa.Shared.Services;

public class EmpresaService : IEmpresaService
{
    private readonly IEmpresaRepository _repo;

    public EmpresaService(IEmpresaRepository repo)
    {
        _repo = repo;
    }

    public async Task<EmpresaDto> ObtenerEmpresaAsync(CancellationToken ct = default)
    {
        var config = await _repo.ObtenerEmpresaAsync(ct);
        // No configuration is stored: the default DTO is built in memory and nothing is saved.
        return config is null ? CrearDtoPorDefecto() : Mapear(config);
    }

    public async Task<EmpresaDto> ActualizarEmpresaAsync(ActualizarEmpresaDto dto, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(dto.NombreComercial))
            throw new ArgumentException("El nombre comercial es obligatorio.");

        if (dto.PorcentajeImpuesto < 0)
            throw new ArgumentException("El porcentaje de impuesto no puede ser negativo.");

        var existente = await _repo.ObtenerEmpresaAsync(ct);
        // With nothing stored, a new entity is filled and saved, so the first update creates the
        // configuration.
        var empresa = existente ?? new ConfiguracionEmpresa();

        empresa.NombreComercial    = dto.NombreComercial.Trim();
        empresa.RazonSocial        = dto.RazonSocial?.Trim();
        // Null document and tax types fall back to RUC and IGV. A blank but non-null value trims
        // to an empty string instead.
        empresa.TipoDocumento      = dto.TipoDocumento?.Trim() ?? "RUC";
        empresa.NumeroDocumento    = dto.NumeroDocumento.Trim();
        empresa.Direccion          = dto.Direccion.Trim();
        empresa.Telefono           = dto.Telefono.Trim();
        empresa.Email              = dto.Email?.Trim();
        empresa.LogoRuta           = dto.LogoRuta?.Trim();
        empresa.TipoImpuesto       = dto.TipoImpuesto?.Trim() ?? "IGV";
        empresa.PorcentajeImpuesto = dto.PorcentajeImpuesto;
        empresa.ImpuestoActivo     = dto.ImpuestoActivo;
        empresa.FechaActualizacion = DateTime.UtcNow;

        await _repo.GuardarEmpresaAsync(empresa, ct);
        return Mapear(empresa);
    }

    // ─── Países ────────────────────────────────────────────────────────────────

    public async Task<List<PaisDto>> ObtenerPaisesAsync(CancellationToken ct = default)
    {
        var paises = await _repo.ObtenerPaisesAsync(ct);
        // Sorts by name in memory after the whole list is loaded.
        return paises.OrderBy(p => p.Nombre).Select(Mapear).ToList();
    }

    public async Task<PaisDto> CrearPaisAsync(CrearPaisDto dto, CancellationToken ct = default)
    {
        var nombre   = ValidarNombre(dto.Nombre);
        var codigoIso = ValidarCodigoIso(dto.CodigoISO);

        // The uniqueness check uses the normalized code, so " pe " is looked up as "PE".
        var existe = await _repo.ObtenerPaisPorCodigoIsoAsync(codigoIso, ct);
        if (existe is not null)
            throw new InvalidOperationException($"Ya existe un país con el código ISO '{codigoIso}'.");

        var pais = new Pais { Nombre = nombre, CodigoISO = codigoIso };
        await _repo.CrearPaisAsync(pais, ct);
        return Mapear(pais);
    }

    public async Task<PaisDto> ActualizarPaisAsync(int id, CrearPaisDto dto, CancellationToken ct = default)
    {
        // The id is checked before the input is validated, so an unknown id throws
        // KeyNotFoundException even when the DTO is also invalid.
        var pais      = await ObtenerPaisOExcepcionAsync(id, ct);
        var nombre    = ValidarNombre(dto.Nombre);
        var codigoIso = ValidarCodigoIso(dto.CodigoISO);

        var colision = await _repo.ObtenerPaisPorCodigoIsoAsync(codigoIso, ct);
        // A match on the same id passes, so saving a country with its own code, e.g. renaming
        // only, is allowed.
        if (colision is not null && colision.IdPais != id)
            throw new InvalidOperationException($"Ya existe un país con el código ISO '{codigoIso}'.");

        pais.Nombre   = nombre;
        pais.CodigoISO = codigoIso;
        await _repo.ActualizarPaisAsync(pais, ct);
        return Mapear(pais);
    }

    public async Task EliminarPaisAsync(int id, CancellationToken ct = default)
    {
        // Called only for its exception: an unknown id throws before the repository delete runs.
        await ObtenerPaisOExcepcionAsync(id, ct);
        await _repo.EliminarPaisAsync(id, ct);
    }

    // ─── Helpers ───────────────────────────────────────────────────────────────
    private static string ValidarNombre(string nombre)
    {
        if (string.IsNullOrWhiteSpace(nombre))
            throw new ArgumentException("El nombre es obligatorio.");
        return nombre.Trim();
    }

    private static string ValidarCodigoIso(string codigo)
    {
        if (string.IsNullOrWhiteSpace(codigo))
            throw new ArgumentException("El código ISO es obligatorio.");
        // Only trims and upper-cases; length and characters are not checked, so "peru" is stored
        // as "PERU".
        return codigo.Trim().ToUpperInvariant();
    }

    private async Task<Pais> ObtenerPaisOExcepcionAsync(int id, CancellationToken ct)
    {
        // The repository has no lookup by id, so the full list is scanned.
        var todos = await _repo.ObtenerPaisesAsync(ct);
        return todos.FirstOrDefault(p => p.IdPais == id)
               ?? throw new KeyNotFoundException($"No existe el país con Id {id}.");
    }

    // ─── Mapeos ────────────────────────────────────────────────────────────────
    private static EmpresaDto CrearDtoPorDefecto() => new()
    {
        NombreComercial    = "Mi Empresa",
        TipoDocumento      = "RUC",
        TipoImpuesto       = "IGV",
        PorcentajeImpuesto = 18,
        ImpuestoActivo     = false,
    };

    /// <summary>
    /// Copies every field as stored, applying no defaults or formatting.
    /// </summary>
    private static EmpresaDto Mapear(ConfiguracionEmpresa e) => new()
    {
        IdEmpresa          = e.IdEmpresa,
        NombreComercial    = e.NombreComercial,
        RazonSocial        = e.RazonSocial,
        TipoDocumento      = e.TipoDocumento,
        NumeroDocumento    = e.NumeroDocumento,
        Direccion          = e.Direccion,
        Telefono           = e.Telefono,
        Email              = e.Email,
        LogoRuta           = e.LogoRuta,
        TipoImpuesto       = e.TipoImpuesto,
        PorcentajeImpuesto = e.PorcentajeImpuesto,
        ImpuestoActivo     = e.ImpuestoActivo,
        FechaActualizacion = e.FechaActualizacion,
    };

    private static PaisDto Mapear(Pais p) => new()
    {
        IdPais    = p.IdPais,
        Nombre    = p.Nombre,
        CodigoISO = p.CodigoISO,
    };
}
