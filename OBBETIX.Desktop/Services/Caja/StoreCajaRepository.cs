/*
 * Connects the shared cash-register session model (SesionCaja and ConteoCaja) to the store's EF
 * Core entities (CajaSesion and CajaSesionConteo) in StoreDbContext. Session status is stored as
 * text and mapped to EstadoSesionCaja. Dates are stored in local time and returned in UTC through
 * the ALocal and AUtc helpers. Reads load sessions untracked, with their counts included, and
 * return mapped copies. Creation inserts the row and writes the generated id back into the
 * caller's object, while updates reload the tracked row and replace all of its counts.
 */
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Finanzas;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Caja.Shared.Entities;
using ZenvaRa.Caja.Shared.Enums;
using ZenvaRa.Caja.Shared.Ports;

namespace OBBETIX.Desktop.Services.Caja;

/// <summary>
/// Portación del IcajaRepository de Raíz vinculándolo con las entidades, DbSets y lógica propia de Obbetix.
/// </summary>
public class StoreCajaRepository : ICajaRepository
{
    private readonly StoreDbContext _db;
    /// <summary>
    /// These are the status texts this class writes. Queries also match the "Abierta"/"abierta" and
    /// "Cerrada"/"cerrada" spellings, and EsAbierta compares without regard to case.
    /// </summary>
    private const string Abierta = "ABIERTA";
    private const string Cerrada = "CERRADA";

    public StoreCajaRepository(StoreDbContext db)
    {
        _db = db;
    }

    public async Task<SesionCaja?> ObtenerSesionAsync(int idSesion, CancellationToken ct = default)
    {
        // Because the query is untracked, the mapped result is detached, so changes to it persist
        // only through ActualizarSesionAsync, which loads the row again.
        var entity = await _db.CajaSesiones
            .AsNoTracking()
            .Include(s => s.Conteos)
            .FirstOrDefaultAsync(s => s.IdSesion == idSesion, ct);

        return entity is null ? null : Mapear(entity);
    }

    /// <summary>
    /// A null idUsuario searches the open sessions of all users. If several sessions are open, the
    /// one with the latest FechaApertura is returned.
    /// </summary>
    public async Task<SesionCaja?> ObtenerSesionActivaAsync(int? idUsuario = null, CancellationToken ct = default)
    {
        var query = _db.CajaSesiones
            .AsNoTracking()
            .Include(s => s.Conteos)
            .Where(s => s.Estado == Abierta || s.Estado == "Abierta" || s.Estado == "abierta");

        if (idUsuario.HasValue)
        {
            query = query.Where(s => s.IdUsuario == idUsuario.Value);
        }

        var entity = await query
            .OrderByDescending(s => s.FechaApertura)
            .FirstOrDefaultAsync(ct);

        return entity is null ? null : Mapear(entity);
    }

    /// <summary>
    /// Both date bounds are inclusive and apply to FechaApertura only. No ordering is applied, so
    /// rows come back in the order the database returns them.
    /// </summary>
    public async Task<List<SesionCaja>> ObtenerSesionesAsync(ZenvaRa.Caja.Shared.DTOs.FiltroCajaDto filtro, CancellationToken ct = default)
    {
        var query = _db.CajaSesiones
            .AsNoTracking()
            .Include(s => s.Conteos)
            .AsQueryable();

        if (filtro.Desde.HasValue)
        {
            // Bounds are converted to local time because stored dates are local. A UTC bound is
            // shifted, and a Local or Unspecified bound is used as given.
            var desdeLocal = ALocal(filtro.Desde.Value);
            query = query.Where(s => s.FechaApertura >= desdeLocal);
        }

        if (filtro.Hasta.HasValue)
        {
            var hastaLocal = ALocal(filtro.Hasta.Value);
            query = query.Where(s => s.FechaApertura <= hastaLocal);
        }

        if (filtro.Estado.HasValue)
        {
            // Any Estado value other than Abierta selects closed sessions.
            if (filtro.Estado.Value == EstadoSesionCaja.Abierta)
            {
                query = query.Where(s => s.Estado == Abierta || s.Estado == "Abierta" || s.Estado == "abierta");
            }
            else
            {
                query = query.Where(s => s.Estado == Cerrada || s.Estado == "Cerrada" || s.Estado == "cerrada");
            }
        }

        var entities = await query.ToListAsync(ct);
        return entities.Select(Mapear).ToList();
    }

