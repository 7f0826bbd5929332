using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class AdministradorPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.Sistema;
        public string CodigoModulo => "ADMINISTRADOR";
        public string NombreModulo => "Administración & Sistema";
        public string IconoModulo => "AdminPanelSettings";

        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Admin.Usuarios.Gestionar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Seguridad & Accesos",
                    Descripcion: "Crear, editar y administrar usuarios y operadores",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Admin.Roles.Gestionar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Seguridad & Accesos",
                    Descripcion: "Administrar roles y sus plantillas de permisos",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Admin.Configuracion.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Configuración General",
                    Descripcion: "Ver y modificar configuraciones globales del sistema",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Admin.Monedas.Gestionar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Configuración General",
                    Descripcion: "Gestionar monedas y tasas de cambio del día",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX)
            };
        }
    }
}
