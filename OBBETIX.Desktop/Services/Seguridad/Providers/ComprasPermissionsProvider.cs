/*
 * Declares the purchasing module's permissions: COMPRAS in the Pos area, with eight definitions
 * split evenly between purchase orders and suppliers. The order entries cover viewing, creating,
 * annulling and landed-cost settlement. The supplier entries cover view, create, edit and delete.
 * Two entries, both in the order group, carry EsEspecial true.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class ComprasPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.Pos;
        /// <summary>
        /// Each entry's Modulo argument reads this property, so all eight definitions report
        /// COMPRAS.
        /// </summary>
        public string CodigoModulo => "COMPRAS";
        public string NombreModulo => "Compras & Proveedores";
        public string IconoModulo => "ShoppingCart";

        /// <summary>
        /// Allocates a new list per call and returns it as IReadOnlyList. The entries keep their
        /// written order: four under Órdenes de Compra, then four under Proveedores.
        /// </summary>
        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            // Compras.Ordenes.Anular and Compras.CostosLanded.Gestionar are the special entries,
            // and both also end their Descripcion with (Sensible). That text is independent of the
            // flag, so changing one means editing the other. Grupo is repeated verbatim on each
            // entry, and nothing but equal text ties the four entries of a group together.
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Compras.Ordenes.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Órdenes de Compra",
                    Descripcion: "Ver historial y detalle de compras realizadas",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Compras.Ordenes.Crear",
                    Modulo: CodigoModulo,
                    Grupo: "Órdenes de Compra",
                    Descripcion: "Registrar nuevas órdenes de compra y facturas",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Compras.Ordenes.Anular",
                    Modulo: CodigoModulo,
                    Grupo: "Órdenes de Compra",
                    Descripcion: "Anular compras registradas (Sensible)",
                    EsEspecial: true,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Compras.CostosLanded.Gestionar",
                    Modulo: CodigoModulo,
                    Grupo: "Órdenes de Compra",
                    Descripcion: "Gestionar y liquidar costos Landed de importación (Sensible)",
                    EsEspecial: true,
                    Area: AreaModulo.Pos),          

                new(
                    Codigo: "Compras.Proveedores.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Proveedores",
                    Descripcion: "Ver catálogo de proveedores",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Compras.Proveedores.Crear",
                    Modulo: CodigoModulo,
                    Grupo: "Proveedores",
                    Descripcion: "Registrar nuevos proveedores",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Compras.Proveedores.Editar",
                    Modulo: CodigoModulo,
                    Grupo: "Proveedores",
                    Descripcion: "Editar información de proveedores",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Compras.Proveedores.Eliminar",
                    Modulo: CodigoModulo,
                    Grupo: "Proveedores",
                    Descripcion: "Eliminar proveedores",
                    EsEspecial: false,
                    Area: AreaModulo.Pos)
            };
        }
    }
}
