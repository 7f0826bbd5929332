/*
 * Declares the four permission codes of the audit module and returns them as definitions for the
 * central RBAC catalog. Each definition carries the module code and belongs to one of two groups,
 * the event log or forensic integrity. Export and hash-chain validation are the two definitions
 * flagged as special.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Auditoria.Shared;

/// <summary>
/// Define los permisos granulares exportables del módulo de Auditoría & Seguridad Forense
/// para su registro en el catálogo transversal del RBAC centralizado.
/// </summary>
public class AuditoriaPermissionsProvider : IModuloPermisosProvider
{
    public AreaModulo Area => AreaModulo.Administracion;
    public string CodigoModulo => "AUDITORIA";
    public string NombreModulo => "Auditoría & Seguridad Forense";
    public string IconoModulo => "History";

    /// <summary>
    /// Codes follow the Module.Area.Action pattern. ObtenerPermisos reuses these constants, so
    /// renaming one here also changes the code it registers.
    /// </summary>
    public const string Bitacora_Ver = "Auditoria.Bitacora.Ver";
    public const string Bitacora_Exportar = "Auditoria.Bitacora.Exportar";
    public const string Integridad_Ver = "Auditoria.Integridad.Ver";
    public const string Integridad_Validar = "Auditoria.Integridad.Validar";

    public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
    {
        // A new list is built on every call. EsEspecial is true only for export and validation.
        return new List<ModuloPermisoDefinition>
        {
            new(Bitacora_Ver, CodigoModulo, "Bitácora de Eventos", "Consultar la bitácora inmutable de eventos y accesos", EsEspecial: false),
            new(Bitacora_Exportar, CodigoModulo, "Bitácora de Eventos", "Exportar registros de bitácora y auditoría a formatos externos", EsEspecial: true),
            new(Integridad_Ver, CodigoModulo, "Integridad Forense", "Consultar el estado de verificación criptográfica de registros", EsEspecial: false),
            new(Integridad_Validar, CodigoModulo, "Integridad Forense", "Ejecutar validación forense de cadenas hash SHA-256", EsEspecial: true)
        };
    }
}
