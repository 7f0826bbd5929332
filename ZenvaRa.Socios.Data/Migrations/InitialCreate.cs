/*
 * Builds and tears down the SQLite schema for Socios, AportesCapital, DecretosDividendo,
 * PagosDividendos and a standalone ConfiguracionesCapitalSocial table. Up first creates the three
 * tables that reference nothing. It then creates the two tables whose foreign keys point at them,
 * and adds the secondary indexes last. Down drops every dependent table before any table it
 * references. Decimal, Guid and DateTime values all live in TEXT columns and booleans in INTEGER
 * columns. Precision and scale are carried as model metadata on the TEXT decimal columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenvaRa.Socios.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // No foreign key points into or out of this table, so its place in Up does not matter.
            // IdEmpresa is nullable, so a configuration row can exist without an empresa. The four
            // IdCuentaFinanciera columns are plain integers with no foreign key behind them.
            migrationBuilder.CreateTable(
                name: "ConfiguracionesCapitalSocial",
                columns: table => new
                {
                    IdConfiguracion = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpresa = table.Column<Guid>(type: "TEXT", nullable: true),
                    CapitalSocialSuscrito = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    ValorNominalPorAccion = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TotalAccionesEmitidas = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MonedaCodigo = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    IdCuentaFinancieraCapitalSocial = table.Column<int>(type: "INTEGER", nullable: false),
                    IdCuentaFinancieraUtilidadesAcumuladas = table.Column<int>(type: "INTEGER", nullable: false),
                    IdCuentaFinancieraDividendosPorPagar = table.Column<int>(type: "INTEGER", nullable: false),
                    IdCuentaFinancieraRetencionesImpuesto = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaUltimaAsambleaUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // With the Sqlite:Autoincrement annotation the key column is declared
                    // AUTOINCREMENT. SQLite then never hands out the id of a deleted row again.
                    table.PrimaryKey("PK_ConfiguracionesCapitalSocial", x => x.IdConfiguracion);
                });

            // This table must exist before PagosDividendos, whose IdDecreto foreign key references
            // it. MontoDividendoPorAccion and TasaCambio use scale 6 while MontoTotalDecretado
            // uses scale 4. Per-share and rate values therefore keep two more decimals than
            // totals, for example 0.012345 per share against 1234.5600 in total.
            migrationBuilder.CreateTable(
                name: "DecretosDividendo",
                columns: table => new
                {
                    IdDecreto = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpresa = table.Column<Guid>(type: "TEXT", nullable: true),
                    NumeroActaAsamblea = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    FechaDecretoUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    PeriodoFiscal = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    MontoTotalDecretado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MontoDividendoPorAccion = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: false),
                    MonedaCodigo = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: false),
                    IdMovimientoFinanzasRef = table.Column<int>(type: "INTEGER", nullable: true),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaCreacionUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IdUsuarioCreacion = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DecretosDividendo", x => x.IdDecreto);
                });

            // Socios is created before AportesCapital and PagosDividendos because both hold an
            // IdSocio foreign key to it. PorcentajeParticipacion has precision 5 and scale 2, so
            // its largest value is 999.99, and 100.00 fits. Activo and TieneDerechoVoto are
            // booleans stored as INTEGER.
            migrationBuilder.CreateTable(
                name: "Socios",
                columns: table => new
                {
                    IdSocio = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpresa = table.Column<Guid>(type: "TEXT", nullable: true),
                    IdentificacionFiscal = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    NombreCompleto = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    CantidadAcciones = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    PorcentajeParticipacion = table.Column<decimal>(type: "TEXT", precision: 5, scale: 2, nullable: false),
                    Activo = table.Column<bool>(type: "INTEGER", nullable: false),
                    Email = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    Telefono = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Direccion = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    TieneDerechoVoto = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaCreacionUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IdUsuarioCreacion = table.Column<string>(type: "TEXT", nullable: false),
                    FechaModificacionUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Socios", x => x.IdSocio);
                });

            // DescripcionBienEspecie, ValorTasacionBien, IdActivoFijoRef, IdMovimientoFinanzasRef
            // and IdCuentaBancariaDestino are nullable. A row can leave them all empty. The schema
            // holds no rule that ties Monto, TasaCambio and MontoBase to each other; any link
            // between them must come from the code that writes the rows.
            migrationBuilder.CreateTable(
                name: "AportesCapital",
                columns: table => new
                {
                    IdAporte = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdSocio = table.Column<long>(type: "INTEGER", nullable: false),
                    FechaAporteUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IdCuentaFinancieraDestino = table.Column<int>(type: "INTEGER", nullable: false),
                    Monto = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MonedaCodigo = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: false),
                    MontoBase = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TipoAporte = table.Column<int>(type: "INTEGER", nullable: false),
                    DescripcionBienEspecie = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ValorTasacionBien = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: true),
                    IdActivoFijoRef = table.Column<long>(type: "INTEGER", nullable: true),
                    NumeroActaAsamblea = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    IdMovimientoFinanzasRef = table.Column<int>(type: "INTEGER", nullable: true),
                    FechaCreacionUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IdUsuarioCreacion = table.Column<string>(type: "TEXT", nullable: false),
                    IdCuentaBancariaDestino = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AportesCapital", x => x.IdAporte);
                    // Restrict makes the database refuse to delete a Socios row while any
                    // AportesCapital row still points at it. Its contributions have to be removed
                    // or repointed first. IdSocio is non-nullable, so every contribution belongs
                    // to exactly one socio.
                    table.ForeignKey(
                        name: "FK_AportesCapital_Socios_IdSocio",
                        column: x => x.IdSocio,
                        principalTable: "Socios",
                        principalColumn: "IdSocio",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created last among the tables because it depends on both DecretosDividendo and
            // Socios.
            migrationBuilder.CreateTable(
                name: "PagosDividendos",
                columns: table => new
                {
                    IdPagoDividendo = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdDecreto = table.Column<long>(type: "INTEGER", nullable: false),
                    IdSocio = table.Column<long>(type: "INTEGER", nullable: false),
                    CantidadAccionesAlCorte = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MontoBrutoDividendo = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    PorcentajeRetencion = table.Column<decimal>(type: "TEXT", precision: 5, scale: 2, nullable: false),
                    MontoRetenidoImpuesto = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    NetoPagado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaPagoUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ReferenciaPago = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    IdMovimientoFinanzasRef = table.Column<int>(type: "INTEGER", nullable: true),
                    IdCuentaFinancieraOrigen = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PagosDividendos", x => x.IdPagoDividendo);
                    // Cascade means that deleting a decree also deletes every payment row that
                    // references it. For example, a decree with three payments leaves no payment
                    // rows behind once it is deleted.
                    table.ForeignKey(
                        name: "FK_PagosDividendos_DecretosDividendo_IdDecreto",
                        column: x => x.IdDecreto,
                        principalTable: "DecretosDividendo",
                        principalColumn: "IdDecreto",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict blocks deleting a socio who has any payment row. It does not block
                    // the decree cascade above, because that cascade removes the child payment
                    // rows, not the socio.
                    table.ForeignKey(
                        name: "FK_PagosDividendos_Socios_IdSocio",
                        column: x => x.IdSocio,
                        principalTable: "Socios",
                        principalColumn: "IdSocio",
                        onDelete: ReferentialAction.Restrict);
                });

            // Lets filtering and ordering on FechaAporteUtc use the index instead of scanning
            // every contribution.
            migrationBuilder.CreateIndex(
                name: "IX_AportesCapital_FechaAporteUtc",
                table: "AportesCapital",
                column: "FechaAporteUtc");

            // SQLite does not index foreign key columns by itself. Without this index, a lookup of
            // contributions by socio, or the Restrict check when a socio is deleted, would scan
            // the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_AportesCapital_IdSocio",
                table: "AportesCapital",
                column: "IdSocio");

            // The index is not unique, so several decrees may share the same IdEmpresa and
            // PeriodoFiscal. IdEmpresa is the leading column, so queries on IdEmpresa alone can
            // use it, but queries on PeriodoFiscal alone cannot.
            migrationBuilder.CreateIndex(
                name: "IX_DecretosDividendo_IdEmpresa_PeriodoFiscal",
                table: "DecretosDividendo",
                columns: new[] { "IdEmpresa", "PeriodoFiscal" });

            // Allows at most one payment per socio per decree; a second insert with the same pair
            // fails. IdDecreto is the leading column, so this index also serves lookups by decree
            // and the cascade from DecretosDividendo. That is why no separate IdDecreto index is
            // created.
            migrationBuilder.CreateIndex(
                name: "IX_PagosDividendos_IdDecreto_IdSocio",
                table: "PagosDividendos",
                columns: new[] { "IdDecreto", "IdSocio" },
                unique: true);

            // IdSocio is the second column of the unique index above, which cannot serve lookups
            // by socio alone, so it gets its own index.
            migrationBuilder.CreateIndex(
                name: "IX_PagosDividendos_IdSocio",
                table: "PagosDividendos",
                column: "IdSocio");

            // An IdentificacionFiscal can appear only once per IdEmpresa. SQLite treats NULLs as
            // distinct in unique indexes, so two socios with a null IdEmpresa can still share the
            // same IdentificacionFiscal.
            migrationBuilder.CreateIndex(
                name: "IX_Socios_IdEmpresa_IdentificacionFiscal",
                table: "Socios",
                columns: new[] { "IdEmpresa", "IdentificacionFiscal" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The drop order reverses the dependencies. AportesCapital and PagosDividendos go
            // before the Socios and DecretosDividendo tables they reference, so no Restrict
            // foreign key is left pointing at a dropped parent.
            migrationBuilder.DropTable(
                name: "AportesCapital");

            // This table is unrelated to the others, so dropping it at this point is independent
            // of the order around it.
            migrationBuilder.DropTable(
                name: "ConfiguracionesCapitalSocial");

            migrationBuilder.DropTable(
                name: "PagosDividendos");

            migrationBuilder.DropTable(
                name: "DecretosDividendo");

            // Socios goes last because both AportesCapital and PagosDividendos referenced it, and
            // both are already gone.
            migrationBuilder.DropTable(
                name: "Socios");
        }
    }
}
