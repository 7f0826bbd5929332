/*
 * Entity Framework Core migration for SQLite that creates the finance schema: accounts, payment
 * methods, movement headers and movement detail lines. Detail lines point to each of the other
 * three tables through foreign keys. The movement header links to its source only through a module
 * name and a reference id, with no constraint. Up also seeds twelve accounts and three payment
 * methods with fixed ids, and builds indexes for the foreign keys and common movement filters.
 * Down drops the detail table first, since it is the only table holding foreign keys.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenvaRa.Finanzas.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Account catalog. SQLite has no boolean type, so Estado is stored as INTEGER 0 or 1.
            // TipoCuenta is a plain integer code with no constraint on its range.
            migrationBuilder.CreateTable(
                name: "CuentasFinancieras",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    TipoCuenta = table.Column<int>(type: "INTEGER", nullable: false),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CuentasFinancieras", x => x.Id);
                });

            // Both account columns are nullable and get no foreign key in this migration, so the
            // database does not check that they point at an existing account. IdCuentaBancaria is
            // a 64-bit value, while IdCuentaFinanciera matches the 32-bit account Id.
            migrationBuilder.CreateTable(
                name: "FormasPago",
                columns: table => new
                {
                    IdFormaPago = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    RequiereReferencia = table.Column<bool>(type: "INTEGER", nullable: false),
                    Orden = table.Column<int>(type: "INTEGER", nullable: false),
                    IdCuentaBancaria = table.Column<long>(type: "INTEGER", nullable: true),
                    IdCuentaFinanciera = table.Column<int>(type: "INTEGER", nullable: true),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FormasPago", x => x.IdFormaPago);
                });

            // Movement header. Decimals are stored as TEXT in SQLite: precision 18 and scale 2
            // apply to amounts, and scale 6 to the change rate. SQLite itself does not enforce
            // these settings. IdSesion, MonedaVuelto and TasaVuelto are nullable, so a movement
            // can exist without a session or a change currency.
            migrationBuilder.CreateTable(
                name: "MovimientosFinancieros",
                columns: table => new
                {
                    IdMovimiento = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdSesion = table.Column<int>(type: "INTEGER", nullable: true),
                    IdUsuario = table.Column<int>(type: "INTEGER", nullable: false),
                    Fecha = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TipoMovimiento = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    GrupoContable = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    ModuloOrigen = table.Column<string>(type: "TEXT", maxLength: 40, nullable: false),
                    ReferenciaId = table.Column<int>(type: "INTEGER", nullable: false),
                    Descripcion = table.Column<string>(type: "TEXT", maxLength: 250, nullable: false),
                    MontoTotal = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: false),
                    MontoRecibido = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: false),
                    Vuelto = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: false),
                    MonedaVuelto = table.Column<string>(type: "TEXT", nullable: true),
                    TasaVuelto = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: true),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MovimientosFinancieros", x => x.IdMovimiento);
                });

            // Detail lines of a movement, each with its own currency code of up to 5 characters,
            // amount, 6-decimal exchange rate and base amount. NumeroOperacion is the only
            // nullable column.
            migrationBuilder.CreateTable(
                name: "DetallesMovimiento",
                columns: table => new
                {
                    IdDetalleMovimiento = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdMovimiento = table.Column<int>(type: "INTEGER", nullable: false),
                    IdFormaPago = table.Column<int>(type: "INTEGER", nullable: false),
                    IdCuentaFinanciera = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoLinea = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    Moneda = table.Column<string>(type: "TEXT", maxLength: 5, nullable: false),
                    Monto = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: false),
                    MontoBase = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: false),
                    NumeroOperacion = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesMovimiento", x => x.IdDetalleMovimiento);
                    // Restrict means an account or payment method referenced by any detail line
                    // cannot be deleted until those lines are gone.
                    table.ForeignKey(
                        name: "FK_DetallesMovimiento_CuentasFinancieras_IdCuentaFinanciera",
                        column: x => x.IdCuentaFinanciera,
                        principalTable: "CuentasFinancieras",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_DetallesMovimiento_FormasPago_IdFormaPago",
                        column: x => x.IdFormaPago,
                        principalTable: "FormasPago",
                        principalColumn: "IdFormaPago",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade, by contrast, removes all detail lines when their movement header is
                    // deleted.
                    table.ForeignKey(
                        name: "FK_DetallesMovimiento_MovimientosFinancieros_IdMovimiento",
                        column: x => x.IdMovimiento,
                        principalTable: "MovimientosFinancieros",
                        principalColumn: "IdMovimiento",
                        onDelete: ReferentialAction.Cascade);
                });

            // Ids are given explicitly so other code and the payment-method seed below can refer
            // to accounts by number. TipoCuenta equals the Id in rows 1 to 11, while row 12
            // repeats type 10. Since these rows take ids 1 to 12, SQLite autoincrement continues
            // from 13 for new accounts.
            migrationBuilder.InsertData(
                table: "CuentasFinancieras",
                columns: new[] { "Id", "Estado", "Nombre", "TipoCuenta" },
                values: new object[,]
                {
                    { 1, true, "Caja POS", 1 },
                    { 2, true, "Banco", 2 },
                    { 3, true, "Activo Fijo", 3 },
                    { 4, true, "Inventario", 4 },
                    { 5, true, "Cuentas por Cobrar", 5 },
                    { 6, true, "Cuentas por Pagar", 6 },
                    { 7, true, "IVA por Pagar", 7 },
                    { 8, true, "Ingresos", 8 },
                    { 9, true, "Gastos", 9 },
                    { 10, true, "Aportes de Capital", 10 },
                    { 11, true, "Costos Directos / Costo de Ventas", 11 },
                    { 12, true, "Resultados Acumulados", 10 }
                });

            // Only method 1 is tied to an account (account 1 from the seed above), and it is the
            // only one with RequiereReferencia false. Methods 2 and 3 have no account and require
            // a reference.
            migrationBuilder.InsertData(
                table: "FormasPago",
                columns: new[] { "IdFormaPago", "Estado", "IdCuentaBancaria", "IdCuentaFinanciera", "Nombre", "Orden", "RequiereReferencia" },
                values: new object[,]
                {
                    { 1, true, null, 1, "Efectivo", 1, false },
                    { 2, true, null, null, "Transferencia", 2, true },
                    { 3, true, null, null, "Crédito", 3, true }
                });

            // One index per foreign key column of the detail table keeps lookups by movement,
            // payment method or account from scanning the whole table. This includes the checks
            // that Restrict and Cascade make on delete.
            migrationBuilder.CreateIndex(
                name: "IX_DetallesMovimiento_IdCuentaFinanciera",
                table: "DetallesMovimiento",
                column: "IdCuentaFinanciera");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesMovimiento_IdFormaPago",
                table: "DetallesMovimiento",
                column: "IdFormaPago");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesMovimiento_IdMovimiento",
                table: "DetallesMovimiento",
                column: "IdMovimiento");

            // Single-column indexes on Estado, Fecha and IdSesion let queries filter movements by
            // any one of these alone.
            migrationBuilder.CreateIndex(
                name: "IX_MovimientosFinancieros_Estado",
                table: "MovimientosFinancieros",
                column: "Estado");

            migrationBuilder.CreateIndex(
                name: "IX_MovimientosFinancieros_Fecha",
                table: "MovimientosFinancieros",
                column: "Fecha");

            // With GrupoContable first, this index serves a filter on one group together with a
            // date range, and also a filter on the group alone. It does not serve Fecha alone,
            // which has its own index.
            migrationBuilder.CreateIndex(
                name: "IX_MovimientosFinancieros_GrupoContable_Fecha",
                table: "MovimientosFinancieros",
                columns: new[] { "GrupoContable", "Fecha" });

            migrationBuilder.CreateIndex(
                name: "IX_MovimientosFinancieros_IdSesion",
                table: "MovimientosFinancieros",
                column: "IdSesion");

            // Finds the movements of one source record by module name and id, the link that has no
            // foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_MovimientosFinancieros_ModuloOrigen_ReferenciaId",
                table: "MovimientosFinancieros",
                columns: new[] { "ModuloOrigen", "ReferenciaId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the detail table first removes the only foreign keys in this schema, so the
            // three principal tables can then be dropped in any order.
            migrationBuilder.DropTable(
                name: "DetallesMovimiento");

            migrationBuilder.DropTable(
                name: "CuentasFinancieras");

            migrationBuilder.DropTable(
                name: "FormasPago");

            migrationBuilder.DropTable(
                name: "MovimientosFinancieros");
        }
    }
}
