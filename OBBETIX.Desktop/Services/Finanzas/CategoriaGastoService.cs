/*
 * Reads, creates and edits expense categories through StoreDbContext, saving each change
 * immediately. Creating a category reuses an existing one whose name matches without regard to
 * case, and reactivates it if it was inactive, so inactive categories behave like soft-deleted
 * rows instead of being duplicated.
 */
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Finanzas;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace OBBETIX.Desktop.Services.Finanzas;

public class CategoriaGastoService : ICategoriaGastoService
{
    private readonly StoreDbContext _context;

    public CategoriaGastoService(StoreDbContext context)
    {
        _context = context;
    }

    public async Task<List<CategoriaGasto>> ObtenerCategoriasAsync(bool soloActivas = true)
    {
        // The rows are read without change tracking because the list is only displayed. Results
        // are sorted by name, and inactive categories are included when soloActivas is false.
        var query = _context.CategoriasGastos.AsNoTracking();
        if (soloActivas)
            query = query.Where(c => c.Estado);
            
        return await query.OrderBy(c => c.Nombre).ToListAsync();
    }

    public async Task<CategoriaGasto?> ObtenerPorIdAsync(int idCategoria)
    {
        return await _context.CategoriasGastos.FindAsync(idCategoria);
    }

    public async Task<CategoriaGasto> CrearCategoriaAsync(string nombre, bool esGastoFijo)
    {
        if (string.IsNullOrWhiteSpace(nombre))
            throw new ArgumentException("El nombre de la categoría es requerido.", nameof(nombre));

        var limpia = nombre.Trim();
        // The incoming name is trimmed and matched without regard to case, so " luz " finds a
        // stored "LUZ".
        var existente = await _context.CategoriasGastos.FirstOrDefaultAsync(c => c.Nombre.ToLower() == limpia.ToLower());
        if (existente != null)
        {
            // An active match is returned unchanged, so the esGastoFijo argument is ignored in
            // that case. Only a reactivation takes the new value.
            if (!existente.Estado)
            {
                existente.Estado = true;
                existente.EsGastoFijo = esGastoFijo;
                await _context.SaveChangesAsync();
            }
            return existente;
        }

        var nueva = new CategoriaGasto
        {
            Nombre = limpia,
            EsGastoFijo = esGastoFijo,
            Estado = true
        };
        _context.CategoriasGastos.Add(nueva);
        await _context.SaveChangesAsync();
        return nueva;
    }

    public async Task<bool> ActualizarCategoriaAsync(int idCategoria, string nombre, bool esGastoFijo, bool estado)
    {
        var cat = await _context.CategoriasGastos.FindAsync(idCategoria);
        if (cat == null) return false;

        // A blank name keeps the current one, while both flags are always overwritten. The method
        // returns false only when the id does not exist.
        cat.Nombre = string.IsNullOrWhiteSpace(nombre) ? cat.Nombre : nombre.Trim();
        cat.EsGastoFijo = esGastoFijo;
        cat.Estado = estado;
        
        await _context.SaveChangesAsync();
        return true;
    }
}
