/*
 * Declares the inventory module's permissions: INVENTARIO in the Pos area, with twelve definitions
 * in three groups. Products get view, create, edit and delete entries plus a cost-viewing entry.
 * Categories get the same four basic actions, and stock losses get view, register and annul. Two
 * entries, VerCostos and Perdidas.Anular, carry EsEspecial true.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class InventarioPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.Pos;
        /// <summary>
        /// Every entry's Modulo comes from this property. Codes beginning with Inventario.Gastos
        /// are defined by the CAJA provider under its own module code, so not every Inventario.*
        /// code belongs to this module.
        /// </summary>
        public string CodigoModulo => "INVENTARIO";
        public string NombreModulo => "Inventario & Catálogo";
        /// <summary>
        /// IconoModulo is a bare icon name string, and nothing here validates it.
        /// </summary>
        public string IconoModulo => "Inventory2";

        /// <summary>
        /// Returns a newly built list on each call, in written order: five Productos entries, four
        /// Categorías entries, then three Salidas / Pérdidas entries, for 5 + 4 + 3 = 12.
        /// </summary>
        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            // Each Codigo follows Inventario.<resource>.<action>, and Grupo repeats the same
            // display string on every entry of a group. Inventario.Productos.VerCostos and
            // Inventario.Perdidas.Anular are the two entries whose Descripcion ends in (Sensible),
            // and also the two with EsEspecial true. The suffix is typed text and is not computed
            // from the flag, so both must change together. All twelve pass AreaModulo.Pos
            // explicitly, the same value as the provider's Area.
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Inventario.Productos.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Productos",
                    Descripcion: "Consultar listado de productos y existencias",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Productos.Crear",
                    Modulo: CodigoModulo,
                    Grupo: "Productos",
                    Descripcion: "Crear y registrar nuevos productos",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Productos.Editar",
                    Modulo: CodigoModulo,
                    Grupo: "Productos",
                    Descripcion: "Modificar datos y presentaciones de productos",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Productos.Eliminar",
                    Modulo: CodigoModulo,
                    Grupo: "Productos",
                    Descripcion: "Eliminar productos del catálogo",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Productos.VerCostos",
                    Modulo: CodigoModulo,
                    Grupo: "Productos",
                    Descripcion: "Ver precios de compra y costos unitarios (Sensible)",
                    EsEspecial: true,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Categorias.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Categorías",
                    Descripcion: "Ver categorías de productos",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Categorias.Crear",
                    Modulo: CodigoModulo,
                    Grupo: "Categorías",
                    Descripcion: "Crear nuevas categorías",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Categorias.Editar",
                    Modulo: CodigoModulo,
                    Grupo: "Categorías",
                    Descripcion: "Editar categorías existentes",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Categorias.Eliminar",
                    Modulo: CodigoModulo,
                    Grupo: "Categorías",
                    Descripcion: "Eliminar categorías",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Perdidas.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Salidas / Pérdidas",
                    Descripcion: "Ver registro de mermas y productos dañados",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Perdidas.Registrar",
                    Modulo: CodigoModulo,
                    Grupo: "Salidas / Pérdidas",
                    Descripcion: "Registrar salida de stock por merma o daño",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Perdidas.Anular",
                    Modulo: CodigoModulo,
                    Grupo: "Salidas / Pérdidas",
                    Descripcion: "Anular registros de pérdida de stock (Sensible)",
                    EsEspecial: true,
                    Area: AreaModulo.Pos)
            };
        }
    }
}
