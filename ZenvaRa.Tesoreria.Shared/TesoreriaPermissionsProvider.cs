/*
 * Declares the treasury module's permission codes and describes them to the RBAC layer as one
 * module with ten permissions in three groups: accounts, treasury movements and bank
 * reconciliation. The string constants let other code refer to these codes without retyping them.
 */
using System.Collections.Generic;
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Tesoreria.Shared;

public class TesoreriaPermissionsProvider : IModuloPermisosProvider
{
    /// <summary>
    /// Codes follow the pattern module, resource, action, and each constant's value is the code
    /// stored in its definition.
    /// </summary>
    public const string Cuentas_Ver = "Tesoreria.Cuentas.Ver";
    public const string Cuentas_Crear = "Tesoreria.Cuentas.Crear";
    public const string Cuentas_Editar = "Tesoreria.Cuentas.Editar";
    public const string Cuentas_Eliminar = "Tesoreria.Cuentas.Eliminar";

    public const string Movimientos_Ver = "Tesoreria.Movimientos.Ver";
    public const string Movimientos_Registrar = "Tesoreria.Movimientos.Registrar";
    public const string Movimientos_Anular = "Tesoreria.Movimientos.Anular";

    public const string Conciliacion_Ver = "Tesoreria.Conciliacion.Ver";
    public const string Conciliacion_Ejecutar = "Tesoreria.Conciliacion.Ejecutar";
    public const string Conciliacion_Reversar = "Tesoreria.Conciliacion.Reversar";

    /// <summary>
    /// These module properties identify the module under the Administracion area, and CodigoModulo
    /// is also repeated as the module code in every definition.
    /// </summary>
    public AreaModulo Area => AreaModulo.Administracion;
    public string CodigoModulo => "TESORERIA";
    public string NombreModulo => "Tesorería & Conciliación Bancaria";
    public string IconoModulo => "AccountBalance";

    public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
    {
        // Each call builds a new list, with the group name as the third argument and the
        // description as the fourth.
        return new List<ModuloPermisoDefinition>
        {
            // Cuentas
            new(Cuentas_Ver, CodigoModulo, "Cuentas Bancarias", "Consultar cuentas bancarias y billeteras de la empresa"),
            new(Cuentas_Crear, CodigoModulo, "Cuentas Bancarias", "Registrar nuevas cuentas bancarias"),
            new(Cuentas_Editar, CodigoModulo, "Cuentas Bancarias", "Modificar datos y números de cuentas bancarias"),
            new(Cuentas_Eliminar, CodigoModulo, "Cuentas Bancarias", "Eliminar o dar de baja cuentas bancarias"),

            // Movimientos de Tesorería
            new(Movimientos_Ver, CodigoModulo, "Movimientos de Tesorería", "Ver flujo y transferencias entre cuentas"),
            new(Movimientos_Registrar, CodigoModulo, "Movimientos de Tesorería", "Registrar transferencias y movimientos de fondos"),
            new(Movimientos_Anular, CodigoModulo, "Movimientos de Tesorería", "Anular movimientos y transferencias de tesorería", EsEspecial: true),

            // Conciliación Bancaria
            new(Conciliacion_Ver, CodigoModulo, "Conciliación Bancaria", "Consultar historial de conciliaciones bancarias"),
            new(Conciliacion_Ejecutar, CodigoModulo, "Conciliación Bancaria", "Cargar extractos y ejecutar conciliación de partidas"),
            new(Conciliacion_Reversar, CodigoModulo, "Conciliación Bancaria", "Reversar o desconciliar períodos bancarios", EsEspecial: true)
        };
    }
}
