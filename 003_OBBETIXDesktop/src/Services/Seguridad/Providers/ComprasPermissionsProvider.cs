using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class ComprasPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.OBBETIX;
        public string CodigoModulo => "COMPRAS";
        public string NombreModulo => "Compras & Proveedores";
        public string IconoModulo => "ShoppingCart";

        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Compras.Ordenes.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Órdenes de Compra",
                    Descripcion: "Ver historial y detalle de compras realizadas",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Compras.Ordenes.Crear",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Órdenes de Compra",
                    Descripcion: "Registrar nuevas órdenes de compra y facturas",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Compras.Ordenes.Anular",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Órdenes de Compra",
                    Descripcion: "Anular compras registradas (Sensible)",
                    Sensible: true,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Compras.CostosLanded.Gestionar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Órdenes de Compra",
                    Descripcion: "Gestionar y liquidar costos Landed de importación (Sensible)",
                    Sensible: true,
                    Area: AreaModulo.OBBETIX),          

                new(
                    Codigo: "Compras.Proveedores.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Proveedores",
                    Descripcion: "Ver catálogo de proveedores",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Compras.Proveedores.Crear",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Proveedores",
                    Descripcion: "Registrar nuevos proveedores",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Compras.Proveedores.Editar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Proveedores",
                    Descripcion: "Editar información de proveedores",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Compras.Proveedores.Eliminar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Proveedores",
                    Descripcion: "Eliminar proveedores",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX)
            };
        }
    }
}
