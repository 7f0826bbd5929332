/*
 * Declares the permission codes of the partners module and describes the module to the RBAC
 * orchestrator: its area, code, display name, icon and a fixed set of permission definitions
 * grouped by area.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Socios.Shared;

/// <summary>
/// Provee la lista estáticamente resoluble de permisos del módulo Socios hacia el
/// Orquestador RBAC (IModuloPermisosProvider).
/// </summary>
public class SociosPermissionsProvider : IModuloPermisosProvider
{
    /// <summary>
    /// Codes follow the "Socios.&lt;area&gt;.&lt;action&gt;" shape. As public constants they can be
    /// referenced from other code without creating an instance.
    /// </summary>
    public const string Directorio_Ver         = "Socios.Directorio.Ver";
    public const string Directorio_Crear       = "Socios.Directorio.Crear";
    public const string Directorio_Editar      = "Socios.Directorio.Editar";
    public const string Directorio_Desactivar  = "Socios.Directorio.Desactivar";

    public const string Capital_Ver            = "Socios.Capital.Ver";
    public const string Capital_Aporte         = "Socios.Capital.Aporte";

    public const string Dividendos_Ver         = "Socios.Dividendos.Ver";
    public const string Dividendos_Decretar    = "Socios.Dividendos.Decretar";
    public const string Dividendos_Pagar       = "Socios.Dividendos.Pagar";

    /// <summary>
    /// These properties return fixed values, and CodigoModulo is also stamped into every definition
    /// returned below.
    /// </summary>
    public AreaModulo Area         => AreaModulo.Administracion;
    public string CodigoModulo     => "SOCIOS";
    public string NombreModulo     => "Socios & Accionistas";
    public string IconoModulo      => "People";

    /// <summary>
    /// Builds a new list on each call with nine definitions in three groups. Only deactivating a
    /// partner and decreeing dividends are marked EsEspecial; the other seven leave that argument
    /// unset.
    /// </summary>
    public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
    {
        return new List<ModuloPermisoDefinition>
        {
            // Directorio de Socios
            new(Directorio_Ver, CodigoModulo, "Directorio de Socios", "Consultar nómina y participación de accionistas/socios"),
            new(Directorio_Crear, CodigoModulo, "Directorio de Socios", "Registrar nuevos socios o accionistas"),
            new(Directorio_Editar, CodigoModulo, "Directorio de Socios", "Editar información de contacto y participación social"),
            new(Directorio_Desactivar, CodigoModulo, "Directorio de Socios", "Dar de baja o suspender socios en el registro", EsEspecial: true),

            // Aportes y Capital
            new(Capital_Ver, CodigoModulo, "Aportes & Capital", "Ver historial de aportes de capital social y cuotas"),
            new(Capital_Aporte, CodigoModulo, "Aportes & Capital", "Registrar integración y aportes de capital"),

            // Dividendos
            new(Dividendos_Ver, CodigoModulo, "Dividendos", "Consultar decretos y pagos de dividendos/utilidades"),
            new(Dividendos_Decretar, CodigoModulo, "Dividendos", "Decretar distribución de utilidades o dividendos", EsEspecial: true),
            new(Dividendos_Pagar, CodigoModulo, "Dividendos", "Ejecutar y asentar pagos de dividendos a socios")
        };
    }
}
