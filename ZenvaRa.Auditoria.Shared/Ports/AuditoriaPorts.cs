using ZenvaRa.Auditoria.Shared.DTOs;
using ZenvaRa.Auditoria.Shared.Enums;

namespace ZenvaRa.Auditoria.Shared.Ports;

/// <summary>
/// Puerto del proveedor de contexto de sesión para auditoría. Resuelve la identidad del usuario actual y HWID de máquina.
/// </summary>
public interface IAuditoriaContextAccessor
{
    /// <summary>
    /// Null means a global or system-level scope with no tenant.
    /// </summary>
    Guid? ObtenerIdEmpresaActual();
    string ObtenerIdUsuarioActual();
    string ObtenerNombreUsuarioActual();
    string ObtenerRolUsuarioActual();
    string ObtenerMachineHwid();
    OrigenTransaccion ObtenerOrigenTransaccion();
}

/// <summary>
/// Puerto de persistencia de auditoría. Maneja la inserción secuencial inmutable con bloqueo serializable o advisory lock.
/// </summary>
public interface IAuditoriaRepository
{
    /// <summary>
    /// Inserta un nuevo log de auditoría con encadenamiento criptográfico.
    /// </summary>
    Task<ZenvaRa.Auditoria.Shared.Entities.BitacoraAuditoria> InsertarLogAsync(ZenvaRa.Auditoria.Shared.Entities.BitacoraAuditoria log, CancellationToken cancellationToken = default);

    /// <summary>
    /// Obtiene el último log insertado globalmente o por empresa para evaluar el hash previo.
    /// </summary>
    Task<ZenvaRa.Auditoria.Shared.Entities.BitacoraAuditoria?> ObtenerUltimoLogAsync(Guid? idEmpresa, CancellationToken cancellationToken = default);

    /// <summary>
    /// Consulta paginada de logs de auditoría con filtros multicriterio.
    /// </summary>
    Task<PagedResult<AuditLogDto>> ConsultarPaginadoAsync(ConsultaAuditoriaFilter filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Recupera la secuencia de hashes para validación forense secuencial.
    /// </summary>
    Task<IReadOnlyList<ZenvaRa.Auditoria.Shared.Entities.BitacoraAuditoria>> ObtenerSecuenciaLogsAsync(long desdeId, long hastaId, Guid? idEmpresa, CancellationToken cancellationToken = default);

    /// <summary>
    /// Obtiene el id máximo global o por empresa.
    /// </summary>
    Task<long> ObtenerMaxIdLogAsync(Guid? idEmpresa, CancellationToken cancellationToken = default);

    /// <summary>
    /// Invoca la función PostgreSQL de archivado transaccional con sellado de depósito y purga de logs fríos.
    /// </summary>
    Task<ResultadoArchivadoDto> ArchivarYPurgarAsync(SolicitudArchivadoDto solicitud, CancellationToken cancellationToken = default);

    /// <summary>
    /// Recupera la trayectoria de auditoría de una entidad específica.
    /// </summary>
    Task<IReadOnlyList<AuditLogDto>> ObtenerHistorialEntidadAsync(string entidadAfectada, string clavePrimariaEntidad, Guid? idEmpresa = null, CancellationToken cancellationToken = default);
}

/// <summary>
/// Puerto del servicio de aplicación de Auditoría & Seguridad Forense.
/// </summary>
public interface IAuditoriaService
{
    /// <summary>
    /// Fields left null in the event are filled from the context accessor; severity is derived from
    /// the action type.
    /// </summary>
    Task<AuditLogDto> RegistrarEventoAsync(EventoAuditoriaDto evento, CancellationToken cancellationToken = default);
    Task<PagedResult<AuditLogDto>> ConsultarBitacoraAsync(ConsultaAuditoriaFilter filter, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AuditLogDto>> ObtenerHistorialEntidadAsync(string entidadAfectada, string clavePrimariaEntidad, Guid? idEmpresa = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// desdeIdLog defaults to 1; a null hastaIdLog means up to the current maximum id for the
    /// scope.
    /// </summary>
    Task<ResultadoVerificacionCadena> VerificarIntegridadCadenaAsync(Guid? idEmpresa = null, long desdeIdLog = 1, long? hastaIdLog = null, CancellationToken cancellationToken = default);
    Task<ResultadoArchivadoDto> ArchivarLogsAntiguosAsync(SolicitudArchivadoDto solicitud, CancellationToken cancellationToken = default);
}
