/*
 * Creates the payroll schema in SQLite. Employees and payroll periods are the roots, and
 * contracts, salary history, settlements, novelties, receipts and receipt detail lines hang off
 * them by foreign keys. Principal tables are created first and the indexes last. Delete behaviour
 * differs per link: contracts, salary history and novelties go with their employee, while receipts
 * and settlements block deleting an employee; receipts and their lines go with their period, and
 * novelties only lose their period. Every key is an auto-increment 64-bit integer, and every
 * decimal column is stored as TEXT with a declared precision of 18 and scale of 4.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenvaRa.Nomina.Data;

#nullable disable

namespace ZenvaRa.Nomina.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(NominaDbContext))]
    [Migration("20260923193014_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only NombreCompleto, Cargo, Departamento and DocumentoIdentidad carry a maximum
            // length, and Email and Telefono are the only nullable columns. SQLite does not
            // enforce TEXT lengths, so these limits hold only if the application keeps them.
            migrationBuilder.CreateTable(
                name: "Empleados",
                columns: table => new
                {
                    IdEmpleado = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Cargo = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Departamento = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    DocumentoIdentidad = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    EstadoActivo = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaCreacionUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaIngreso = table.Column<DateTime>(type: "TEXT", nullable: false),
                    NombreCompleto = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Telefono = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Empleados", x => x.IdEmpleado);
                });

            // Periods hold a date range, integer Estado and Frecuencia, and four snapshot totals
            // that are required on every insert. The closing and payment dates and both finance
            // movement ids are nullable, so a period can exist before they are set. The movement
            // ids are 32-bit integers with no foreign key, so the database does not check them.
            migrationBuilder.CreateTable(
                name: "PeriodosNomina",
                columns: table => new
                {
                    IdPeriodo = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CodigoPeriodo = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaCierreUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaDesde = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaHasta = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaPagoUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Frecuencia = table.Column<int>(type: "INTEGER", nullable: false),
                    IdMovimientoFinanzasDevengo = table.Column<int>(type: "INTEGER", nullable: true),
                    IdMovimientoFinanzasPago = table.Column<int>(type: "INTEGER", nullable: true),
                    SnapshotTotalAportesPatronales = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    SnapshotTotalBruto = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    SnapshotTotalDeducciones = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    SnapshotTotalNetoPagar = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PeriodosNomina", x => x.IdPeriodo);
                });

            // The unique index on IdEmpleado created below allows at most one contract row per
            // employee. MonedaCodigo is text of up to 10 characters with no foreign key, and
            // IdCuentaBancariaPago is likewise unchecked.
            migrationBuilder.CreateTable(
                name: "ContratosLaborales",
                columns: table => new
                {
                    IdContrato = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpleado = table.Column<long>(type: "INTEGER", nullable: false),
                    FechaFin = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaInicio = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FrecuenciaPago = table.Column<int>(type: "INTEGER", nullable: false),
                    IdCuentaBancariaPago = table.Column<int>(type: "INTEGER", nullable: true),
                    MonedaCodigo = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    SalarioBaseActual = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TipoContrato = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ContratosLaborales", x => x.IdContrato);
                    // Cascade: deleting an employee deletes their contract row.
                    table.ForeignKey(
                        name: "FK_ContratosLaborales_Empleados_IdEmpleado",
                        column: x => x.IdEmpleado,
                        principalTable: "Empleados",
                        principalColumn: "IdEmpleado",
                        onDelete: ReferentialAction.Cascade);
                });

            // Salary history keeps the previous and new base salary for each change, with any
            // number of rows per employee; IdUsuarioRegistro has no foreign key.
            migrationBuilder.CreateTable(
                name: "HistorialSalarios",
                columns: table => new
                {
                    IdHistorial = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpleado = table.Column<long>(type: "INTEGER", nullable: false),
                    FechaVigencia = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IdUsuarioRegistro = table.Column<long>(type: "INTEGER", nullable: false),
                    MotivoAjuste = table.Column<string>(type: "TEXT", maxLength: 300, nullable: false),
                    SalarioBaseAnterior = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    SalarioBaseNuevo = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HistorialSalarios", x => x.IdHistorial);
                    // Cascade: history rows are deleted with their employee.
                    table.ForeignKey(
                        name: "FK_HistorialSalarios_Empleados_IdEmpleado",
                        column: x => x.IdEmpleado,
                        principalTable: "Empleados",
                        principalColumn: "IdEmpleado",
                        onDelete: ReferentialAction.Cascade);
                });

            // A settlement stores its components and NetoLiquidacion as separate values; nothing
            // in the schema derives one from the others. Both reference ids other than the
            // employee are nullable and unchecked.
            migrationBuilder.CreateTable(
                name: "LiquidacionesFiniquitos",
                columns: table => new
                {
                    IdLiquidacion = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpleado = table.Column<long>(type: "INTEGER", nullable: false),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaEgresoUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IdCuentaBancariaPago = table.Column<int>(type: "INTEGER", nullable: true),
                    IdMovimientoFinanzas = table.Column<int>(type: "INTEGER", nullable: true),
                    MotivoSalida = table.Column<int>(type: "INTEGER", nullable: false),
                    NetoLiquidacion = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    Observaciones = table.Column<string>(type: "TEXT", nullable: true),
                    TotalDeduccionesPendientes = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TotalIndemnizacionDespido = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TotalPrestacionesAcumuladas = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TotalVacacionesNoGozadas = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LiquidacionesFiniquitos", x => x.IdLiquidacion);
                    // Restrict: while an employee has any settlement row, deleting that employee
                    // fails as a whole, so the cascades to contracts, history and novelties remove
                    // nothing either.
                    table.ForeignKey(
                        name: "FK_LiquidacionesFiniquitos_Empleados_IdEmpleado",
                        column: x => x.IdEmpleado,
                        principalTable: "Empleados",
                        principalColumn: "IdEmpleado",
                        onDelete: ReferentialAction.Restrict);
                });

            // A novelty always has an employee, but IdPeriodo is nullable, so it can exist without
            // a period.
            migrationBuilder.CreateTable(
                name: "NovedadesNomina",
                columns: table => new
                {
                    IdNovedad = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpleado = table.Column<long>(type: "INTEGER", nullable: false),
                    IdPeriodo = table.Column<long>(type: "INTEGER", nullable: true),
                    Aprobado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistroUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    HorasODias = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MontoCalculado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    Observaciones = table.Column<string>(type: "TEXT", maxLength: 300, nullable: true),
                    TipoNovedad = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NovedadesNomina", x => x.IdNovedad);
                    // Cascade: novelties are deleted with their employee.
                    table.ForeignKey(
                        name: "FK_NovedadesNomina_Empleados_IdEmpleado",
                        column: x => x.IdEmpleado,
                        principalTable: "Empleados",
                        principalColumn: "IdEmpleado",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull: deleting a period keeps its novelties and clears their IdPeriodo,
                    // and they can then be linked to another period.
                    table.ForeignKey(
                        name: "FK_NovedadesNomina_PeriodosNomina_IdPeriodo",
                        column: x => x.IdPeriodo,
                        principalTable: "PeriodosNomina",
                        principalColumn: "IdPeriodo",
                        onDelete: ReferentialAction.SetNull);
                });

            // A receipt needs both an employee and a period. There is no unique index on that
            // pair, so the schema allows several receipts for the same employee and period.
            migrationBuilder.CreateTable(
                name: "RecibosNomina",
                columns: table => new
                {
                    IdRecibo = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpleado = table.Column<long>(type: "INTEGER", nullable: false),
                    IdPeriodo = table.Column<long>(type: "INTEGER", nullable: false),
                    EstadoPago = table.Column<int>(type: "INTEGER", nullable: false),
                    MontoPagado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    NetoCobrar = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TotalAportesPatronales = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TotalAsignaciones = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TotalDeducciones = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RecibosNomina", x => x.IdRecibo);
                    // Restrict: an employee with receipts cannot be deleted while those receipts
                    // exist.
                    table.ForeignKey(
                        name: "FK_RecibosNomina_Empleados_IdEmpleado",
                        column: x => x.IdEmpleado,
                        principalTable: "Empleados",
                        principalColumn: "IdEmpleado",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade: deleting a period deletes its receipts, and these cascade to their
                    // lines. Example: a period with 3 receipts of 4 lines each loses 3 receipt
                    // rows and 12 detail rows, while its novelties stay with IdPeriodo null.
                    table.ForeignKey(
                        name: "FK_RecibosNomina_PeriodosNomina_IdPeriodo",
                        column: x => x.IdPeriodo,
                        principalTable: "PeriodosNomina",
                        principalColumn: "IdPeriodo",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each row is one concept line of a receipt. The loan references IdPrestamoRef and
            // IdCuotaPrestamoRef are nullable and have no foreign key, so the database does not
            // check them.
            migrationBuilder.CreateTable(
                name: "DetallesReciboNomina",
                columns: table => new
                {
                    IdDetalle = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdRecibo = table.Column<long>(type: "INTEGER", nullable: false),
                    BaseCalculo = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    CantidadHoras = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    CodigoConcepto = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Descripcion = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    IdCuotaPrestamoRef = table.Column<long>(type: "INTEGER", nullable: true),
                    IdPrestamoRef = table.Column<long>(type: "INTEGER", nullable: true),
                    Monto = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TipoConcepto = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesReciboNomina", x => x.IdDetalle);
                    // Cascade: the lines go with their receipt.
                    table.ForeignKey(
                        name: "FK_DetallesReciboNomina_RecibosNomina_IdRecibo",
                        column: x => x.IdRecibo,
                        principalTable: "RecibosNomina",
                        principalColumn: "IdRecibo",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unique: inserting a second contract for the same employee fails; to change the
            // contract, update the existing row or remove it first.
            migrationBuilder.CreateIndex(
                name: "IX_ContratosLaborales_IdEmpleado",
                table: "ContratosLaborales",
                column: "IdEmpleado",
                unique: true);

            // Plain indexes on the foreign-key columns serve lookups by parent and the checks made
            // when a parent row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_DetallesReciboNomina_IdRecibo",
                table: "DetallesReciboNomina",
                column: "IdRecibo");

            // Unique: two employees cannot share a DocumentoIdentidad. SQLite compares with its
            // default binary collation, so values that differ only in case or spacing count as
            // different.
            migrationBuilder.CreateIndex(
                name: "IX_Empleados_DocumentoIdentidad",
                table: "Empleados",
                column: "DocumentoIdentidad",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_HistorialSalarios_IdEmpleado",
                table: "HistorialSalarios",
                column: "IdEmpleado");

            // Not unique, so an employee can have several settlement rows.
            migrationBuilder.CreateIndex(
                name: "IX_LiquidacionesFiniquitos_IdEmpleado",
                table: "LiquidacionesFiniquitos",
                column: "IdEmpleado");

            migrationBuilder.CreateIndex(
                name: "IX_NovedadesNomina_IdEmpleado",
                table: "NovedadesNomina",
                column: "IdEmpleado");

            migrationBuilder.CreateIndex(
                name: "IX_NovedadesNomina_IdPeriodo",
                table: "NovedadesNomina",
                column: "IdPeriodo");

            // Receipts get separate indexes on IdEmpleado and IdPeriodo rather than one composite
            // index, one for lookups by employee and one for lookups by period.
            migrationBuilder.CreateIndex(
                name: "IX_RecibosNomina_IdEmpleado",
                table: "RecibosNomina",
                column: "IdEmpleado");

            migrationBuilder.CreateIndex(
                name: "IX_RecibosNomina_IdPeriodo",
                table: "RecibosNomina",
                column: "IdPeriodo");
        }
    }
}
