using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Nomina.Shared.Services;
using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Nomina.Shared;

/// <summary>
/// Registro de inyección de dependencias del módulo de Nómina & Recursos Humanos.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Registra los servicios scoped del motor de nómina y los modulos RBAC de lectura.
    /// </summary>
    public static IServiceCollection AddNomina(this IServiceCollection services)
    {
        // The payroll services are scoped. Their finance and currency constructor parameters
        // default to null, so these registrations still resolve when those modules are not
        // registered.
        services.AddScoped<INominaService, NominaService>();
        services.AddScoped<ILiquidacionesService, LiquidacionesService>();
        services.AddScoped<IEnteroRetencionesService, EnteroRetencionesService>();
        // The provider is a singleton because it holds no state. Its codes are constants, and
        // ObtenerPermisos builds its list from them on every call.
        services.AddSingleton<IModuloPermisosProvider, NominaPermissionsProvider>();
        return services;
    }
}

/// <summary>
/// Proveedor de permisos RBAC del modulo de Nómina & Recursos Humanos
/// (2026-05-23). Publica los permisos del area administrativa para que
/// el panel de roles del Administrador muestre un bloque dedicado con
/// los ticks para asignar o quitar cada permiso a los roles.
/// </summary>
public class NominaPermissionsProvider : IModuloPermisosProvider
{
    // — Empleados (Legajos)
    public const string Empleados_Ver       = "Nomina.Empleados.Ver";
    /// <summary>
    /// Each string value is the identifier published for the permission. Changing a value changes
    /// the code, while the constant name stays the same.
    /// </summary>
    public const string Empleados_Crear     = "Nomina.Empleados.Crear";
    public const string Empleados_Editar    = "Nomina.Empleados.Editar";
    public const string Empleados_Desactivar = "Nomina.Empleados.Desactivar";

    // — Periodos
    public const string Periodos_Ver        = "Nomina.Periodos.Ver";
    public const string Periodos_Gestionar = "Nomina.Periodos.Gestionar";

    // — Recibos & Pagos
    public const string Recibos_Ver        = "Nomina.Recibos.Ver";
    public const string Recibos_Generar    = "Nomina.Recibos.Generar";

    // — Novedades & Horas Extras
    public const string Novedades_Ver      = "Nomina.Novedades.Ver";
    public const string Novedades_Registrar = "Nomina.Novedades.Registrar";

    // — Liquidaciones & Finiquitos
    public const string Liquidaciones_Ver        = "Nomina.Liquidaciones.Ver";
    public const string Liquidaciones_Calcular  = "Nomina.Liquidaciones.Calcular";

    // — Seguridad Social & Aportes
    public const string SeguridadSocial_Ver       = "Nomina.SeguridadSocial.Ver";
    public const string SeguridadSocial_Generar   = "Nomina.SeguridadSocial.Generar";

    /// <summary>
    /// The module is marked Ambas, but every permission below is published for
    /// AreaModulo.Administrativo.
    /// </summary>
    public AreaModulo Area => AreaModulo.Ambas;
    /// <summary>
    /// Every permission definition receives this value as its module code, so changing it moves all
    /// of them under a different module.
    /// </summary>
    public string CodigoModulo => "NOMINA";
    public string NombreModulo => "Nómina & Recursos Humanos";
    public string IconoModulo => "Badge";

    /// <summary>
    /// A new list is built on each call. Codes follow the Nomina.&lt;Group&gt;.&lt;Action&gt;
    /// pattern. The fifth argument is true only for Empleados_Desactivar, Recibos_Generar and
    /// Liquidaciones_Calcular.
    /// </summary>
    public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos() =>
    [
        // — Empleados (Legajos)
        new(Empleados_Ver,        CodigoModulo, "Empleados", "Consultar legajos y directorio de empleados", false, AreaModulo.Administrativo),
        new(Empleados_Crear,      CodigoModulo, "Empleados", "Registrar altas y contratos de nuevos empleados", false, AreaModulo.Administrativo),
        new(Empleados_Editar,     CodigoModulo, "Empleados", "Modificar salarios, cargos y datos de colaboradores", false, AreaModulo.Administrativo),
        new(Empleados_Desactivar,  CodigoModulo, "Empleados", "Dar de baja o suspender empleados", true, AreaModulo.Administrativo),

        // — Periodos
        new(Periodos_Ver,          CodigoModulo, "Periodos", "Consultar calendario de nóminas semanales/quincenales/mensuales", false, AreaModulo.Administrativo),
        new(Periodos_Gestionar,    CodigoModulo, "Periodos", "Abrir, cerrar y autorizar periodos de nómina", false, AreaModulo.Administrativo),

        // — Recibos & Pagos
        new(Recibos_Ver,           CodigoModulo, "Recibos & Pagos", "Consultar recibos de pago y volantes de sueldos", false, AreaModulo.Administrativo),
        new(Recibos_Generar,       CodigoModulo, "Recibos & Pagos", "Procesar corrida masiva de recibos y dispersión de sueldos", true, AreaModulo.Administrativo),

        // — Novedades & Horas Extras
        new(Novedades_Ver,         CodigoModulo, "Novedades & Horas Extras", "Ver horas extras, bonos, faltas y deducciones", false, AreaModulo.Administrativo),
        new(Novedades_Registrar,   CodigoModulo, "Novedades & Horas Extras", "Cargar novedades y horas extras del periodo", false, AreaModulo.Administrativo),

        // — Liquidaciones & Finiquitos
        new(Liquidaciones_Ver,     CodigoModulo, "Liquidaciones & Finiquitos", "Consultar finiquitos y liquidaciones definitivas", false, AreaModulo.Administrativo),
        new(Liquidaciones_Calcular, CodigoModulo, "Liquidaciones & Finiquitos", "Calcular y liquidar cesantías, primas y vacaciones", true, AreaModulo.Administrativo),

        // — Seguridad Social & Aportes
        new(SeguridadSocial_Ver,   CodigoModulo, "Seguridad Social & Aportes", "Ver planillas y reportes de seguridad social", false, AreaModulo.Administrativo),
        new(SeguridadSocial_Generar, CodigoModulo, "Seguridad Social & Aportes", "Generar entero de retenciones y aportes patronales", false, AreaModulo.Administrativo),
    ];
}
