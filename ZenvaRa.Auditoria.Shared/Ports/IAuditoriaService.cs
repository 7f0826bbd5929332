using ZenvaRa.Auditoria.Shared.DTOs;
using ZenvaRa.Auditoria.Shared.Entities;
using ZenvaRa.Auditoria.Shared.Enums;

namespace ZenvaRa.Auditoria.Shared.Ports;

/// <summary>
/// Puerto que abstrae la obtención del contexto transaccional actual
/// (Identidad del usuario, IP, empresa seleccionada) sin acoplarse a ASP.NET Core.
/// Esto permite que el Engine sea agnóstico y funcione inyectando el contexto
/// de HTTP web, Desktop Avalonia, tareas programadas o herramientas CLI.
/// </summary>
public interface IAuditoriaContextAccessor
{
    /// <summary>Obtiene el ID de empresa (Tenant) en contexto. Null si es nivel consolidado.</summary>
    Guid? ObtenerIdEmpresaActual();

    /// <summary>Obtiene el identificador único del usuario autenticado.</summary>
    string ObtenerIdUsuarioActual();

    /// <summary>Obtiene el nombre para despliegue del usuario autenticado.</summary>
    string ObtenerNombreUsuarioActual();

    /// <summary>Obtiene el rol RBAC principal del usuario autenticado.</summary>
    string ObtenerRolUsuarioActual();

    /// <summary>Obtiene el HWID de la máquina cliente para firmas hardware-binding.</summary>
    string ObtenerMachineHwid();

    /// <summary>Obtiene el tipo de origen desde donde se inició la acción.</summary>
    OrigenTransaccion ObtenerOrigenTransaccion();
}

/// <summary>
/// Contrato de persistencia inmutable para bitácora de auditoría.
/// El repositorio subyacente (Repository) cumple ISO 27001 A.12.7 (Monitoreo).
/// </summary>
public interface IAuditoriaRepository
{
    /// <summary>
    /// Inserta un registro inmutable en la bitácora con cadena de hash dura.
    /// </summary>
    Task<BitacoraAuditoria> InsertarLogAsync(BitacoraAuditoria log, CancellationToken cancellationToken = default);

    /// <summary>
    /// Obtiene el hash del último registro registrado en la cadena para vincular el siguiente.
    /// Retorna un valor GENESIS si no existen registros previos.
    /// </summary>
    Task<string> ObtenerUltimoHashAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Consulta bitácora de eventos con soporte para múltiples filtros y paginación.
    /// Resuelve consultas en lapsos de tiempo de forma asíncrona sin consumir toda la RAM.
    /// </summary>
    Task<PagedResult<AuditLogDto>> ConsultarPaginadoAsync(ConsultaAuditoriaFilter filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Obtiene la secuencia de logs en un intervalo para verificación de integridad forense.
    /// </summary>
    Task<IReadOnlyList<BitacoraAuditoria>> ObtenerSecuenciaLogsAsync(long desdeIdLog, long hastaIdLog, Guid? idEmpresa = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Obtiene el ID máximo actual registrado en la bitácora de auditoría.
    /// </summary>
    Task<long> ObtenerMaxIdLogAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Obtiene todas las versiones de cambio de un registro específico (ej. trazabilidad por Factura).
    /// </summary>
    Task<IReadOnlyList<AuditLogDto>> ObtenerHistorialEntidadAsync(string entidadAfectada, string clavePrimariaEntidad, Guid? idEmpresa = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Externaliza logs antiguos comprimidos a archivos seguros y purga la tabla
    /// cumpliendo políticas de retención sin degradar rendimiento.
    /// </summary>
    Task<ResultadoArchivadoDto> ArchivarYPurgarAsync(SolicitudArchivadoDto solicitud, CancellationToken cancellationToken = default);
}

/// <summary>
/// Fachada de auditoría para inyección desde módulos externos del Engine.
/// </summary>
public interface IAuditoriaService
{
    /// <summary>
    /// Registra un evento manual en la bitácora auditora.
    /// </summary>
    Task<AuditLogDto> RegistrarEventoAsync(EventoAuditoriaDto evento, CancellationToken cancellationToken = default);

    /// <summary>
    /// Obtiene logs de auditoría paginados aplicando filtros multilogin y TenantId.
    /// </summary>
    Task<PagedResult<AuditLogDto>> ConsultarBitacoraAsync(ConsultaAuditoriaFilter filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Devuelve la línea temporal completa de cambios inmutables de un registro de negocio.
    /// </summary>
    Task<IReadOnlyList<AuditLogDto>> ObtenerHistorialEntidadAsync(string entidadAfectada, string clavePrimariaEntidad, Guid? idEmpresa = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Verifica la cadena criptográfica de hashes para garantizar que NINGÚN
    /// log de auditoría ha sido alterado o eliminado directamente de SQL.
    /// </summary>
    Task<ResultadoVerificacionCadena> VerificarIntegridadCadenaAsync(Guid? idEmpresa = null, long desdeIdLog = 1, long? hastaIdLog = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ejecuta archivado de logs antiguos y purga masiva de la tabla BitacoraAuditoria.
    /// </summary>
    Task<ResultadoArchivadoDto> ArchivarLogsAntiguosAsync(SolicitudArchivadoDto solicitud, CancellationToken cancellationToken = default);
}
