/*
 * Defines the permission keys of the fixed-assets module as public string constants and publishes
 * them, with the module's area, code, name and icon, through the IModuloPermisosProvider port.
 * ObtenerPermisos turns each constant into a definition tagged with CodigoModulo, a group label
 * and a description, so the constants and the list must stay in step.
 */
using System.Collections.Generic;
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.ActivosFijos.Shared;

public class ActivosFijosPermissionsProvider : IModuloPermisosProvider
{
    /// <summary>
    /// Callers can test rights against these constants; editing a value also changes the key
    /// carried by the matching definition.
    /// </summary>
    public const string Activos_Ver        = "ActivosFijos.Activos.Ver";
    public const string Activos_Crear      = "ActivosFijos.Activos.Crear";
    public const string Activos_Editar     = "ActivosFijos.Activos.Editar";
    public const string Activos_Baja       = "ActivosFijos.Activos.Baja";
    
    /// <summary>
    /// Depreciation rights form the second group, labelled Depreciaciones in ObtenerPermisos.
    /// </summary>
    public const string Depreciaciones_Ver = "ActivosFijos.Depreciaciones.Ver";
    public const string Depreciaciones_Calcular = "ActivosFijos.Depreciaciones.Calcular";
    public const string Depreciaciones_Reversar = "ActivosFijos.Depreciaciones.Reversar";

    public AreaModulo Area => AreaModulo.Administracion;
    /// <summary>
    /// Every definition in ObtenerPermisos takes this code as its module, so changing it moves all
    /// seven rights at once.
    /// </summary>
    public string CodigoModulo => "ACTIVOS_FIJOS";
    public string NombreModulo => "Activos Fijos & Depreciaciones";
    public string IconoModulo => "Apartment";

    /// <summary>
    /// Builds a new list on each call; the third argument groups rights, and only Baja and Reversar
    /// pass EsEspecial true.
    /// </summary>
    public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
    {
        return new List<ModuloPermisoDefinition>
        {
            // Acceso Base & Gestión de Bienes
            new(Activos_Ver, CodigoModulo, "Bienes & Activos", "Consultar el inventario de bienes de uso y activos fijos", false),
            new(Activos_Crear, CodigoModulo, "Bienes & Activos", "Registrar altas e incorporar nuevos activos fijos", false),
            new(Activos_Editar, CodigoModulo, "Bienes & Activos", "Modificar datos y ubicación de activos fijos", false),
            new(Activos_Baja, CodigoModulo, "Bienes & Activos", "Dar de baja o registrar venta/descarte de activos fijos", EsEspecial: true),
            
            // Depreciaciones
            new(Depreciaciones_Ver, CodigoModulo, "Depreciaciones", "Ver historial y cronogramas de depreciación acumulada", false),
            new(Depreciaciones_Calcular, CodigoModulo, "Depreciaciones", "Ejecutar corrida mensual de depreciación en lote", false),
            new(Depreciaciones_Reversar, CodigoModulo, "Depreciaciones", "Reversar corridas de depreciación previamente procesadas", EsEspecial: true)
        };
    }
}
