using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Prestamos.Shared;

/// <summary>
/// Define y anuncia los permisos granulares que el módulo de Préstamos/Financiamientos
/// necesita registrar en el catálogo RBAC de la plataforma. Se registra como
/// singleton.
/// </summary>
public class PrestamosPermissionsProvider : IModuloPermisosProvider
{
    /// <summary>
    /// These codes are the keys stored in RBAC role assignments, so renaming one detaches it from
    /// roles already granted.
    /// </summary>
    public const string Creditos_Ver = "Prestamos.Creditos.Ver";
    public const string Creditos_Crear = "Prestamos.Creditos.Crear";
    public const string Creditos_Anular = "Prestamos.Creditos.Anular";
    public const string Creditos_Eliminar = "Prestamos.Creditos.Eliminar";

    public const string Cuotas_Ver = "Prestamos.Cuotas.Ver";
    public const string Cuotas_CobrarPagar = "Prestamos.Cuotas.CobrarPagar";

    /// <summary>
    /// The module is filed under Administracion, yet every permission below declares
    /// AreaModulo.Pos, so the permission area need not match the module area.
    /// </summary>
    public AreaModulo Area => AreaModulo.Administracion;
    /// <summary>
    /// CodigoModulo is repeated in every permission definition, so changing it regroups all six
    /// permissions under a different module.
    /// </summary>
    public string CodigoModulo => "PRESTAMOS";
    public string NombreModulo => "Préstamos & Créditos";
    public string IconoModulo => "Handshake";

    /// <summary>
    /// A new list is built on each call; Anular and Eliminar are flagged EsEspecial because they void
    /// loans or reverse accounting entries.
    /// </summary>
    public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos() => new List<ModuloPermisoDefinition>
    {
        new(Creditos_Ver, CodigoModulo, "Créditos & Pagarés", "Consultar cartera de préstamos otorgados y recibidos", Area: AreaModulo.Pos),
        new(Creditos_Crear, CodigoModulo, "Créditos & Pagarés", "Originación y desembolso de nuevos préstamos", Area: AreaModulo.Pos),
        new(Creditos_Anular, CodigoModulo, "Créditos & Pagarés", "Anular préstamos en curso", EsEspecial: true, Area: AreaModulo.Pos),
        new(Creditos_Eliminar, CodigoModulo, "Créditos & Pagarés", "Eliminar préstamos y revertir asientos contables", EsEspecial: true, Area: AreaModulo.Pos),
        
        new(Cuotas_Ver, CodigoModulo, "Cuotas & Cobranzas", "Ver tablas de amortización y cronogramas de pago", Area: AreaModulo.Pos),
        new(Cuotas_CobrarPagar, CodigoModulo, "Cuotas & Cobranzas", "Registrar cobros de cuotas de clientes o pagos a acreedores", Area: AreaModulo.Pos)
    };
}
