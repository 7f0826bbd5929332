/*
 * Creates the SQLite schema for fixed-asset categories, the assets themselves and their
 * depreciation history. Up builds the tables in dependency order, so each foreign key points at a
 * table that already exists, and then adds the indexes. Down removes the same tables in reverse
 * order. The model snapshot in the designer partial describes this same schema.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
namespace ZenvaRa.ActivosFijos.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Categories come first because ActivosFijos references them. The Sqlite:Autoincrement
            // annotation makes SQLite use AUTOINCREMENT, so ids from deleted rows are not handed
            // out again. Decimal columns are stored as TEXT, with the precision (5, 2 here) kept
            // as metadata.
            migrationBuilder.CreateTable(name: "CategoriasActivoFijo", columns: table => new
            {
                IdCategoria = table.Column<long>(type: "INTEGER", nullable: false).Annotation("Sqlite:Autoincrement", true),
                IdEmpresa = table.Column<Guid>(type: "TEXT", nullable: true),
                Nombre = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                MetodoDepreciacion = table.Column<int>(type: "INTEGER", nullable: false),
                VidaUtilMeses = table.Column<int>(type: "INTEGER", nullable: false),
                PorcentajeDepreciacionAnual = table.Column<decimal>(type: "TEXT", precision: 5, scale: 2, nullable: false),
                Activo = table.Column<bool>(type: "INTEGER", nullable: false),
                IdCuentaFinancieraActivo = table.Column<int>(type: "INTEGER", nullable: false),
                IdCuentaFinancieraDeprecAcum = table.Column<int>(type: "INTEGER", nullable: false),
                IdCuentaFinancieraDeprecGasto = table.Column<int>(type: "INTEGER", nullable: false),
                IdCuentaFinancieraGananciaVenta = table.Column<int>(type: "INTEGER", nullable: false),
                IdCuentaFinancieraPerdidaVenta = table.Column<int>(type: "INTEGER", nullable: false),
                IdCuentaFinancieraPerdidaBaja = table.Column<int>(type: "INTEGER", nullable: false)
            }, constraints: table => table.PrimaryKey("PK_CategoriasActivoFijo", x => x.IdCategoria));
            // Money amounts use precision 18 and scale 4 and are stored as TEXT. IdEmpresa is a
            // nullable Guid, also stored as TEXT.
            migrationBuilder.CreateTable(name: "ActivosFijos", columns: table => new
            {
                IdActivo = table.Column<long>(type: "INTEGER", nullable: false).Annotation("Sqlite:Autoincrement", true),
                IdEmpresa = table.Column<Guid>(type: "TEXT", nullable: true),
                CodigoPlacaSerial = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                Descripcion = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                MarcaModelo = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                IdCategoria = table.Column<long>(type: "INTEGER", nullable: false),
                FechaAdquisicion = table.Column<DateTime>(type: "TEXT", nullable: false),
                CostoAdquisicion = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                ValorResidualEstimado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                MonedaCodigo = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                MesesVidaUtilTotal = table.Column<int>(type: "INTEGER", nullable: false),
                CondicionCompra = table.Column<int>(type: "INTEGER", nullable: false),
                IdCuentaOrigenPago = table.Column<int>(type: "INTEGER", nullable: false),
                CustodioResponsable = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                Ubicacion = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                Estado = table.Column<int>(type: "INTEGER", nullable: false),
                IdMovimientoFinanzasCompra = table.Column<int>(type: "INTEGER", nullable: true),
                IdMovimientoFinanzasBaja = table.Column<int>(type: "INTEGER", nullable: true),
                FechaCreacionUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                IdUsuarioCreacion = table.Column<string>(type: "TEXT", nullable: false),
                FechaModificacionUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
            }, constraints: table =>
            {
                table.PrimaryKey("PK_ActivosFijos", x => x.IdActivo);
                // Restrict blocks deleting a category while any asset still points to it. Those
                // assets must be moved or removed first.
                table.ForeignKey(name: "FK_ActivosFijos_CategoriasActivoFijo_IdCategoria", column: x => x.IdCategoria, principalTable: "CategoriasActivoFijo", principalColumn: "IdCategoria", onDelete: ReferentialAction.Restrict);
            });
            // This table is created last because each history row references an asset.
            migrationBuilder.CreateTable(name: "HistoricosDepreciacion", columns: table => new
            {
                IdDepreciacion = table.Column<long>(type: "INTEGER", nullable: false).Annotation("Sqlite:Autoincrement", true),
                IdActivo = table.Column<long>(type: "INTEGER", nullable: false),
                PeriodoFecha = table.Column<DateTime>(type: "TEXT", nullable: false),
                CuotaMensualDepreciada = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                DepreciacionAcumuladaCorte = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                ValorEnLibrosCorte = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                FechaEjecucionUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                IdMovimientoFinanzasAsiento = table.Column<int>(type: "INTEGER", nullable: true)
            }, constraints: table =>
            {
                table.PrimaryKey("PK_HistoricosDepreciacion", x => x.IdDepreciacion);
                // Cascade means deleting an asset also deletes all of its depreciation history
                // rows in the same statement.
                table.ForeignKey(name: "FK_HistoricosDepreciacion_ActivosFijos_IdActivo", column: x => x.IdActivo, principalTable: "ActivosFijos", principalColumn: "IdActivo", onDelete: ReferentialAction.Cascade);
            });
            // Lets the database filter assets by Estado without scanning the whole table.
            migrationBuilder.CreateIndex(name: "IX_ActivosFijos_Estado", table: "ActivosFijos", column: "Estado");
            // Supports the category foreign key and lookups of the assets in one category.
            migrationBuilder.CreateIndex(name: "IX_ActivosFijos_IdCategoria", table: "ActivosFijos", column: "IdCategoria");
            // A plate or serial code may appear only once per IdEmpresa. SQLite treats NULLs as
            // distinct in unique indexes, so rows whose IdEmpresa is null do not collide with each
            // other, even when their codes are equal.
            migrationBuilder.CreateIndex(name: "IX_ActivosFijos_IdEmpresa_CodigoPlacaSerial", table: "ActivosFijos", columns: new[] { "IdEmpresa", "CodigoPlacaSerial" }, unique: true);
            // This index is not unique. Two categories with the same Nombre under the same
            // IdEmpresa are accepted.
            migrationBuilder.CreateIndex(name: "IX_CategoriasActivoFijo_IdEmpresa_Nombre", table: "CategoriasActivoFijo", columns: new[] { "IdEmpresa", "Nombre" });
            // Allows at most one history row per asset and period. For example, a second row for
            // IdActivo 7 with the same PeriodoFecha fails with a constraint error.
            migrationBuilder.CreateIndex(name: "IX_HistoricosDepreciacion_IdActivo_PeriodoFecha", table: "HistoricosDepreciacion", columns: new[] { "IdActivo", "PeriodoFecha" }, unique: true);
            // Serves queries by period across all assets. The composite index above leads with
            // IdActivo and cannot serve those queries.
            migrationBuilder.CreateIndex(name: "IX_HistoricosDepreciacion_PeriodoFecha", table: "HistoricosDepreciacion", column: "PeriodoFecha");
        }
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped in reverse dependency order, starting with the history rows. This
            // way no foreign key is left pointing at a table that has already been removed.
            migrationBuilder.DropTable(name: "HistoricosDepreciacion");
            migrationBuilder.DropTable(name: "ActivosFijos");
            migrationBuilder.DropTable(name: "CategoriasActivoFijo");
        }
    }
}
