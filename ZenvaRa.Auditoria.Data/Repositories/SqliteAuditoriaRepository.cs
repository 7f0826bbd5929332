/*
 * Stores and reads an audit log in which each entry carries the previous entry's hash, its own
 * SHA-256 hash and a signature over that hash and the machine id, all computed with
 * HashChainHelper. InsertarLogAsync serialises writers with a process-wide semaphore, then assigns
 * the next id and links the chain through ObtenerUltimoHashAsync before saving. The query methods
 * read untracked rows, optionally filtered by company, and map them to DTOs. ArchivarYPurgarAsync
 * deletes entries older than a cutoff and adds an anchor entry whose previous hash is the last
 * deleted entry's hash.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Auditoria.Shared.Crypto;
using ZenvaRa.Auditoria.Shared.DTOs;
using ZenvaRa.Auditoria.Shared.Entities;
using ZenvaRa.Auditoria.Shared.Ports;
using ZenvaRa.Auditoria.Data.Data;

namespace ZenvaRa.Auditoria.Data.Repositories;

public class SqliteAuditoriaRepository : IAuditoriaRepository
{
    /// <summary>
    /// Static, so one lock covers every repository instance and scope in the process, but not other
    /// processes. A count of 1 allows a single insert at a time.
    /// </summary>
    private static readonly SemaphoreSlim Candado = new(1, 1);
    private readonly AuditoriaDbContext _context;

    public SqliteAuditoriaRepository(AuditoriaDbContext context)
    {
        _context = context;
    }

    public async Task<BitacoraAuditoria> InsertarLogAsync(BitacoraAuditoria log, CancellationToken cancellationToken = default)
    {
        // Reading the last id and hash and inserting run as one step per process, so two entries
        // saved at once neither share an id nor fork the chain.
        await Candado.WaitAsync(cancellationToken);
        try
        {
            // Ids are shared by all companies because the max is taken over the whole table. An
            // empty table gives null, which becomes 0, so the first entry gets 1; if the max is
            // 41, the new entry gets 42.
            var maxId = await _context.Bitacora.MaxAsync(x => (long?)x.IdLog, cancellationToken) ?? 0L;
            log.IdLog = maxId + 1;

            // The previous hash is looked up per company when IdEmpresa is set, so each company
            // has its own chain even though ids are global. A null company reads the last hash of
            // the whole table.
            var ultimoHash = await ObtenerUltimoHashAsync(log.IdEmpresa, cancellationToken);
            log.HashPrevio = string.IsNullOrEmpty(ultimoHash) ? "GENESIS_ZENVARA_000000000000000000000000000000000000000000000000000000" : ultimoHash;

            // The id and HashPrevio are already set at this point, so the payload, and with it
            // HashActual, covers them. Any field the helper reads must be final before this call.
            var payload = HashChainHelper.CalcularPayload(log, log.HashPrevio);
            log.HashActual = HashChainHelper.CalcularHashSha256(payload);

            // The signature takes the final hash as input, so it is computed last.
            log.FirmaHwid = HashChainHelper.CalcularFirmaHmac(log.HashActual, log.MachineHwid);

            _context.Bitacora.Add(log);
            // Saving inside the lock stops the next caller from reading the max id before this row
            // exists.
            await _context.SaveChangesAsync(cancellationToken);
        }
        finally
        {
            Candado.Release();
        }

        return log;
    }

    /// <summary>
    /// "Latest" here means the highest IdLog, not the newest timestamp. When no row matches, this
    /// returns an empty string, which InsertarLogAsync treats as the start of a chain.
    /// </summary>
    public async Task<string> ObtenerUltimoHashAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        var query = _context.Bitacora.AsNoTracking();
        if (idEmpresa.HasValue)
        {
            query = query.Where(x => x.IdEmpresa == idEmpresa.Value);
        }

        return await query.OrderByDescending(x => x.IdLog)
            .Select(x => x.HashActual)
            .FirstOrDefaultAsync(cancellationToken) ?? string.Empty;
    }

    /// <summary>
    /// Every filter that is set is combined with AND. Null values and empty or whitespace text are
    /// ignored.
    /// </summary>
    public async Task<PagedResult<AuditLogDto>> ConsultarPaginadoAsync(ConsultaAuditoriaFilter filter, CancellationToken cancellationToken = default)
    {
        var query = _context.Bitacora.AsNoTracking().AsQueryable();

        if (filter.IdEmpresa.HasValue)
            query = query.Where(x => x.IdEmpresa == filter.IdEmpresa.Value);

        if (filter.DesdeUtc.HasValue)
            query = query.Where(x => x.FechaHoraUtc >= filter.DesdeUtc.Value);

        if (filter.HastaUtc.HasValue)
            query = query.Where(x => x.FechaHoraUtc <= filter.HastaUtc.Value);

        if (!string.IsNullOrWhiteSpace(filter.ModuloOrigen))
            query = query.Where(x => x.ModuloOrigen == filter.ModuloOrigen);

        if (filter.TipoAccion.HasValue)
            query = query.Where(x => x.TipoAccion == filter.TipoAccion.Value);

        if (filter.Severidad.HasValue)
            query = query.Where(x => x.NivelSeveridad == filter.Severidad.Value);

        if (!string.IsNullOrWhiteSpace(filter.IdUsuario))
            query = query.Where(x => x.IdUsuario == filter.IdUsuario);

        // This matches the exact user id or a substring of the user name. The text goes into a
        // LIKE pattern, so any % or _ in it also act as LIKE wildcards.
        if (!string.IsNullOrWhiteSpace(filter.NombreUsuario))
            query = query.Where(x => x.IdUsuario == filter.NombreUsuario || EF.Functions.Like(x.NombreUsuario, "%" + filter.NombreUsuario + "%"));

        if (!string.IsNullOrWhiteSpace(filter.EntidadAfectada))
            query = query.Where(x => x.EntidadAfectada == filter.EntidadAfectada);

        if (!string.IsNullOrWhiteSpace(filter.ClavePrimariaEntidad))
            query = query.Where(x => x.ClavePrimariaEntidad == filter.ClavePrimariaEntidad);

        // The count is taken after filtering but before paging, so it covers every matching row.
        var totalItems = await query.CountAsync(cancellationToken);

        // For example, TamanoPagina 250 and Pagina 3 give a page size of 100 and skip 200 rows; a
        // page of 0 or less becomes 1.
        var pageSize = Math.Clamp(filter.TamanoPagina, 1, 100);
        var page = Math.Max(filter.Pagina, 1);

        // IdLog breaks ties between equal timestamps, so the page order is deterministic.
        var items = await query.OrderByDescending(x => x.FechaHoraUtc)
            .ThenByDescending(x => x.IdLog)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(x => MapToDto(x))
            .ToListAsync(cancellationToken);

        return new PagedResult<AuditLogDto>(items, totalItems, page, pageSize);
    }

    /// <summary>
    /// Both bounds are inclusive, and results come in ascending IdLog, the order in which each
    /// HashPrevio follows the entry before it. With a company filter, ids can have gaps because
    /// they are shared across companies.
    /// </summary>
    public async Task<IReadOnlyList<BitacoraAuditoria>> ObtenerSecuenciaLogsAsync(long desdeIdLog, long hastaIdLog, Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        var query = _context.Bitacora.AsNoTracking().Where(x => x.IdLog >= desdeIdLog && x.IdLog <= hastaIdLog);
        if (idEmpresa.HasValue)
            query = query.Where(x => x.IdEmpresa == idEmpresa.Value);

        return await query.OrderBy(x => x.IdLog).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns 0 when no rows match.
    /// </summary>
    public async Task<long> ObtenerMaxIdLogAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        var query = _context.Bitacora.AsNoTracking();
        if (idEmpresa.HasValue)
            query = query.Where(x => x.IdEmpresa == idEmpresa.Value);

        return await query.MaxAsync(x => (long?)x.IdLog, cancellationToken) ?? 0L;
    }

    /// <summary>
    /// Returns the full, unpaged history of one entity, newest first.
    /// </summary>
    public async Task<IReadOnlyList<AuditLogDto>> ObtenerHistorialEntidadAsync(string entidadAfectada, string clavePrimariaEntidad, Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        var query = _context.Bitacora.AsNoTracking()
            .Where(x => x.EntidadAfectada == entidadAfectada && x.ClavePrimariaEntidad == clavePrimariaEntidad);

        if (idEmpresa.HasValue)
            query = query.Where(x => x.IdEmpresa == idEmpresa.Value);

        return await query.OrderByDescending(x => x.FechaHoraUtc)
            .Select(x => MapToDto(x))
            .ToListAsync(cancellationToken);
    }

    public async Task<ResultadoArchivadoDto> ArchivarYPurgarAsync(SolicitudArchivadoDto solicitud, CancellationToken cancellationToken = default)
    {
        // This query is tracked because it is later passed to RemoveRange, which enumerates it and
        // loads each matching row so it can be marked deleted.
        var query = _context.Bitacora.Where(x => x.FechaHoraUtc < solicitud.FechaCorteUtc);
        if (solicitud.IdEmpresa.HasValue)
            query = query.Where(x => x.IdEmpresa == solicitud.IdEmpresa.Value);

        var totalArchivar = await query.CountAsync(cancellationToken);
        // With nothing older than the cutoff, the method reports success with a count of zero and
        // adds no anchor.
        if (totalArchivar == 0)
        {
            return new ResultadoArchivadoDto(true, 0, null, null, null);
        }

        // The newest entry being purged, by IdLog, supplies the anchor's previous hash.
        var ultimoHashDeCorte = await query.OrderByDescending(x => x.IdLog).FirstOrDefaultAsync(cancellationToken);
        var hashPrevioAncla = ultimoHashDeCorte?.HashActual ?? "GENESIS_ZENVARA_000000000000000000000000000000000000000000000000000000";

        // The anchor records the cutoff date and the purged count. Its hash and signature are
        // computed with the same helper used for regular entries. Its IdLog sits below every
        // existing one (0 for the first anchor), outside the verified chain, which starts at 1.
        var entradaAncla = new BitacoraAuditoria
        {
            IdLog = (await _context.Bitacora.MinAsync(x => (long?)x.IdLog, cancellationToken) ?? 1L) - 1,
            IdEmpresa = solicitud.IdEmpresa,
            FechaHoraUtc = DateTime.UtcNow,
            IdUsuario = "SYSTEM_ARCHIVER",
            NombreUsuario = "Proceso de Archivado Histórico",
            RolUsuario = "Archiver",
            MachineHwid = Environment.MachineName,
            OrigenTransaccion = ZenvaRa.Auditoria.Shared.Enums.OrigenTransaccion.JobAutomatico,
            ModuloOrigen = "Auditoria",
            TipoAccion = ZenvaRa.Auditoria.Shared.Enums.TipoAccionAuditoria.ArchiveAnchor,
            NivelSeveridad = ZenvaRa.Auditoria.Shared.Enums.NivelSeveridad.Info,
            EntidadAfectada = "BitacoraAuditoria",
            ClavePrimariaEntidad = $"CUTOFF_{solicitud.FechaCorteUtc:yyyyMMdd}",
            MotivoJustificacion = $"Archivado y purga de {totalArchivar} registros anteriores a {solicitud.FechaCorteUtc:yyyy-MM-dd HH:mm:ss} UTC.",
            HashPrevio = hashPrevioAncla
        };

        // Same order as InsertarLogAsync: payload, then hash, then signature.
        var payloadAncla = HashChainHelper.CalcularPayload(entradaAncla, entradaAncla.HashPrevio);
        entradaAncla.HashActual = HashChainHelper.CalcularHashSha256(payloadAncla);
        entradaAncla.FirmaHwid = HashChainHelper.CalcularFirmaHmac(entradaAncla.HashActual, entradaAncla.MachineHwid);

        // The deletes and the anchor insert are saved together in the single SaveChangesAsync call
        // below.
        _context.Bitacora.RemoveRange(query);

        _context.Bitacora.Add(entradaAncla);

        await _context.SaveChangesAsync(cancellationToken);

        // Returns the anchor's hash and passes back the requested destination path unchanged.
        return new ResultadoArchivadoDto(true, totalArchivar, entradaAncla.HashActual, solicitud.RutaArchivoDestino, null);
    }

    /// <summary>
    /// Copies every column one to one. Inside the final Select of a query, EF Core runs this method
    /// on the client after the rows are read.
    /// </summary>
    private static AuditLogDto MapToDto(BitacoraAuditoria log)
    {
        return new AuditLogDto(
            log.IdLog,
            log.IdEmpresa,
            log.FechaHoraUtc,
            log.IdUsuario,
            log.NombreUsuario,
            log.RolUsuario,
            log.MachineHwid,
            log.OrigenTransaccion,
            log.ModuloOrigen,
            log.TipoAccion,
            log.NivelSeveridad,
            log.EntidadAfectada,
            log.ClavePrimariaEntidad,
            log.ValoresAnterioresJson,
            log.ValoresNuevosJson,
            log.MotivoJustificacion,
            log.MetadatosAdicionalesJson,
            log.HashPrevio,
            log.HashActual,
            log.FirmaHwid
        );
    }
}
