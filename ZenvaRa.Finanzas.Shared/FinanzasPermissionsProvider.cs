/*
 * Declares the permission codes of the Finanzas module as constant strings and publishes them,
 * with display text, through the RBAC module-permissions port. Other code can refer to a
 * permission through these constants instead of retyping its string. ObtenerPermisos pairs each
 * constant with this module's code, a group name and a description.
 */
using System.Collections.Generic;
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Finanzas.Shared;

public class FinanzasPermissionsProvider : IModuloPermisosProvider
{
    /// <summary>
    /// Codes follow the pattern Finanzas.Section.Action, and each is passed once to
    /// ObtenerPermisos, so a new constant is published only if a matching entry is added there.
    /// </summary>
    public const string LibroMayor_Ver = "Finanzas.LibroMayor.Ver";
    public const string LibroMayor_Registrar = "Finanzas.LibroMayor.Registrar";
    public const string LibroMayor_Anular = "Finanzas.LibroMayor.Anular";
    
    public const string EstadosFinancieros_Ver = "Finanzas.EstadosFinancieros.Ver";
    public const string EstadosFinancieros_Exportar = "Finanzas.EstadosFinancieros.Exportar";
    
    public const string Cuentas_Ver = "Finanzas.Cuentas.Ver";
    public const string Cuentas_Gestionar = "Finanzas.Cuentas.Gestionar";

    public const string GastosAdmin_Ver = "Finanzas.GastosAdmin.Ver";
    public const string GastosAdmin_Crear = "Finanzas.GastosAdmin.Crear";
    public const string GastosAdmin_Editar = "Finanzas.GastosAdmin.Editar";
    public const string GastosAdmin_Eliminar = "Finanzas.GastosAdmin.Eliminar";
    public const string CategoriasGasto_Gestionar = "Finanzas.CategoriasGasto.Gestionar";

    /// <summary>
    /// The provider reports Administracion as its area, while every definition returned by
    /// ObtenerPermisos is tagged AreaModulo.Pos.
    /// </summary>
    public AreaModulo Area => AreaModulo.Administracion;
    /// <summary>
    /// CodigoModulo is reused as the second argument of every definition, so changing it moves all
    /// twelve permissions to another module code.
    /// </summary>
    public string CodigoModulo => "FINANZAS";
    public string NombreModulo => "Contabilidad & Finanzas";
    public string IconoModulo => "AccountBalance";

    public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
    {
        // A new list is built on each call and holds twelve definitions in four groups named by
        // the third argument; the boolean argument is true only for LibroMayor_Anular and
        // GastosAdmin_Eliminar.
        return new List<ModuloPermisoDefinition>
        {
            // Libro Mayor & Asientos
            new(LibroMayor_Ver, CodigoModulo, "Libro Diario & Asientos", "Consultar asientos contables y movimientos de partida doble", false, AreaModulo.Pos),
            new(LibroMayor_Registrar, CodigoModulo, "Libro Diario & Asientos", "Crear asientos contables manuales y reclasificaciones", false, AreaModulo.Pos),
            new(LibroMayor_Anular, CodigoModulo, "Libro Diario & Asientos", "Anular o reversar pólizas y asientos contables", true, AreaModulo.Pos),

            // Estados Financieros
            new(EstadosFinancieros_Ver, CodigoModulo, "Estados Financieros", "Visualizar Balance General y Estado de Resultados", false, AreaModulo.Pos),
            new(EstadosFinancieros_Exportar, CodigoModulo, "Estados Financieros", "Exportar reportes contables oficiales a PDF / Excel", false, AreaModulo.Pos),

            // Plan de Cuentas
            new(Cuentas_Ver, CodigoModulo, "Plan de Cuentas", "Consultar el catálogo y plan de cuentas contables", false, AreaModulo.Pos),
            new(Cuentas_Gestionar, CodigoModulo, "Plan de Cuentas", "Crear, editar y estructurar cuentas en el plan contable", false, AreaModulo.Pos),

            // Gastos Administrativos
            new(GastosAdmin_Ver, CodigoModulo, "Gastos Administrativos", "Ver listado y analítica de gastos empresariales y corporativos", false, AreaModulo.Pos),
            new(GastosAdmin_Crear, CodigoModulo, "Gastos Administrativos", "Registrar nuevos gastos administrativos y pagos corporativos", false, AreaModulo.Pos),
            new(GastosAdmin_Editar, CodigoModulo, "Gastos Administrativos", "Modificar gastos administrativos registrados", false, AreaModulo.Pos),
            new(GastosAdmin_Eliminar, CodigoModulo, "Gastos Administrativos", "Eliminar o anular gastos administrativos (Sensible)", true, AreaModulo.Pos),
            new(CategoriasGasto_Gestionar, CodigoModulo, "Gastos Administrativos", "Gestionar catálogo de categorías y clasificadores fijos/variables", false, AreaModulo.Pos)
        };
    }
}
