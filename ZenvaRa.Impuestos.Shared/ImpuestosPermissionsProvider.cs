/*
 * Declares the permission codes of the tax module and describes them to the role-based access
 * system through IModuloPermisosProvider, under the module code IMPUESTOS. Each constant follows
 * the pattern Impuestos.<subarea>.<action>. ObtenerPermisos pairs every constant with the module
 * code, a subarea label, a Spanish description, a boolean flag and the Administracion area.
 * AddImpuestos registers the class as a singleton, so one instance is shared by all callers.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Impuestos.Shared;

/// <summary>
/// Proveedor de permisos JIT del módulo "Impuestos" (Área Operativa/Funcional).
/// </summary>
public class ImpuestosPermissionsProvider : IModuloPermisosProvider
{
    // Subáreas Operativas / Tributarias / Fiscales
    public const string Tasas_Ver            = "Impuestos.Tasas.Ver";
    public const string Tasas_Crear          = "Impuestos.Tasas.Crear";
    public const string Tasas_Editar         = "Impuestos.Tasas.Editar";
    public const string Tasas_Eliminar       = "Impuestos.Tasas.Eliminar";

    /// <summary>
    /// Régimen has only view and edit codes, with no create or delete.
    /// </summary>
    public const string Regimen_Ver          = "Impuestos.Regimen.Ver";
    public const string Regimen_Editar       = "Impuestos.Regimen.Editar";

    public const string Retenciones_Ver      = "Impuestos.Retenciones.Ver";
    public const string Retenciones_Registrar = "Impuestos.Retenciones.Registrar";
    public const string Retenciones_Anular   = "Impuestos.Retenciones.Anular";

    /// <summary>
    /// Libros has no write action; its codes cover only viewing and exporting.
    /// </summary>
    public const string Libros_Ver           = "Impuestos.Libros.Ver";
    public const string Libros_Exportar      = "Impuestos.Libros.Exportar";

    /// <summary>
    /// The module and each permission below are filed under Administracion.
    /// </summary>
    public AreaModulo Area => AreaModulo.Administracion;

    /// <summary>
    /// Every definition takes CodigoModulo as its second argument, so changing this value changes
    /// the module code of all eleven permissions.
    /// </summary>
    public string CodigoModulo => "IMPUESTOS";

    public string NombreModulo => "Impuestos & Gestión Fiscal";

    public string IconoModulo => "Receipt";

    public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
    {
        // A new list is built on each call. The boolean fifth argument is true only for
        // Regimen_Editar, Retenciones_Anular and Libros_Exportar. The subarea labels group the
        // eleven definitions as four for tasas, two for régimen, three for retenciones and two for
        // libros.
        return
        [
            new(Tasas_Ver, CodigoModulo, "Tasas Impositivas", "Ver catálogo de alícuotas e impuestos (IVA, etc.)", false, AreaModulo.Administracion),
            new(Tasas_Crear, CodigoModulo, "Tasas Impositivas", "Crear nuevas tasas y alícuotas impositivas", false, AreaModulo.Administracion),
            new(Tasas_Editar, CodigoModulo, "Tasas Impositivas", "Modificar tasas y porcentajes fiscales", false, AreaModulo.Administracion),
            new(Tasas_Eliminar, CodigoModulo, "Tasas Impositivas", "Eliminar o desactivar tasas impositivas", false, AreaModulo.Administracion),

            new(Regimen_Ver, CodigoModulo, "Régimen Fiscal", "Consultar configuración del régimen tributario", false, AreaModulo.Administracion),
            new(Regimen_Editar, CodigoModulo, "Régimen Fiscal", "Modificar perfil y parámetros de régimen fiscal", true, AreaModulo.Administracion),

            new(Retenciones_Ver, CodigoModulo, "Retenciones Fiscales", "Consultar comprobantes de retención fiscal (ISLR, IVA)", false, AreaModulo.Administracion),
            new(Retenciones_Registrar, CodigoModulo, "Retenciones Fiscales", "Emitir y registrar retenciones impositivas", false, AreaModulo.Administracion),
            new(Retenciones_Anular, CodigoModulo, "Retenciones Fiscales", "Anular comprobantes de retención fiscal emitidos", true, AreaModulo.Administracion),

            new(Libros_Ver, CodigoModulo, "Libros Fiscales", "Consultar libro de compras y libro de ventas fiscales", false, AreaModulo.Administracion),
            new(Libros_Exportar, CodigoModulo, "Libros Fiscales", "Exportar libros tributarios oficiales (Excel/PDF/TXT)", true, AreaModulo.Administracion)
        ];
    }
}
