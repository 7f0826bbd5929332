/*
 * Declares the payroll module's permission keys and publishes them, together with the module's
 * code, display name, icon and area, through the module permissions provider interface. Each key
 * is a constant string shaped as module, group and action, so other code can check permissions
 * against the constant rather than retyping the text. ObtenerPermisos wraps every constant in a
 * definition that pairs it with the module code, a group label and a description. The class keeps
 * no state, which suits its single-instance registration.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Nomina.Shared;

/// <summary>
/// Fourteen keys in six groups; every group has a key ending in Ver for reading, and Empleados has
/// three write keys while each other group has one.
/// </summary>
public class NominaPermissionsProvider : IModuloPermisosProvider
{
    // 1. Empleados & Contratos
    public const string Empleados_Ver = "Nomina.Empleados.Ver";
    public const string Empleados_Crear = "Nomina.Empleados.Crear";
    public const string Empleados_Editar = "Nomina.Empleados.Editar";
    public const string Empleados_Desactivar = "Nomina.Empleados.Desactivar";

    // 2. Períodos de Pago
    public const string Periodos_Ver = "Nomina.Periodos.Ver";
    /// <summary>
    /// Gestionar is the only write key for periods, so it covers opening, closing and authorising
    /// alike.
    /// </summary>
    public const string Periodos_Gestionar = "Nomina.Periodos.Gestionar";

    // 3. Recibos & Dispersión
    public const string Recibos_Ver = "Nomina.Recibos.Ver";
    public const string Recibos_Generar = "Nomina.Recibos.Generar";

    // 4. Novedades & Horas Extras
    public const string Novedades_Ver = "Nomina.Novedades.Ver";
    public const string Novedades_Registrar = "Nomina.Novedades.Registrar";

    // 5. Liquidaciones & Finiquitos
    public const string Liquidaciones_Ver = "Nomina.Liquidaciones.Ver";
    public const string Liquidaciones_Calcular = "Nomina.Liquidaciones.Calcular";

    // 6. Seguridad Social & Retenciones
    public const string SeguridadSocial_Ver = "Nomina.SeguridadSocial.Ver";
    public const string SeguridadSocial_Generar = "Nomina.SeguridadSocial.Generar";

    /// <summary>
    /// The definitions below pass AreaModulo.Administracion literally rather than reading this
    /// property, so changing the area here alone would leave the entries in the old area.
    /// </summary>
    public AreaModulo Area => AreaModulo.Administracion;
    /// <summary>
    /// CodigoModulo is read by every entry in ObtenerPermisos, so changing it here changes the
    /// module code of all fourteen definitions at once.
    /// </summary>
    public string CodigoModulo => "NOMINA";
    public string NombreModulo => "Nómina & Recursos Humanos";
    public string IconoModulo => "Badge";

    /// <summary>
    /// Returns a new list on every call. The boolean argument is true only for deactivating
    /// employees, mass payslip runs and severance calculation. Every entry is filed under the
    /// Administracion area, the same area the module itself reports.
    /// </summary>
    public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
    {
        // Group labels are display text and need not match the key segments, for example the
        // Recibos keys are listed under "Recibos & Pagos" and the SeguridadSocial keys under
        // "Seguridad Social & Aportes".
        return new List<ModuloPermisoDefinition>
        {
            // Empleados
            new(Empleados_Ver, CodigoModulo, "Empleados", "Consultar legajos y directorio de empleados", false, AreaModulo.Administracion),
            new(Empleados_Crear, CodigoModulo, "Empleados", "Registrar altas y contratos de nuevos empleados", false, AreaModulo.Administracion),
            new(Empleados_Editar, CodigoModulo, "Empleados", "Modificar salarios, cargos y datos de colaboradores", false, AreaModulo.Administracion),
            new(Empleados_Desactivar, CodigoModulo, "Empleados", "Dar de baja o suspender empleados", true, AreaModulo.Administracion),

            // Períodos
            new(Periodos_Ver, CodigoModulo, "Periodos", "Consultar calendario de nóminas semanales/quincenales/mensuales", false, AreaModulo.Administracion),
            new(Periodos_Gestionar, CodigoModulo, "Periodos", "Abrir, cerrar y autorizar periodos de nómina", false, AreaModulo.Administracion),

            // Recibos
            new(Recibos_Ver, CodigoModulo, "Recibos & Pagos", "Consultar recibos de pago y volantes de sueldos", false, AreaModulo.Administracion),
            new(Recibos_Generar, CodigoModulo, "Recibos & Pagos", "Procesar corrida masiva de recibos y dispersión de sueldos", true, AreaModulo.Administracion),

            // Novedades
            new(Novedades_Ver, CodigoModulo, "Novedades & Horas Extras", "Ver horas extras, bonos, faltas y deducciones", false, AreaModulo.Administracion),
            new(Novedades_Registrar, CodigoModulo, "Novedades & Horas Extras", "Cargar novedades y horas extras del periodo", false, AreaModulo.Administracion),

            // Liquidaciones
            new(Liquidaciones_Ver, CodigoModulo, "Liquidaciones & Finiquitos", "Consultar finiquitos y liquidaciones definitivas", false, AreaModulo.Administracion),
            new(Liquidaciones_Calcular, CodigoModulo, "Liquidaciones & Finiquitos", "Calcular y liquidar cesantías, primas y vacaciones", true, AreaModulo.Administracion),

            // Seguridad Social
            new(SeguridadSocial_Ver, CodigoModulo, "Seguridad Social & Aportes", "Ver planillas y reportes de seguridad social", false, AreaModulo.Administracion),
            new(SeguridadSocial_Generar, CodigoModulo, "Seguridad Social & Aportes", "Generar entero de retenciones y aportes patronales", false, AreaModulo.Administracion)
        };
    }
}
