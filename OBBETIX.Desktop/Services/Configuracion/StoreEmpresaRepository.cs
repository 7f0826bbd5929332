/*
 * Implements the IEmpresaRepository port over StoreDbContext, translating between the database
 * entities and the shared ConfiguracionEmpresa and Pais types through the two Mapear overloads.
 * Reads use AsNoTracking and return detached copies, so editing a returned object changes nothing
 * until it is passed back to a save method. Writes look up or create the entity, copy the values
 * onto it and save. The company is handled as a single record: both reading and saving act on the
 * first Empresa row the query yields.
 */
using ZenvaRa.Empresa.Shared.Entities;
using ZenvaRa.Empresa.Shared.Ports;
using OBBETIX.StoreLogic.Data;
using Microsoft.EntityFrameworkCore;

namespace OBBETIX.Desktop.Services.Configuracion;

public class StoreEmpresaRepository : IEmpresaRepository
{
    private readonly StoreDbContext _db;
    public StoreEmpresaRepository(StoreDbContext db) => _db = db;

    public async Task<ConfiguracionEmpresa?> ObtenerEmpresaAsync(CancellationToken ct = default)
    {
        var e = await _db.Empresas.AsNoTracking().FirstOrDefaultAsync(ct);
        return e != null ? Mapear(e) : null;
    }

    public async Task GuardarEmpresaAsync(ConfiguracionEmpresa empresa, CancellationToken ct = default)
    {
        // Loaded with tracking so the property copies below are saved. If there is no row yet, a
        // new entity is added, so the first save creates it.
        var e = await _db.Empresas.FirstOrDefaultAsync(ct);
        if (e == null)
        {
            e = new OBBETIX.StoreLogic.Entities.Seguridad.Empresa();
            _db.Empresas.Add(e);
        }

        // Values are copied exactly as given, with no defaults, and the caller's own
        // FechaActualizacion is stored. IdEmpresa is not copied, so an existing row keeps its key.
        e.NombreComercial    = empresa.NombreComercial;
        e.RazonSocial        = empresa.RazonSocial;
        e.TipoDocumento      = empresa.TipoDocumento;
        e.NumeroDocumento    = empresa.NumeroDocumento;
        e.Direccion          = empresa.Direccion;
        e.Telefono           = empresa.Telefono;
        e.Email              = empresa.Email;
        e.LogoRuta           = empresa.LogoRuta;
        e.TipoImpuesto       = empresa.TipoImpuesto;
        e.PorcentajeImpuesto = empresa.PorcentajeImpuesto;
        e.ImpuestoActivo     = empresa.ImpuestoActivo;
        e.FechaActualizacion = empresa.FechaActualizacion;

        await _db.SaveChangesAsync(ct);
    }

    public async Task<List<Pais>> ObtenerPaisesAsync(CancellationToken ct = default)
    {
        var lista = await _db.Paises.AsNoTracking().ToListAsync(ct);
        return lista.Select(Mapear).ToList();
    }

    public async Task<Pais?> ObtenerPaisPorCodigoIsoAsync(string codigoIso, CancellationToken ct = default)
    {
        var p = await _db.Paises.AsNoTracking().FirstOrDefaultAsync(x => x.CodigoISO == codigoIso, ct);
        return p != null ? Mapear(p) : null;
    }
    
    public async Task<Pais> CrearPaisAsync(Pais pais, CancellationToken ct = default)
    {
        var entity = new OBBETIX.StoreLogic.Entities.Seguridad.Pais
        {
            Nombre = pais.Nombre,
            CodigoISO = pais.CodigoISO
        };
        _db.Paises.Add(entity);
        await _db.SaveChangesAsync(ct);
        // The saved entity's IdPais is written onto the caller's object, which is then returned,
        // giving the caller the new key.
        pais.IdPais = entity.IdPais;
        return pais;
    }

    public async Task ActualizarPaisAsync(Pais pais, CancellationToken ct = default)
    {
        var entity = await _db.Paises.FirstOrDefaultAsync(x => x.IdPais == pais.IdPais, ct);
        // A missing id is an error here, whereas EliminarPaisAsync below silently ignores an
        // unknown id.
        if (entity == null) throw new KeyNotFoundException($"No existe el país con Id {pais.IdPais}.");
        entity.Nombre = pais.Nombre;
        entity.CodigoISO = pais.CodigoISO;
        await _db.SaveChangesAsync(ct);
    }

    public async Task EliminarPaisAsync(int id, CancellationToken ct = default)
    {
        var entity = await _db.Paises.FirstOrDefaultAsync(x => x.IdPais == id, ct);
        // With an unknown id nothing is removed and no save is made.
        if (entity != null)
        {
            _db.Paises.Remove(entity);
            await _db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Writes every change pending on the injected context, not only changes made through this
    /// class.
    /// </summary>
    public Task GuardarCambiosAsync(CancellationToken ct = default)
        => _db.SaveChangesAsync(ct);

    private static ConfiguracionEmpresa Mapear(OBBETIX.StoreLogic.Entities.Seguridad.Empresa e) => new()
    {
        IdEmpresa            = e.IdEmpresa,
        NombreComercial      = e.NombreComercial,
        RazonSocial          = e.RazonSocial,
        TipoDocumento        = e.TipoDocumento,
        NumeroDocumento      = e.NumeroDocumento,
        Direccion            = e.Direccion,
        Telefono             = e.Telefono,
        Email                = e.Email,
        LogoRuta             = e.LogoRuta,
        TipoImpuesto         = e.TipoImpuesto,
        PorcentajeImpuesto   = e.PorcentajeImpuesto,
        ImpuestoActivo       = e.ImpuestoActivo,
        FechaActualizacion   = e.FechaActualizacion
    };

    private static Pais Mapear(OBBETIX.StoreLogic.Entities.Seguridad.Pais p) => new()
    {
        IdPais   = p.IdPais,
        Nombre   = p.Nombre,
        CodigoISO = p.CodigoISO
    };
}