    public async Task<SesionCaja> CrearSesionAsync(SesionCaja sesion, CancellationToken ct = default)
    {
        // A default FechaApertura means the current local time. The status is always ABIERTA,
        // whatever sesion.Estado holds.
        var legacy = new CajaSesion
        {
            IdUsuario = sesion.IdUsuario,
            MontoInicial = sesion.MontoInicial,
            ComentarioApertura = sesion.ComentarioApertura,
            FechaApertura = sesion.FechaApertura == default ? DateTime.Now : ALocal(sesion.FechaApertura),
            Estado = Abierta
        };

        _db.CajaSesiones.Add(legacy);
        // SaveChangesAsync fills in the generated IdSesion on legacy. The incoming instance is
        // then updated with that id and returned.
        await _db.SaveChangesAsync(ct);

        sesion.IdSesion = legacy.IdSesion;
        sesion.FechaApertura = AUtc(legacy.FechaApertura);
        sesion.Estado = EstadoSesionCaja.Abierta;
        return sesion;
    }

    public async Task ActualizarSesionAsync(SesionCaja sesion, CancellationToken ct = default)
    {
        // This load is tracked so that the property assignments below are saved. The counts are
        // included so they can be removed first.
        var entity = await _db.CajaSesiones
            .Include(s => s.Conteos)
            .FirstOrDefaultAsync(s => s.IdSesion == sesion.IdSesion, ct)
            ?? throw new KeyNotFoundException($"No existe la sesión de caja con Id {sesion.IdSesion}.");

        // Reiniciar conteos
        _db.CajaSesionesConteos.RemoveRange(entity.Conteos);

        entity.IdUsuarioCierre = sesion.IdUsuarioCierre;
        // If FechaCierre is null, the current local time is stored, even when the status stays
        // open.
        entity.FechaCierre = sesion.FechaCierre.HasValue ? ALocal(sesion.FechaCierre.Value) : DateTime.Now;
        entity.TotalEsperado = sesion.TotalEsperado;
        entity.TotalContado = sesion.TotalContado;
        entity.Diferencia = sesion.Diferencia;
        entity.ComentarioCierre = sesion.ComentarioCierre;
        // Every enum value other than Abierta is stored as CERRADA.
        entity.Estado = sesion.Estado == EstadoSesionCaja.Abierta ? Abierta : Cerrada;

        // Each incoming count becomes a new row, so its IdConteo is ignored. The removals and
        // inserts are committed in a single SaveChangesAsync.
        foreach (var c in sesion.Conteos)
        {
            _db.CajaSesionesConteos.Add(new CajaSesionConteo
            {
                IdSesion = entity.IdSesion,
                Moneda = c.Moneda,
                Denominacion = c.Denominacion,
                Cantidad = c.Cantidad,
                TasaCambio = c.TasaCambio,
                MontoSubtotal = c.MontoSubtotal
            });
        }

        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// This commits whatever the context is currently tracking. The other write methods already
    /// save on their own.
    /// </summary>
    public Task GuardarCambiosAsync(CancellationToken ct = default) => _db.SaveChangesAsync(ct);

    private static SesionCaja Mapear(CajaSesion s)
    {
        return new SesionCaja
        {
            IdSesion = s.IdSesion,
            IdUsuario = s.IdUsuario,
            IdUsuarioCierre = s.IdUsuarioCierre,
            FechaApertura = AUtc(s.FechaApertura),
            FechaCierre = s.FechaCierre is null ? null : AUtc(s.FechaCierre.Value),
            MontoInicial = s.MontoInicial,
            ComentarioApertura = s.ComentarioApertura,
            ComentarioCierre = s.ComentarioCierre,
            TotalEsperado = s.TotalEsperado,
            TotalContado = s.TotalContado,
            Diferencia = s.Diferencia,
            Estado = EsAbierta(s.Estado) ? EstadoSesionCaja.Abierta : EstadoSesionCaja.Cerrada,
            Conteos = s.Conteos.Select(Mapear).ToList()
        };
    }

    private static ConteoCaja Mapear(CajaSesionConteo c) => new()
    {
        IdConteo = c.IdConteo,
        IdSesion = c.IdSesion,
        Moneda = c.Moneda,
        Denominacion = c.Denominacion,
        Cantidad = c.Cantidad,
        TasaCambio = c.TasaCambio,
        MontoSubtotal = c.MontoSubtotal
    };

    /// <summary>
    /// A null or unknown status compares unequal and is therefore mapped to Cerrada by Mapear.
    /// </summary>
    private static bool EsAbierta(string estado) =>
        string.Equals(estado, Abierta, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An Unspecified value is treated as local time. For example, 10:00 Unspecified on a UTC-6
    /// machine becomes 16:00 UTC.
    /// </summary>
    private static DateTime AUtc(DateTime fecha) => fecha.Kind switch
    {
        DateTimeKind.Utc => fecha,
        DateTimeKind.Local => fecha.ToUniversalTime(),
        _ => DateTime.SpecifyKind(fecha, DateTimeKind.Local).ToUniversalTime()
    };

    /// <summary>
    /// Only UTC values are converted. Local and Unspecified values are returned unchanged.
    /// </summary>
    private static DateTime ALocal(DateTime fecha) => fecha.Kind switch
    {
        DateTimeKind.Utc => fecha.ToLocalTime(),
        _ => fecha
    };
}
