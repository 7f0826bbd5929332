/*
 * Drops the foreign key from purchase returns to purchase invoices, so IdCompra can hold an id
 * with no matching invoice row. Down adds the key back with cascade delete, so deleting an invoice
 * would again remove its returns.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenvaRa.Compras.Data.Migrations
{
    /// <inheritdoc />
    public partial class DevolucionesSinFacturaCompra : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_DevolucionesCompra_FacturasCompra_IdCompra",
                table: "DevolucionesCompra");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddForeignKey(
                name: "FK_DevolucionesCompra_FacturasCompra_IdCompra",
                table: "DevolucionesCompra",
                column: "IdCompra",
                principalTable: "FacturasCompra",
                principalColumn: "IdCompra",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
