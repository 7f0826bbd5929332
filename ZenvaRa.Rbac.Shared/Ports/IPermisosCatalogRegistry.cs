/*
 * Port that exposes the full permission catalog and the module providers, and checks whether a
 * module code exists.
 */
namespace ZenvaRa.Rbac.Shared.Ports;

public interface IPermisosCatalogRegistry
{
    IReadOnlyList<ModuloPermisoDefinition> ObtenerCatalogoCompleto();
    IReadOnlyList<IModuloPermisosProvider> ObtenerModulos();
    bool ModuloExiste(string codigoModulo);
}
