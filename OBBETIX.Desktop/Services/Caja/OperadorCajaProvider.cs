using ZenvaRa.Caja.Shared.Ports;
using OBBETIX.StoreLogic.Data;
using OBBETIX.Desktop.Services.Seguridad;
using Microsoft.EntityFrameworkCore;

namespace OBBETIX.Desktop.Services.Caja;

/// <summary>
/// Adaptador que resuelve el operador a partir del usuario autenticado actual.
/// Fuente: <see cref="IUserSessionService"/> y, como respaldo,
/// la tabla Usuarios del propio store.
/// </summary>
public class OperadorCajaProvider : IOperadorCajaProvider
{
    private readonly IUserSessionService _sesion;
    private readonly StoreDbContext _db;

    public OperadorCajaProvider(IUserSessionService sesion, StoreDbContext db)
    {
        _sesion = sesion;
        _db = db;
    }

    public Task<int> ObtenerIdOperadorAsync(CancellationToken ct = default)
    {
        // Falls back to Id 1 when nobody is logged in or the session Id is zero or negative.
        var id = _sesion.CurrentUser?.IdUsuario ?? 1;
        return Task.FromResult<int>(id > 0 ? id : 1);
    }

    public async Task<string> ObtenerNombreOperadorAsync(int idUsuario, CancellationToken ct = default)
    {
        // Si es el usuario en sesion, usa el nombre que ya conoce la sesion.
        if (_sesion.CurrentUser is not null && _sesion.CurrentUser.IdUsuario == idUsuario)
        {
            // Uses the full name first, then the email. Whitespace-only values count as missing
            // and fall through to the table lookup.
            var nombre = !string.IsNullOrWhiteSpace(_sesion.CurrentUser.NombreCompleto)
                ? _sesion.CurrentUser.NombreCompleto
                : _sesion.CurrentUser.Correo;
            if (!string.IsNullOrWhiteSpace(nombre)) return nombre;
        }

        // Si no, busca en el catalogo de usuarios del store.
        try
        {
            // Any exception here, cancellation included, is swallowed and leads to the generic
            // label.
            var u = await _db.Usuarios.AsNoTracking().FirstOrDefaultAsync(x => x.IdUsuario == idUsuario, ct);
            if (u is not null)
            {
                var nombre = !string.IsNullOrWhiteSpace(u.NombreCompleto) ? u.NombreCompleto : u.Correo;
                if (!string.IsNullOrWhiteSpace(nombre)) return nombre;
            }
        }
        catch { /* error de consulta -> respaldo final */ }

        // For Id 7 this yields "Operador #7".
        return $"Operador #{idUsuario}";
    }
}
