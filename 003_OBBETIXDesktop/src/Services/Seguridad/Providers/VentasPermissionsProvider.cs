using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class VentasPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.OBBETIX;
        public string CodigoModulo => "VENTAS";
        public string NombreModulo => "Ventas & Facturación POS";
        public string IconoModulo => "PointOfSale";

        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Ventas.POS.Acceso",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Punto de Venta (POS)",
                    Descripcion: "Acceder a la pantalla del terminal de ventas",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.POS.Crear",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Punto de Venta (POS)",
                    Descripcion: "Emitir y cobrar tickets de venta",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.POS.AplicarDescuento",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Punto de Venta (POS)",
                    Descripcion: "Aplicar descuentos directos en la venta (Sensible)",
                    Sensible: true,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.POS.AnularVenta",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Punto de Venta (POS)",
                    Descripcion: "Anular comprobantes y ventas ya cobradas (Sensible)",
                    Sensible: true,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.Clientes.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Clientes",
                    Descripcion: "Ver cartera de clientes",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.Clientes.Crear",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Clientes",
                    Descripcion: "Registrar nuevos clientes",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.Clientes.Editar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Clientes",
                    Descripcion: "Modificar datos de clientes",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.Clientes.Eliminar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Clientes",
                    Descripcion: "Eliminar clientes",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.Creditos.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Cuentas por Cobrar",
                    Descripcion: "Consultar saldos pendientes de crédito",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.Creditos.Cobrar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Cuentas por Cobrar",
                    Descripcion: "Registrar amortizaciones y cobros de crédito",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.Creditos.Prorrogar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Cuentas por Cobrar",
                    Descripcion: "Conceder prórrogas de vencimiento de crédito (Sensible)",
                    Sensible: true,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.Historial.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Historial de Ventas",
                    Descripcion: "Ver auditoría y ventas pasadas",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Ventas.Historial.Reimprimir",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Historial de Ventas",
                    Descripcion: "Reimprimir tickets de venta",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX)
            };
        }
    }
}
