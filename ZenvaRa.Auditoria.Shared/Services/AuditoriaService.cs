/*
 * Records audit events, passes queries and archiving straight to the repository, and checks the
 * SHA-256 chain. RegistrarEventoAsync fills missing identity data from the context accessor and
 * builds the entity. It then inserts the entity through the repository and maps the entity the
 * repository returns to a DTO. VerificarIntegridadCadenaAsync loads a range of logs and recomputes
 * each hash with HashChainHelper. It carries each record's HashActual forward as the expected
 * previous hash of the next record.
 */
using ZenvaRa.Auditoria.Shared.Entities;
using ZenvaRa.Auditoria.Shared.Crypto;
using ZenvaRa.Auditoria.Shared.DTOs;
using ZenvaRa.Auditoria.Shared.Enums;
using ZenvaRa.Auditoria.Shared.Ports;

namespace ZenvaRa.Auditoria.Shared.Services;

/// <summary>
/// Servicio principal de Auditoría & Seguridad Forense de ZenvaRa Cloud.
/// Implementa la captura inmutable, consulta y verificación criptográfica de logs.
/// </summary>
public class AuditoriaService : IAuditoriaService
{
    private readonly IAuditoriaRepository _repository;
    private readonly IAuditoriaContextAccessor _contextAccessor;

    public AuditoriaService(IAuditoriaRepository repository, IAuditoriaContextAccessor contextAccessor)
    {
        _repository = repository;
        _contextAccessor = contextAccessor;
    }

    public async Task<AuditLogDto> RegistrarEventoAsync(EventoAuditoriaDto evento, CancellationToken cancellationToken = default)
    {
        // A value from the event takes priority whenever it is not null. Only null falls back to
        // the accessor, so an empty string sent by a caller is stored as is.
        var idEmpresa = evento.IdEmpresa ?? _contextAccessor.ObtenerIdEmpresaActual();
        var idUsuario = evento.IdUsuario ?? _contextAccessor.ObtenerIdUsuarioActual();
        var nombreUsuario = evento.NombreUsuario ?? _contextAccessor.ObtenerNombreUsuarioActual();
        var rolUsuario = evento.RolUsuario ?? _contextAccessor.ObtenerRolUsuarioActual();
        var hwid = evento.MachineHwid ?? _contextAccessor.ObtenerMachineHwid();
        var origen = evento.OrigenTransaccion ?? _contextAccessor.ObtenerOrigenTransaccion();
        // When the caller gives no severity, it is derived from the action type.
        var severidad = evento.Severidad ?? DerivarSeveridad(evento.TipoAccion);

        var log = new BitacoraAuditoria
        {
            IdEmpresa = idEmpresa,
            FechaHoraUtc = HashChainHelper.NormalizarFechaUtc(DateTime.UtcNow),
            IdUsuario = idUsuario,
            NombreUsuario = nombreUsuario,
            RolUsuario = rolUsuario,
            MachineHwid = hwid,
            OrigenTransaccion = origen,
            ModuloOrigen = evento.ModuloOrigen,
            TipoAccion = evento.TipoAccion,
            NivelSeveridad = severidad,
            EntidadAfectada = evento.EntidadAfectada,
            ClavePrimariaEntidad = evento.ClavePrimariaEntidad,
            ValoresAnterioresJson = evento.ValoresAnterioresJson,
            ValoresNuevosJson = evento.ValoresNuevosJson,
            MotivoJustificacion = evento.MotivoJustificacion,
            MetadatosAdicionalesJson = evento.MetadatosAdicionalesJson
        };

        // IdLog, HashPrevio and HashActual are left unset here. The DTO is built from the entity
        // the repository returns, not from log.
        var persistedLog = await _repository.InsertarLogAsync(log, cancellationToken);
        return MapToDto(persistedLog);
    }

    public Task<PagedResult<AuditLogDto>> ConsultarBitacoraAsync(ConsultaAuditoriaFilter filter, CancellationToken cancellationToken = default)
    {
        return _repository.ConsultarPaginadoAsync(filter, cancellationToken);
    }

    public Task<IReadOnlyList<AuditLogDto>> ObtenerHistorialEntidadAsync(string entidadAfectada, string clavePrimariaEntidad, Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        return _repository.ObtenerHistorialEntidadAsync(entidadAfectada, clavePrimariaEntidad, idEmpresa, cancellationToken);
    }

    public async Task<ResultadoVerificacionCadena> VerificarIntegridadCadenaAsync(Guid? idEmpresa = null, long desdeIdLog = 1, long? hastaIdLog = null, CancellationToken cancellationToken = default)
    {
        // With no upper bound, the maximum id from the repository is used for idEmpresa. A result
        // of 0 means there is nothing to verify, which counts as an intact chain.
        var targetHastaId = hastaIdLog ?? await _repository.ObtenerMaxIdLogAsync(idEmpresa, cancellationToken);
        if (targetHastaId == 0) return new ResultadoVerificacionCadena(true, 0);

        var logs = await _repository.ObtenerSecuenciaLogsAsync(desdeIdLog, targetHastaId, idEmpresa, cancellationToken);
        if (logs.Count == 0) return new ResultadoVerificacionCadena(true, 0);

        // The first record's own HashPrevio is the anchor, so only the links inside the range are
        // checked. Example with logs 5, 6 and 7: log 5 is checked with its stored HashPrevio, log
        // 6 with log 5's HashActual, and log 7 with log 6's HashActual.
        var expectedPreviousHash = logs[0].HashPrevio;
        foreach (var log in logs)
        {
            if (!HashChainHelper.ValidarRegistro(log, expectedPreviousHash, null))
            {
                // Verification stops at the first mismatch. The count reported is the number of
                // logs fetched, not the number checked before the failure.
                return new ResultadoVerificacionCadena(false, logs.Count, log.IdLog, $"Discrepancia criptográfica en el log #{log.IdLog} ({log.EntidadAfectada}:{log.ClavePrimariaEntidad}). El hash calculado no coincide con la cadena.");
            }
            expectedPreviousHash = log.HashActual;
        }

        return new ResultadoVerificacionCadena(true, logs.Count);
    }

    public Task<ResultadoArchivadoDto> ArchivarLogsAntiguosAsync(SolicitudArchivadoDto solicitud, CancellationToken cancellationToken = default)
    {
        return _repository.ArchivarYPurgarAsync(solicitud, cancellationToken);
    }

    private static NivelSeveridad DerivarSeveridad(TipoAccionAuditoria accion)
    {
        // Failed logins, breaches and privilege elevation are Critical. Delete, void,
        // reclassification and export are Warning. Every other action is Info.
        return accion switch
        {
            TipoAccionAuditoria.LoginFailed or TipoAccionAuditoria.SecurityBreach or TipoAccionAuditoria.PrivilegeElevation => NivelSeveridad.Critical,
            TipoAccionAuditoria.Delete or TipoAccionAuditoria.Anular or TipoAccionAuditoria.Reclasificacion or TipoAccionAuditoria.ExportData => NivelSeveridad.Warning,
            _ => NivelSeveridad.Info
        };
    }

    /// <summary>
    /// Fields are passed by position, so their order must match the AuditLogDto constructor.
    /// </summary>
    private static AuditLogDto MapToDto(BitacoraAuditoria log) => new(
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
