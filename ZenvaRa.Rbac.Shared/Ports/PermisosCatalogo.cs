/*
 * Declares a permission definition record and the contract through which each module publishes its
 * code, name, icon, permissions and area.
 */
namespace ZenvaRa.Rbac.Shared.Ports;

public record ModuloPermisoDefinition(
    string Codigo,
    string Modulo,
    string Grupo,
    string Descripcion,
    bool EsEspecial = false,
    AreaModulo Area = AreaModulo.Pos);

public interface IModuloPermisosProvider
{
    string CodigoModulo { get; }
    string NombreModulo { get; }
    string IconoModulo { get; }
    IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos();
    /// <summary>
    /// Defaults to Pos; the registry gives a definition left at Pos this provider's area when it
    /// differs.
    /// </summary>
    AreaModulo Area => AreaModulo.Pos;
}
