using ZenvaRa.Auditoria.Shared.Enums;

namespace ZenvaRa.Auditoria.Shared.Entities;

/// <summary>
/// Entidad principal de la bitácora inmutable forense con cadena criptográfica SHA-256.
/// Almacena el rastro completo de quién, cuándo, desde dónde y qué cambió (JSON auditado).
/// </summary>
public class BitacoraAuditoria
{
    /// <summary>
    /// Clave primaria del registro en la bitácora (BIGINT IDENTITY).
    /// </summary>
    public long IdLog { get; set; }

    /// <summary>
    /// ID de empresa aislada (multi-tenant). Null si es auditoría de sistema global o megaadmin.
    /// </summary>
    public Guid? IdEmpresa { get; set; }

    /// <summary>
    /// Fecha y hora exacta de ejecución del evento (en UTC).
    /// </summary>
    public DateTime FechaHoraUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Identificador del usuario que ejecutó la transacción (extraído de JWT/Target).
    /// </summary>
    public string IdUsuario { get; set; } = string.Empty;

    /// <summary>
    /// Nombre completo o display del usuario al momento del log (desnormalizado para reportes forenses).
    /// </summary>
    public string NombreUsuario { get; set; } = string.Empty;

    /// <summary>
    /// Rol RBAC principal del usuario durante el evento.
    /// </summary>
    public string RolUsuario { get; set; } = string.Empty;

    /// <summary>
    /// Firma criptográfica del hardware (MachineHwidShared) desde donde se origina la petición.
    /// </summary>
    public string MachineHwid { get; set; } = string.Empty;

    /// <summary>
    /// Origen de ejecución de la transacción.
    /// </summary>
    public OrigenTransaccion OrigenTransaccion { get; set; }

    /// <summary>
    /// Módulo de negocio donde ocurrió el evento (p.ej. 'InventarioAgricola', 'VentasComerciales', 'ContabilidadNIIF', 'Seguridad').
    /// </summary>
    public string ModuloOrigen { get; set; } = string.Empty;

    /// <summary>
    /// Tipo de operación realizada sobre la entidad.
    /// </summary>
    public TipoAccionAuditoria TipoAccion { get; set; }

    /// <summary>
    /// Nivel de severidad forense del evento.
    /// </summary>
    public NivelSeveridad NivelSeveridad { get; set; }

    /// <summary>
    /// Nombre de la tabla o entidad del dominio afectada.
    /// </summary>
    public string EntidadAfectada { get; set; } = string.Empty;

    /// <summary>
    /// Valor serializado en formato de cadena de la clave primaria (o claves compuestas) de la entidad afectada.
    /// </summary>
    public string ClavePrimariaEntidad { get; set; } = string.Empty;

    /// <summary>
    /// Representación en JSON del estado de la entidad antes de la mutación (solo aplica para Update, Delete, Approve, Anular).
    /// </summary>
    public string? ValoresAnterioresJson { get; set; }

    /// <summary>
    /// Representación en JSON del estado de la entidad después de la mutación (solo aplica para Create, Update, Approve).
    /// </summary>
    public string? ValoresNuevosJson { get; set; }

    /// <summary>
    /// Motivo de negocio, justificación operativa o IP externa de origen.
    /// </summary>
    public string? MotivoJustificacion { get; set; }

    /// <summary>
    /// Metadatos contextuales adicionales en formato JSON (p.ej. {"IP": "192.168.1.15", "Api": "InventarioController", "ReferenceId": "REQ-2026-088"}).
    /// </summary>
    public string? MetadatosAdicionalesJson { get; set; }

    /// <summary>
    /// Hash SHA-256 inmediatamente anterior al registro actual (Max(IdLog)), garantizando encadenamiento criptográfico.
    /// </summary>
    public string HashPrevio { get; set; } = string.Empty;

    /// <summary>
    /// Hash SHA-256 calculado para este registro: SHA256(IdLog + EntidadAfectada + ClavePrimariaEntidad + FechaHoraUtc + JsonNuevo + HashPrevio).
    /// </summary>
    public string HashActual { get; set; } = string.Empty;

    /// <summary>
    /// Firma HMAC o nonce de error-checking ligado a MachineHwid (Opcional, reservado para v3+).
    /// </summary>
    public string? FirmaHwid { get; set; }
}
