using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace OBBETIX.StoreLogic.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops run from dependent tables to the tables they reference, so no table is dropped
            // while another still holds a foreign key to it. A new table goes before every table
            // it references.
            migrationBuilder.DropTable(
                name: "CajaSesionesConteos");

            migrationBuilder.DropTable(
                name: "ConfiguracionesImpresoras");

            migrationBuilder.DropTable(
                name: "CostosAdicionales");

            migrationBuilder.DropTable(
                name: "CostosEnvio");

            migrationBuilder.DropTable(
                name: "DescuentosAdicionales");

            migrationBuilder.DropTable(
                name: "DetallesCompra");

            migrationBuilder.DropTable(
                name: "DetallesCotizacionCompra");

            migrationBuilder.DropTable(
                name: "DetallesCotizacionVenta");

            migrationBuilder.DropTable(
                name: "DetallesPerdidaProducto");

            migrationBuilder.DropTable(
                name: "DetallesVenta");

            migrationBuilder.DropTable(
                name: "Empresas");

            migrationBuilder.DropTable(
                name: "EmpresasTransporte");

            migrationBuilder.DropTable(
                name: "Gastos");

            migrationBuilder.DropTable(
                name: "ImagenesProductos");

            migrationBuilder.DropTable(
                name: "Prórrogas");

            migrationBuilder.DropTable(
                name: "RolesPermisos");

            migrationBuilder.DropTable(
                name: "TiposDocumento");

            migrationBuilder.DropTable(
                name: "UsuariosPermisos");

            // Sessions go only after their count rows in CajaSesionesConteos are gone.
            migrationBuilder.DropTable(
                name: "CajaSesiones");

            migrationBuilder.DropTable(
                name: "ConceptosCostos");

            migrationBuilder.DropTable(
                name: "EnviosMercancia");

            // Quotation headers follow their detail tables, dropped above.
            migrationBuilder.DropTable(
                name: "CotizacionesCompra");

            migrationBuilder.DropTable(
                name: "CotizacionesVenta");

            migrationBuilder.DropTable(
                name: "PerdidasProductos");

            migrationBuilder.DropTable(
                name: "PresentacionesProductos");

            // Ventas waits for DetallesVenta and the other tables dropped before it.
            migrationBuilder.DropTable(
                name: "Ventas");

            migrationBuilder.DropTable(
                name: "CategoriasGastos");

            // Compras follows DetallesCompra and the purchase-side tables dropped before it.
            migrationBuilder.DropTable(
                name: "Compras");

            // Permisos goes after RolesPermisos and UsuariosPermisos, the join tables that point
            // at it.
            migrationBuilder.DropTable(
                name: "Permisos");

            // Productos goes after the detail, image, loss and presentation tables dropped above.
            migrationBuilder.DropTable(
                name: "Productos");

            migrationBuilder.DropTable(
                name: "Clientes");

            migrationBuilder.DropTable(
                name: "Proveedores");

            // Usuarios waits until the tables dropped before it are gone.
            migrationBuilder.DropTable(
                name: "Usuarios");

            migrationBuilder.DropTable(
                name: "Categorias");

            migrationBuilder.DropTable(
                name: "Paises");

            migrationBuilder.DropTable(
                name: "PlataformasProveedores");

            // Roles is dropped last among the tables here, after RolesPermisos and Usuarios.
            migrationBuilder.DropTable(
                name: "Roles");
        }
    }
}
