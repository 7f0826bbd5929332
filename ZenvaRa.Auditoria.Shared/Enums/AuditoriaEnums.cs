namespace ZenvaRa.Auditoria.Shared.Enums;

/// <summary>
/// Tipos de operación o movimiento registrados en la bitácora.
/// </summary>
public enum TipoAccionAuditoria
{
    /// <summary>Inserción de registro</summary>
    Insert = 0,

    /// <summary>Actualización de registro existente</summary>
    Update,

    /// <summary>Eliminación física (auditada sin recuperar)</summary>
    Delete,

    /// <summary>Anulación lógica de registro (Soft Delete)</summary>
    Anular,

    /// <summary>Ejecución de proceso de reclasificación</summary>
    Reclasificacion,

    /// <summary>Inicio de sesión exitoso</summary>
    Login,

    /// <summary>Intento de inicio de sesión fallido</summary>
    LoginFailed,

    /// <summary>Evento de seguridad sospechoso o denegación de tenant</summary>
    SecurityBreach,

    /// <summary>Cambio de roles o privilegios RBAC</summary>
    PrivilegeElevation,

    /// <summary>Exportación de datos empresariales</summary>
    ExportData,

    /// <summary>Anclaje de archivado y purga de logs</summary>
    ArchiveAnchor
}

/// <summary>
/// Nivel de severidad de los eventos auditados para análisis de seguridad.
/// </summary>
public enum NivelSeveridad
{
    /// <summary>Información transaccional de negocio estándar</summary>
    Info = 0,

    /// <summary>Modificación de datos o reclasificación masiva</summary>
    Warning,

    /// <summary>Violación de seguridad, eliminación o cambio de privilegios</summary>
    Critical
}

/// <summary>
/// Origen del cliente o plataforma de la transacción auditada.
/// </summary>
public enum OrigenTransaccion
{
    /// <summary>
    /// Numeric values start at 0 and follow declaration order. New members belong at the end,
    /// because reordering renumbers any value stored as a number.
    /// </summary>
    Web = 0,
    DesktopWin,
    DesktopLinux,
    ApiHttp,
    /// <summary>
    /// JobAutomatico marks actions started without an interactive client, as opposed to web,
    /// desktop or API callers.
    /// </summary>
    JobAutomatico
}
