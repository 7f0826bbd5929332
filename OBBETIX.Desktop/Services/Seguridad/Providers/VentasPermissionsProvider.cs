/*
 * Declares the sales module's permissions: VENTAS in the Pos area, with thirteen definitions
 * across four groups. The POS terminal group covers access, issuing tickets, discounts and voiding
 * paid sales. The other groups cover customers, credit accounts and sales history. Three entries
 * carry EsEspecial true: AplicarDescuento, AnularVenta and Creditos.Prorrogar.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class VentasPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.Pos;
        /// <summary>
        /// Supplies the Modulo of all thirteen entries, so editing it renames the module for every
        /// one of them.
        /// </summary>
        public string CodigoModulo => "VENTAS";
        public string NombreModulo => "Ventas & Facturación POS";
        /// <summary>
        /// IconoModulo is held as a plain name string, and nothing in this class checks it.
        /// </summary>
        public string IconoModulo => "PointOfSale";

        /// <summary>
        /// Allocates a new list on each call and returns it in written order: four Punto de Venta
        /// (POS) entries, four Clientes, three Cuentas por Cobrar and two Historial de Ventas,
        /// giving 4 + 4 + 3 + 2 = 13.
        /// </summary>
        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            // Ventas.POS.Acceso and Ventas.POS.Crear are separate definitions: one for reaching
            // the terminal screen, and one for issuing and collecting tickets. The three special
            // entries are exactly those whose Descripcion ends in (Sensible). That suffix is
            // written by hand and not computed from EsEspecial, so adding or removing the flag
            // means editing the text too. Grupo strings such as Punto de Venta (POS) are repeated
            // verbatim on every member, and every entry passes AreaModulo.Pos explicitly.
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Ventas.POS.Acceso",
                    Modulo: CodigoModulo,
                    Grupo: "Punto de Venta (POS)",
                    Descripcion: "Acceder a la pantalla del terminal de ventas",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.POS.Crear",
                    Modulo: CodigoModulo,
                    Grupo: "Punto de Venta (POS)",
                    Descripcion: "Emitir y cobrar tickets de venta",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.POS.AplicarDescuento",
                    Modulo: CodigoModulo,
                    Grupo: "Punto de Venta (POS)",
                    Descripcion: "Aplicar descuentos directos en la venta (Sensible)",
                    EsEspecial: true,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.POS.AnularVenta",
                    Modulo: CodigoModulo,
                    Grupo: "Punto de Venta (POS)",
                    Descripcion: "Anular comprobantes y ventas ya cobradas (Sensible)",
                    EsEspecial: true,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.Clientes.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Clientes",
                    Descripcion: "Ver cartera de clientes",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.Clientes.Crear",
                    Modulo: CodigoModulo,
                    Grupo: "Clientes",
                    Descripcion: "Registrar nuevos clientes",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.Clientes.Editar",
                    Modulo: CodigoModulo,
                    Grupo: "Clientes",
                    Descripcion: "Modificar datos de clientes",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.Clientes.Eliminar",
                    Modulo: CodigoModulo,
                    Grupo: "Clientes",
                    Descripcion: "Eliminar clientes",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.Creditos.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Cuentas por Cobrar",
                    Descripcion: "Consultar saldos pendientes de crédito",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.Creditos.Cobrar",
                    Modulo: CodigoModulo,
                    Grupo: "Cuentas por Cobrar",
                    Descripcion: "Registrar amortizaciones y cobros de crédito",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.Creditos.Prorrogar",
                    Modulo: CodigoModulo,
                    Grupo: "Cuentas por Cobrar",
                    Descripcion: "Conceder prórrogas de vencimiento de crédito (Sensible)",
                    EsEspecial: true,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.Historial.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Historial de Ventas",
                    Descripcion: "Ver auditoría y ventas pasadas",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Ventas.Historial.Reimprimir",
                    Modulo: CodigoModulo,
                    Grupo: "Historial de Ventas",
                    Descripcion: "Reimprimir tickets de venta",
                    EsEspecial: false,
                    Area: AreaModulo.Pos)
            };
        }
    }
}
