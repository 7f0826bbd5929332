using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class InventarioPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.OBBETIX;
        public string CodigoModulo => "INVENTARIO";
        public string NombreModulo => "Inventario & Catálogo";
        public string IconoModulo => "Inventory2";

        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Inventario.Productos.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Productos",
                    Descripcion: "Consultar listado de productos y existencias",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Productos.Crear",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Productos",
                    Descripcion: "Crear y registrar nuevos productos",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Productos.Editar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Productos",
                    Descripcion: "Modificar datos y presentaciones de productos",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Productos.Eliminar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Productos",
                    Descripcion: "Eliminar productos del catálogo",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Productos.VerCostos",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Productos",
                    Descripcion: "Ver precios de compra y costos unitarios (Sensible)",
                    Sensible: true,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Categorias.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Categorías",
                    Descripcion: "Ver categorías de productos",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Categorias.Crear",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Categorías",
                    Descripcion: "Crear nuevas categorías",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Categorias.Editar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Categorías",
                    Descripcion: "Editar categorías existentes",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Categorias.Eliminar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Categorías",
                    Descripcion: "Eliminar categorías",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Perdidas.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Salidas / Pérdidas",
                    Descripcion: "Ver registro de mermas y productos dañados",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Perdidas.Registrar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Salidas / Pérdidas",
                    Descripcion: "Registrar salida de stock por merma o daño",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Perdidas.Anular",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Salidas / Pérdidas",
                    Descripcion: "Anular registros de pérdida de stock (Sensible)",
                    Sensible: true,
                    Area: AreaModulo.OBBETIX)
            };
        }
    }
}
