/*
 * Defines the SQLite schema for three tables and how to remove it again. Up creates Prestamos
 * first, then CuotasAmortizacion, which references it, then PagosCuotas, which references both,
 * and only then adds the indexes. Down drops the tables in the reverse order. BuildTargetModel
 * describes the EF Core model as it stands once Up has run, and EF Core keeps that description
 * with the migration. Deleting a Prestamos row cascades to its CuotasAmortizacion rows, but any
 * PagosCuotas row pointing at the loan or at one of its installments blocks the delete.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenvaRa.Prestamos.Data.Data;

#nullable disable

namespace ZenvaRa.Prestamos.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PrestamosDbContext))]
    [Migration("20260923192632_InitialCreate")]
    public class InitialCreate : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Prestamos goes first because both later tables hold foreign keys to its IdPrestamo.
            // Sqlite:Autoincrement makes the key an AUTOINCREMENT column, so SQLite never hands
            // out an id again after its row is deleted. SQLite has no decimal type, so decimal
            // columns are stored as TEXT, and precision and scale are kept only as model metadata.
            // SQLite does not enforce maxLength either. IdTercero, IdPrestamoOrigen and the
            // IdCuentaFinanciera* columns get no foreign key here, so the database accepts any
            // value in them.
            migrationBuilder.CreateTable(
                name: "Prestamos",
                columns: table => new
                {
                    IdPrestamo = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpresa = table.Column<System.Guid>(type: "TEXT", nullable: true),
                    TipoPrestamo = table.Column<int>(type: "INTEGER", nullable: false),
                    IdTercero = table.Column<long>(type: "INTEGER", nullable: true),
                    NombreContraparteExterno = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    IdPrestamoOrigen = table.Column<long>(type: "INTEGER", nullable: true),
                    MontoPrincipal = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MonedaCodigo = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    TipoTasa = table.Column<int>(type: "INTEGER", nullable: false),
                    TasaInteresAnualPorcentual = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: false),
                    Periodicidad = table.Column<int>(type: "INTEGER", nullable: false),
                    CantidadCuotasTotal = table.Column<int>(type: "INTEGER", nullable: false),
                    MetodoAmortizacion = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaDesembolsoUtc = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    FechaPrimerVencimiento = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    IdCuentaFinancieraBanco = table.Column<int>(type: "INTEGER", nullable: false),
                    IdMovimientoFinanzasDesembolso = table.Column<int>(type: "INTEGER", nullable: true),
                    IdCuentaFinancieraPrincipal = table.Column<int>(type: "INTEGER", nullable: false),
                    IdCuentaFinancieraIntereses = table.Column<int>(type: "INTEGER", nullable: false),
                    IdCuentaFinancieraMora = table.Column<int>(type: "INTEGER", nullable: false),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false),
                    Observaciones = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    FechaCreacionUtc = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    IdUsuarioCreacion = table.Column<string>(type: "TEXT", nullable: false),
                    FechaModificacionUtc = table.Column<System.DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The single-column key on IdPrestamo is the target of the foreign keys
                    // declared in both later tables.
                    table.PrimaryKey("PK_Prestamos", x => x.IdPrestamo);
                });

            // The installment table has to exist before PagosCuotas, whose IdCuota foreign key
            // points at it. Its money columns use scale 4, the same as MontoPrincipal.
            migrationBuilder.CreateTable(
                name: "CuotasAmortizacion",
                columns: table => new
                {
                    IdCuota = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdPrestamo = table.Column<long>(type: "INTEGER", nullable: false),
                    NumeroCuota = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaVencimiento = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    MontoCapitalProgramado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MontoInteresProgramado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    CuotaTotalProgramada = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    SaldoInsolutoRestante = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MontoMoraAcumulado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TotalPagadoAcumulado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MontoComisionYSeguro = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    EstaPagada = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaLiquidacionTotal = table.Column<System.DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // IdCuota is the installment's own identity. Its position inside a loan is
                    // held separately by the unique pair (IdPrestamo, NumeroCuota).
                    table.PrimaryKey("PK_CuotasAmortizacion", x => x.IdCuota);
                    // Cascade means deleting a loan deletes its installments as well. For example,
                    // deleting loan 7 with 12 installments and no payments removes all 13 rows. If
                    // any payment references loan 7 or one of its installments, the Restrict keys
                    // on PagosCuotas reject the delete.
                    table.ForeignKey(
                        name: "FK_CuotasAmortizacion_Prestamos_IdPrestamo",
                        column: x => x.IdPrestamo,
                        principalTable: "Prestamos",
                        principalColumn: "IdPrestamo",
                        onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
                });

            // Created last because each payment row points both at an installment and directly at
            // its loan. TasaCambio keeps scale 6, like the interest rate, while the amount columns
            // keep scale 4.
            migrationBuilder.CreateTable(
                name: "PagosCuotas",
                columns: table => new
                {
                    IdPagoCuota = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdPrestamo = table.Column<long>(type: "INTEGER", nullable: false),
                    IdCuota = table.Column<long>(type: "INTEGER", nullable: false),
                    FechaPagoUtc = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    MontoCapitalAplicado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MontoInteresAplicado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MontoMoraAplicado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MontoComisionAplicado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MontoTotalPagado = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    MonedaCodigo = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: false),
                    IdCuentaBancaria = table.Column<int>(type: "INTEGER", nullable: false),
                    IdMovimientoFinanzasRef = table.Column<int>(type: "INTEGER", nullable: true),
                    ReferenciaPago = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Observaciones = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    FechaCreacionUtc = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    IdUsuarioCreacion = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // IdPagoCuota is the only unique column in this table. Nothing in the schema
                    // stops two payments from sharing a ReferenciaPago.
                    table.PrimaryKey("PK_PagosCuotas", x => x.IdPagoCuota);
                    // Restrict means an installment that has at least one payment cannot be
                    // deleted, whether directly or through the cascade from its loan.
                    table.ForeignKey(
                        name: "FK_PagosCuotas_CuotasAmortizacion_IdCuota",
                        column: x => x.IdCuota,
                        principalTable: "CuotasAmortizacion",
                        principalColumn: "IdCuota",
                        onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
                    // The direct link to the loan is also Restrict, so a loan with payments cannot
                    // be deleted until those payment rows are removed.
                    table.ForeignKey(
                        name: "FK_PagosCuotas_Prestamos_IdPrestamo",
                        column: x => x.IdPrestamo,
                        principalTable: "Prestamos",
                        principalColumn: "IdPrestamo",
                        onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
                });

            // A single-column index on the 0/1 EstaPagada flag, for filtering installments by paid
            // or unpaid.
            migrationBuilder.CreateIndex(
                name: "IX_CuotasAmortizacion_EstaPagada",
                table: "CuotasAmortizacion",
                column: "EstaPagada");

            // Lets queries by due date, such as installments falling due before a given day, avoid
            // a full table scan.
            migrationBuilder.CreateIndex(
                name: "IX_CuotasAmortizacion_FechaVencimiento",
                table: "CuotasAmortizacion",
                column: "FechaVencimiento");

            // Unique per loan: a second installment number 3 for loan 7 fails on insert. Because
            // IdPrestamo is the leading column, this index also serves lookups by IdPrestamo
            // alone, which is why there is no separate IdPrestamo index for the cascade foreign
            // key.
            migrationBuilder.CreateIndex(
                name: "IX_CuotasAmortizacion_IdPrestamo_NumeroCuota",
                table: "CuotasAmortizacion",
                columns: new[] { "IdPrestamo", "NumeroCuota" },
                unique: true);

            // Supports filtering or ordering payments by payment date.
            migrationBuilder.CreateIndex(
                name: "IX_PagosCuotas_FechaPagoUtc",
                table: "PagosCuotas",
                column: "FechaPagoUtc");

            // Backs the IdCuota foreign key, so finding an installment's payments, and the
            // Restrict check when an installment is deleted, use an index.
            migrationBuilder.CreateIndex(
                name: "IX_PagosCuotas_IdCuota",
                table: "PagosCuotas",
                column: "IdCuota");

            // Backs the IdPrestamo foreign key in the same way, for per-loan payment lists and the
            // Restrict check on loan deletes.
            migrationBuilder.CreateIndex(
                name: "IX_PagosCuotas_IdPrestamo",
                table: "PagosCuotas",
                column: "IdPrestamo");

            // The composite order serves lookups by IdEmpresa alone or by IdEmpresa plus Estado,
            // but not by Estado alone. Loans with a null IdEmpresa are indexed too.
            migrationBuilder.CreateIndex(
                name: "IX_Prestamos_IdEmpresa_Estado",
                table: "Prestamos",
                columns: new[] { "IdEmpresa", "Estado" });

            // Only an index, with no foreign key, so a lookup by IdPrestamoOrigen is fast but the
            // value is not checked against Prestamos.
            migrationBuilder.CreateIndex(
                name: "IX_Prestamos_IdPrestamoOrigen",
                table: "Prestamos",
                column: "IdPrestamoOrigen");

            // As with IdPrestamoOrigen, IdTercero is indexed but not constrained by any foreign
            // key.
            migrationBuilder.CreateIndex(
                name: "IX_Prestamos_IdTercero",
                table: "Prestamos",
                column: "IdTercero");
        }

        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Tables are dropped child first, so no remaining foreign key still points at a table
            // that is already gone. Each table's indexes go with it.
            migrationBuilder.DropTable(
                name: "PagosCuotas");

            // CuotasAmortizacion can go only after PagosCuotas, whose IdCuota key referenced it.
            migrationBuilder.DropTable(
                name: "CuotasAmortizacion");

            // Prestamos is dropped last because both other tables referenced it.
            migrationBuilder.DropTable(
                name: "Prestamos");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records which EF Core release built this model description.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            // Entities are named by string rather than by CLR type, so this description does not
            // depend on the entity classes. Properties are listed key first, then alphabetically.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", b =>
            {
                // ValueGeneratedOnAdd tells EF Core that the database supplies the key on insert
                // and that the value is read back into the entity.
                b.Property<long>("IdCuota")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                // Declared precision (18, 4) matches the table column, so the model and the schema
                // agree.
                b.Property<decimal>("CuotaTotalProgramada")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                // The bool property maps to INTEGER, stored as 0 or 1.
                b.Property<bool>("EstaPagada")
                    .HasColumnType("INTEGER");

                // A nullable DateTime maps to the nullable TEXT column.
                b.Property<DateTime?>("FechaLiquidacionTotal")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("FechaVencimiento")
                    .HasColumnType("TEXT");

                b.Property<long>("IdPrestamo")
                    .HasColumnType("INTEGER");

                b.Property<decimal>("MontoCapitalProgramado")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoComisionYSeguro")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoInteresProgramado")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoMoraAcumulado")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<int>("NumeroCuota")
                    .HasColumnType("INTEGER");

                b.Property<decimal>("SaldoInsolutoRestante")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("TotalPagadoAcumulado")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.HasKey("IdCuota");

                b.HasIndex("EstaPagada");

                b.HasIndex("FechaVencimiento");

                // Same unique (IdPrestamo, NumeroCuota) index as in Up, recorded in the model so a
                // later model change is compared against it.
                b.HasIndex("IdPrestamo", "NumeroCuota")
                    .IsUnique();

                b.ToTable("CuotasAmortizacion");
            });

            // The payment entity is named PagoCuotaPrestamo, but its table is PagosCuotas.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.PagoCuotaPrestamo", b =>
            {
                b.Property<long>("IdPagoCuota")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("FechaCreacionUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("FechaPagoUtc")
                    .HasColumnType("TEXT");

                b.Property<int>("IdCuentaBancaria")
                    .HasColumnType("INTEGER");

                b.Property<long>("IdCuota")
                    .HasColumnType("INTEGER");

                b.Property<int?>("IdMovimientoFinanzasRef")
                    .HasColumnType("INTEGER");

                b.Property<long>("IdPrestamo")
                    .HasColumnType("INTEGER");

                // IsRequired makes the string property non-nullable, matching nullable: false on
                // the column. The same holds for MonedaCodigo and ReferenciaPago.
                b.Property<string>("IdUsuarioCreacion")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<string>("MonedaCodigo")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoCapitalAplicado")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoComisionAplicado")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoInteresAplicado")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoMoraAplicado")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoTotalPagado")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<string>("Observaciones")
                    .HasMaxLength(500)
                    .HasColumnType("TEXT");

                b.Property<string>("ReferenciaPago")
                    .IsRequired()
                    .HasMaxLength(64)
                    .HasColumnType("TEXT");

                // Scale 6 here, unlike the scale-4 amounts.
                b.Property<decimal>("TasaCambio")
                    .HasPrecision(18, 6)
                    .HasColumnType("TEXT");

                b.HasKey("IdPagoCuota");

                b.HasIndex("FechaPagoUtc");

                b.HasIndex("IdCuota");

                b.HasIndex("IdPrestamo");

                b.ToTable("PagosCuotas");
            });

            // The Prestamo entity is described last among the three, but the relationships below
            // refer to all three entities.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.Prestamo", b =>
            {
                b.Property<long>("IdPrestamo")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("CantidadCuotasTotal")
                    .HasColumnType("INTEGER");

                b.Property<int>("Estado")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("FechaCreacionUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("FechaDesembolsoUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("FechaModificacionUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("FechaPrimerVencimiento")
                    .HasColumnType("TEXT");

                b.Property<int>("IdCuentaFinancieraBanco")
                    .HasColumnType("INTEGER");

                b.Property<int>("IdCuentaFinancieraIntereses")
                    .HasColumnType("INTEGER");

                b.Property<int>("IdCuentaFinancieraMora")
                    .HasColumnType("INTEGER");

                b.Property<int>("IdCuentaFinancieraPrincipal")
                    .HasColumnType("INTEGER");

                // A nullable Guid is stored as TEXT in SQLite.
                b.Property<Guid?>("IdEmpresa")
                    .HasColumnType("TEXT");

                b.Property<int?>("IdMovimientoFinanzasDesembolso")
                    .HasColumnType("INTEGER");

                // Plain nullable long properties with no relationship configured, consistent with
                // the missing foreign key in Up.
                b.Property<long?>("IdPrestamoOrigen")
                    .HasColumnType("INTEGER");

                b.Property<long?>("IdTercero")
                    .HasColumnType("INTEGER");

                b.Property<string>("IdUsuarioCreacion")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<int>("MetodoAmortizacion")
                    .HasColumnType("INTEGER");

                b.Property<string>("MonedaCodigo")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoPrincipal")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<string>("NombreContraparteExterno")
                    .HasMaxLength(128)
                    .HasColumnType("TEXT");

                b.Property<string>("Observaciones")
                    .HasMaxLength(500)
                    .HasColumnType("TEXT");

                b.Property<int>("Periodicidad")
                    .HasColumnType("INTEGER");

                b.Property<decimal>("TasaInteresAnualPorcentual")
                    .HasPrecision(18, 6)
                    .HasColumnType("TEXT");

                b.Property<int>("TipoPrestamo")
                    .HasColumnType("INTEGER");

                b.Property<int>("TipoTasa")
                    .HasColumnType("INTEGER");

                b.HasKey("IdPrestamo");

                b.HasIndex("IdPrestamoOrigen");

                b.HasIndex("IdTercero");

                // Declared in the same column order as the table index: IdEmpresa first, then
                // Estado.
                b.HasIndex("IdEmpresa", "Estado");

                b.ToTable("Prestamos");
            });

            // Relationships are configured in a second block for each entity, after all three
            // entities and their keys are defined.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", b =>
            {
                // The required relationship makes IdPrestamo non-nullable, and
                // DeleteBehavior.Cascade matches ReferentialAction.Cascade in Up. Prestamo is the
                // navigation on the installment, and Cuotas is the collection on the loan.
                b.HasOne("ZenvaRa.Prestamos.Shared.Entities.Prestamo", "Prestamo")
                    .WithMany("Cuotas")
                    .HasForeignKey("IdPrestamo")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Prestamo");
            });

            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.PagoCuotaPrestamo", b =>
            {
                // Each payment belongs to exactly one installment, whose Pagos collection lists
                // it. Restrict matches the database rule.
                b.HasOne("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", "Cuota")
                    .WithMany("Pagos")
                    .HasForeignKey("IdCuota")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                // The loan also has its own Pagos collection, fed by this second required
                // relationship.
                b.HasOne("ZenvaRa.Prestamos.Shared.Entities.Prestamo", "Prestamo")
                    .WithMany("Pagos")
                    .HasForeignKey("IdPrestamo")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                // Declares the navigations so EF Core maps both reference properties on the
                // payment.
                b.Navigation("Cuota");

                b.Navigation("Prestamo");
            });

            // The collection navigations are registered once both sides of each relationship
            // exist.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", b =>
            {
                b.Navigation("Pagos");
            });

            // Prestamo exposes two collections, Cuotas and Pagos, one for each relationship that
            // points at it.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.Prestamo", b =>
            {
                b.Navigation("Cuotas");

                b.Navigation("Pagos");
            });
#pragma warning restore 612, 618
        }
    }
}
