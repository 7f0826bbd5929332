/*
 * Provides create, read, update and delete operations for roles and users over the injected
 * StoreDbContext. Reads are no-tracking and sorted by description or full name. Upserts treat id 0
 * as a new row; any other id loads the tracked row and copies the editable fields onto it. Deletes
 * report whether the row existed.
 */
using Microsoft.EntityFrameworkCore;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Seguridad;
using ZenvaRa.Rbac.Shared.Services;

namespace OBBETIX.Desktop.Services.Seguridad;

public class SeguridadCrudService(StoreDbContext dbContext) : ISeguridadCrudService
{
    // ── ROLES ──

    public async Task<List<Rol>> GetRolesAsync()
    {
        // The roles come back detached, so changes to them persist only when passed back to
        // UpsertRolAsync.
        return await dbContext.Roles
            .AsNoTracking()
            .OrderBy(r => r.Descripcion)
            .ToListAsync();
    }

    public async Task UpsertRolAsync(Rol rol)
    {
        // For an existing role only Descripcion and EsAdministrador are copied, so the stored
        // FechaRegistro is kept.
        if (rol.IdRol == 0)
        {
            rol.FechaRegistro = DateTime.Now;
            dbContext.Roles.Add(rol);
        }
        else
        {
            var existing = await dbContext.Roles.FirstOrDefaultAsync(r => r.IdRol == rol.IdRol);
            // An unknown id returns without saving and without signalling the caller.
            if (existing is null) return;
            existing.Descripcion = rol.Descripcion;
            existing.EsAdministrador = rol.EsAdministrador;
        }

        await dbContext.SaveChangesAsync();
    }

    public async Task<bool> DeleteRolAsync(int idRol)
    {
        var rol = await dbContext.Roles.FirstOrDefaultAsync(r => r.IdRol == idRol);
        // False tells the caller that no role had this id.
        if (rol is null) return false;

        dbContext.Roles.Remove(rol);
        await dbContext.SaveChangesAsync();
        return true;
    }

    // ── USUARIOS ──

    public async Task<List<Usuario>> GetUsuariosAsync()
    {
        // Include loads each user's Rol in the same query, so callers can read it without another
        // lookup.
        return await dbContext.Usuarios
            .AsNoTracking()
            .Include(u => u.Rol)
            .OrderBy(u => u.NombreCompleto)
            .ToListAsync();
    }

    public async Task UpsertUsuarioAsync(Usuario usuario)
    {
        if (usuario.IdUsuario == 0)
        {
            usuario.FechaRegistro = DateTime.Now;
            // The password arrives as plain text from the form and is stored only as its hash.
            usuario.Contrasena = ContrasenaHasher.Hashear(usuario.Contrasena);
            dbContext.Usuarios.Add(usuario);
        }
        else
        {
            var existing = await dbContext.Usuarios.FirstOrDefaultAsync(u => u.IdUsuario == usuario.IdUsuario);
            // As with roles, an unknown id is ignored without saving.
            if (existing is null) return;
            existing.Documento = usuario.Documento;
            existing.NombreCompleto = usuario.NombreCompleto;
            existing.Correo = usuario.Correo;
            // The edit form holds the stored hash; only a changed password is hashed again.
            if (usuario.Contrasena != existing.Contrasena) existing.Contrasena = ContrasenaHasher.Hashear(usuario.Contrasena);
            existing.IdRol = usuario.IdRol;
            existing.Estado = usuario.Estado;
            existing.EsSuperAdmin = usuario.EsSuperAdmin;
        }

        await dbContext.SaveChangesAsync();
    }

    public async Task<bool> DeleteUsuarioAsync(int idUsuario)
    {
        var usuario = await dbContext.Usuarios.FirstOrDefaultAsync(u => u.IdUsuario == idUsuario);
        // False tells the caller that no user had this id.
        if (usuario is null) return false;

        dbContext.Usuarios.Remove(usuario);
        await dbContext.SaveChangesAsync();
        return true;
    }
}
