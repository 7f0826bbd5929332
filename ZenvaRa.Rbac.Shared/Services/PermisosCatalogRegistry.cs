using ZenvaRa.Rbac.Shared.Ports;

namespace ZenvaRa.Rbac.Shared.Services;

/// <summary>
/// Registro singleton que obtiene los permisos de todos los módulos registrados.
/// Si dos proveedores definen el mismo código, prevalece el primero registrado.
/// Las definiciones con el área por defecto (Pos) toman el área de su proveedor.
/// Requiere que los providers se registren ANTES de construir el contenedor.
/// </summary>
public class PermisosCatalogRegistry : IPermisosCatalogRegistry
{
    private readonly List<IModuloPermisosProvider> _modulos;
    private readonly List<ModuloPermisoDefinition> _catalogo;
    private readonly HashSet<string> _modulosSet;

    public PermisosCatalogRegistry(IEnumerable<IModuloPermisosProvider> providers)
    {
        _modulos = providers?.ToList() ?? new List<IModuloPermisosProvider>();

        var porCodigo = new Dictionary<string, ModuloPermisoDefinition>(StringComparer.OrdinalIgnoreCase);
        foreach (var provider in _modulos)
        {
            var defs = provider.ObtenerPermisos();
            // A provider returning null adds no permissions.
            if (defs is null) continue;

            foreach (var d in defs)
            {
                // Codes match ignoring case, and the first provider in registration order wins, so
                // later duplicates are dropped.
                if (porCodigo.ContainsKey(d.Codigo)) continue;

                // For example, a Pos definition from a provider in another area takes that area.
                var def = d.Area == AreaModulo.Pos && provider.Area != AreaModulo.Pos
                    ? d with { Area = provider.Area }
                    : d;

                porCodigo[d.Codigo] = def;
            }
        }

        _catalogo = porCodigo.Values.ToList();
        _modulosSet = new HashSet<string>(
            _modulos.Select(m => m.CodigoModulo),
            StringComparer.OrdinalIgnoreCase);
    }

    public IReadOnlyList<ModuloPermisoDefinition> ObtenerCatalogoCompleto() => _catalogo;

    public IReadOnlyList<IModuloPermisosProvider> ObtenerModulos() => _modulos;

    /// <summary>
    /// Null or blank input gives false, and the input is trimmed before the case-insensitive
    /// lookup.
    /// </summary>
    public bool ModuloExiste(string codigoModulo) =>
        !string.IsNullOrWhiteSpace(codigoModulo) &&
        _modulosSet.Contains(codigoModulo.Trim());
}
