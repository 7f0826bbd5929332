/*
 * Creates, and on Down drops, the SQLite table Monedas that holds currencies, keyed by an
 * auto-increment integer IdMoneda.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenvaRa.Moneda.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite has no bool or decimal types, so the flags are stored as INTEGER 0 or 1, and
            // TasaCambio and the date as TEXT. Every column is required, and no unique index is
            // declared on Codigo or EsMonedaBase, so the database itself blocks neither duplicate
            // codes nor several base currencies.
            migrationBuilder.CreateTable(
                name: "Monedas",
                columns: table => new
                {
                    IdMoneda = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Codigo = table.Column<string>(type: "TEXT", nullable: false),
                    Nombre = table.Column<string>(type: "TEXT", nullable: false),
                    Simbolo = table.Column<string>(type: "TEXT", nullable: false),
                    EsMonedaBase = table.Column<bool>(type: "INTEGER", nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", nullable: false),
                    Decimales = table.Column<int>(type: "INTEGER", nullable: false),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaUltimaActualizacion = table.Column<DateTime>(type: "TEXT", nullable: false),
                    OrdenVisual = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Monedas", x => x.IdMoneda);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes every currency row with it.
            migrationBuilder.DropTable(
                name: "Monedas");
        }
    }
}
