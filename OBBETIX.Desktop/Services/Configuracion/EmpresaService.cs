/*
 * Keeps the company settings as a single Empresa row. Reading creates a default row when the table
 * is empty, and when there are several rows it folds the extra ones into the row with the lowest
 * IdEmpresa and deletes them. Both save overloads first call GetEmpresaAsync, so they edit that
 * one row. They then copy the given values onto it, using defaults for a blank name, document type
 * or tax type, and stamp the update time. They save through the same injected StoreDbContext that
 * loaded or added the entity.
 */
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Seguridad;
using Microsoft.EntityFrameworkCore;

namespace OBBETIX.Desktop.Services.Configuracion;

public class EmpresaService : IEmpresaService
{
    private readonly StoreDbContext _dbContext;

    public EmpresaService(StoreDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Empresa> GetEmpresaAsync()
    {
        // Loads every row, ordered by IdEmpresa, so the first row is a stable primary record; the
        // full list is needed to detect and merge duplicates.
        var empresas = await _dbContext.Empresas
            .OrderBy(e => e.IdEmpresa)
            .ToListAsync();

        var empresa = empresas.FirstOrDefault();
        if (empresa == null)
        {
            // With an empty table, this seeds a default record (18% IGV, tax inactive) and saves
            // it at once, so callers always get a row that exists in the database.
            empresa = new Empresa
            {
                NombreComercial = "OBBETIX Soft",
                RazonSocial = string.Empty,
                TipoDocumento = "RUC",
                NumeroDocumento = string.Empty,
                Direccion = string.Empty,
                Telefono = string.Empty,
                Email = string.Empty,
                LogoRuta = null,
                TipoImpuesto = "IGV",
                PorcentajeImpuesto = 18.0m,
                ImpuestoActivo = false,
                FechaActualizacion = DateTime.Now
            };

            _dbContext.Empresas.Add(empresa);
            await _dbContext.SaveChangesAsync();
        }
        else if (empresas.Count > 1)
        {
            // Mezcla datos en registro principal y elimina duplicados.
            foreach (var duplicate in empresas.Skip(1))
            {
                // The default name "OBBETIX Soft" counts as blank here, so a real name from a
                // duplicate replaces it.
                if (string.IsNullOrWhiteSpace(empresa.NombreComercial) || empresa.NombreComercial == "OBBETIX Soft")
                {
                    if (!string.IsNullOrWhiteSpace(duplicate.NombreComercial) && duplicate.NombreComercial != "OBBETIX Soft")
                        empresa.NombreComercial = duplicate.NombreComercial;
                }
                // Each remaining field is copied only while the primary's value is still blank, so
                // the first duplicate that has a value wins: a blank primary Telefono with
                // duplicates "111" then "222" ends as "111". TipoDocumento and the tax fields are
                // never merged and keep the primary's values.
                if (string.IsNullOrWhiteSpace(empresa.Telefono) && !string.IsNullOrWhiteSpace(duplicate.Telefono))
                    empresa.Telefono = duplicate.Telefono;
                if (string.IsNullOrWhiteSpace(empresa.NumeroDocumento) && !string.IsNullOrWhiteSpace(duplicate.NumeroDocumento))
                    empresa.NumeroDocumento = duplicate.NumeroDocumento;
                if (string.IsNullOrWhiteSpace(empresa.Direccion) && !string.IsNullOrWhiteSpace(duplicate.Direccion))
                    empresa.Direccion = duplicate.Direccion;
                if (string.IsNullOrWhiteSpace(empresa.LogoRuta) && !string.IsNullOrWhiteSpace(duplicate.LogoRuta))
                    empresa.LogoRuta = duplicate.LogoRuta;
                if (string.IsNullOrWhiteSpace(empresa.RazonSocial) && !string.IsNullOrWhiteSpace(duplicate.RazonSocial))
                    empresa.RazonSocial = duplicate.RazonSocial;
                if (string.IsNullOrWhiteSpace(empresa.Email) && !string.IsNullOrWhiteSpace(duplicate.Email))
                    empresa.Email = duplicate.Email;

                // The removal is only staged here; the single SaveChangesAsync below writes the
                // merged fields and all the deletes together.
                _dbContext.Empresas.Remove(duplicate);
            }

            await _dbContext.SaveChangesAsync();
        }

        return empresa;
    }

    public async Task SaveEmpresaAsync(Empresa datos)
    {
        if (datos is null)
            throw new ArgumentNullException(nameof(datos));

        // This may create or deduplicate the row and save. The caller's object is never attached;
        // only its values are copied onto the stored row.
        var empresa = await GetEmpresaAsync();

        // A blank name, document type or tax type falls back to the same defaults as the seed row.
        // Null text fields become empty strings, while a null LogoRuta is kept as null.
        empresa.NombreComercial = !string.IsNullOrWhiteSpace(datos.NombreComercial) ? datos.NombreComercial : "OBBETIX Soft";
        empresa.RazonSocial = datos.RazonSocial ?? string.Empty;
        empresa.TipoDocumento = !string.IsNullOrWhiteSpace(datos.TipoDocumento) ? datos.TipoDocumento : "RUC";
        empresa.NumeroDocumento = datos.NumeroDocumento ?? string.Empty;
        empresa.Direccion = datos.Direccion ?? string.Empty;
        empresa.Telefono = datos.Telefono ?? string.Empty;
        empresa.Email = datos.Email ?? string.Empty;
        empresa.LogoRuta = datos.LogoRuta;
        empresa.TipoImpuesto = !string.IsNullOrWhiteSpace(datos.TipoImpuesto) ? datos.TipoImpuesto : "IGV";
        empresa.PorcentajeImpuesto = datos.PorcentajeImpuesto;
        empresa.ImpuestoActivo = datos.ImpuestoActivo;
        empresa.FechaActualizacion = DateTime.Now;
        await _dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Field-by-field variant for callers without an Empresa object. Unlike the other overload, a
    /// null razonSocial or email leaves the stored value unchanged instead of clearing it.
    /// </summary>
    public async Task SaveEmpresaAsync(string nombreComercial, string telefono, string tipoDoc, string numDoc, string direccion, string logoRuta, string? razonSocial = null, string? email = null, string tipoImpuesto = "IGV", decimal porcentajeImpuesto = 18.0m, bool impuestoActivo = false)
    {
        var empresa = await GetEmpresaAsync();

        empresa.NombreComercial = !string.IsNullOrWhiteSpace(nombreComercial) ? nombreComercial : "OBBETIX Soft";
        empresa.Telefono = telefono ?? string.Empty;
        empresa.TipoDocumento = !string.IsNullOrWhiteSpace(tipoDoc) ? tipoDoc : "RUC";
        empresa.NumeroDocumento = numDoc ?? string.Empty;
        empresa.Direccion = direccion ?? string.Empty;
        empresa.LogoRuta = logoRuta;

        if (razonSocial != null)
            empresa.RazonSocial = razonSocial;
        if (email != null)
            empresa.Email = email;

        empresa.TipoImpuesto = !string.IsNullOrWhiteSpace(tipoImpuesto) ? tipoImpuesto : "IGV";
        empresa.PorcentajeImpuesto = porcentajeImpuesto;
        empresa.ImpuestoActivo = impuestoActivo;
        empresa.FechaActualizacion = DateTime.Now;
        await _dbContext.SaveChangesAsync();
    }
}
