/*
 * Declares the administration module's permission catalogue: four fixed properties identify the
 * module, and ObtenerPermisos returns its four permission definitions. Each definition takes its
 * Modulo from CodigoModulo, so changing the module code renames it on every entry at once. None of
 * the four entries is marked EsEspecial.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class AdministradorPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.Administracion;
        public string CodigoModulo => "ADMINISTRADOR";
        public string NombreModulo => "Administración & Sistema";
        /// <summary>
        /// IconoModulo holds an icon name as a plain string, and nothing in this class checks it
        /// against any icon set.
        /// </summary>
        public string IconoModulo => "AdminPanelSettings";

        /// <summary>
        /// A new list is built on every call, so callers never share one instance. The entries fall
        /// under two Grupo labels with two entries each. Only identical text ties the members of a
        /// group together.
        /// </summary>
        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Admin.Usuarios.Gestionar",
                    Modulo: CodigoModulo,
                    Grupo: "Seguridad & Accesos",
                    Descripcion: "Crear, editar y administrar usuarios y operadores",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Admin.Roles.Gestionar",
                    Modulo: CodigoModulo,
                    Grupo: "Seguridad & Accesos",
                    Descripcion: "Administrar roles y sus plantillas de permisos",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Admin.Configuracion.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Configuración General",
                    Descripcion: "Ver y modificar configuraciones globales del sistema",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Admin.Monedas.Gestionar",
                    Modulo: CodigoModulo,
                    Grupo: "Configuración General",
                    Descripcion: "Gestionar monedas y tasas de cambio del día",
                    EsEspecial: false,
                    Area: AreaModulo.Pos)
            };
        }
    }
}
