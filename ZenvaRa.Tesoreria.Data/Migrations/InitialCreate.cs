/*
 * Creates the SQLite schema for bank accounts, their imported statements, the statement lines and
 * the treasury movements recorded against each account, and records the matching EF Core model. Up
 * builds CuentasBancarias first, then the two tables that point to it (ExtractosBancarios and
 * MovimientosTesoreria), and then LineasExtracto, which points to both. Down drops the tables in
 * the reverse dependency order. A statement line pairs with at most one movement through a
 * nullable unique column. BuildTargetModel describes the same tables, keys, indexes and
 * relationships as entity metadata that EF Core compares against when the model changes later.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenvaRa.Tesoreria.Data.Data;

#nullable disable

namespace ZenvaRa.Tesoreria.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TesoreriaDbContext))]
    [Migration("20260923191827_InitialCreate")]
    public class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Root table with no foreign keys, so it has to exist before the tables that reference
            // it. The SQLite provider stores decimals as TEXT, booleans as INTEGER 0/1, and
            // DateTime and Guid as TEXT. Precision 18 with scale 4 describes values up to
            // 99,999,999,999,999.9999. The maxLength values are model metadata, because SQLite
            // does not enforce a length on TEXT columns.
            migrationBuilder.CreateTable(
                name: "CuentasBancarias",
                columns: table => new
                    {
                    IdCuenta = table.Column<long>(type: "INTEGER", nullable: false)
                            .Annotation("Sqlite:Autoincrement", true),
                    IdEmpresa = table.Column<Guid>(type: "TEXT", nullable: true),
                    Banco = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    TipoCuenta = table.Column<int>(type: "INTEGER", nullable: false),
                    NumeroCuenta = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Titular = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    MonedaCodigo = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    PermiteSobregiro = table.Column<bool>(type: "INTEGER", nullable: false),
                    LimiteSobregiro = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    IdCuentaFinanciera = table.Column<int>(type: "INTEGER", nullable: false),
                    Activo = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaCreacionUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IdUsuarioCreacion = table.Column<string>(type: "TEXT", nullable: false),
                    FechaModificacionUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key comes from SQLite AUTOINCREMENT, so an IdCuenta freed by deleting an
                    // account is never handed out again.
                    table.PrimaryKey("PK_CuentasBancarias", x => x.IdCuenta);
                });

            // Created after CuentasBancarias because IdCuenta references that table. TotalLineas
            // and LineasConciliadas are plain counters. The schema does not derive them from the
            // rows in LineasExtracto, so they hold whatever the writing code stores.
            migrationBuilder.CreateTable(
                name: "ExtractosBancarios",
                columns: table => new
                    {
                    IdExtracto = table.Column<long>(type: "INTEGER", nullable: false)
                            .Annotation("Sqlite:Autoincrement", true),
                    IdCuenta = table.Column<long>(type: "INTEGER", nullable: false),
                    FechaImportacionUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    NombreArchivo = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    FechaDesde = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaHasta = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TotalDebitos = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TotalCreditos = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    TotalLineas = table.Column<int>(type: "INTEGER", nullable: false),
                    LineasConciliadas = table.Column<int>(type: "INTEGER", nullable: false),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExtractosBancarios", x => x.IdExtracto);
                    // Cascade means deleting an account removes its statements. Through the
                    // LineasExtracto cascade below, it also removes the lines of those statements.
                    table.ForeignKey(
                        name: "FK_ExtractosBancarios_CuentasBancarias_IdCuenta",
                        column: x => x.IdCuenta,
                        principalTable: "CuentasBancarias",
                        principalColumn: "IdCuenta",
                        onDelete: ReferentialAction.Cascade);
                });

            // IdMovimientoFinanzasRef and IdLineaExtractoRef are plain nullable columns with no
            // foreign key, so the database does not check them against any table. The pairing that
            // is enforced is LineasExtracto.IdMovimientoTesoreriaMatch. TasaCambio keeps six
            // decimals (for example 3.456789), while the amounts keep four.
            migrationBuilder.CreateTable(
                name: "MovimientosTesoreria",
                columns: table => new
                    {
                    IdMovimientoTesoreria = table.Column<long>(type: "INTEGER", nullable: false)
                            .Annotation("Sqlite:Autoincrement", true),
                    IdCuenta = table.Column<long>(type: "INTEGER", nullable: false),
                    FechaOperacion = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Tipo = table.Column<int>(type: "INTEGER", nullable: false),
                    Monto = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    Moneda = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: false),
                    MontoBase = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    ReferenciaBancaria = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    BeneficiarioOrdenante = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    Concepto = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    IdMovimientoFinanzasRef = table.Column<int>(type: "INTEGER", nullable: true),
                    EstaConciliado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaConciliacion = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IdLineaExtractoRef = table.Column<long>(type: "INTEGER", nullable: true),
                    FechaCreacionUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IdUsuario = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MovimientosTesoreria", x => x.IdMovimientoTesoreria);
                    // Restrict, unlike the cascade on statements. The database refuses to delete
                    // an account while any movement still references it, so those movements must
                    // be deleted or reassigned first.
                    table.ForeignKey(
                        name: "FK_MovimientosTesoreria_CuentasBancarias_IdCuenta",
                        column: x => x.IdCuenta,
                        principalTable: "CuentasBancarias",
                        principalColumn: "IdCuenta",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created last because it references both ExtractosBancarios and MovimientosTesoreria.
            // Monto is stored alongside EsCredito, which marks the direction of the line.
            migrationBuilder.CreateTable(
                name: "LineasExtracto",
                columns: table => new
                    {
                    IdLinea = table.Column<long>(type: "INTEGER", nullable: false)
                            .Annotation("Sqlite:Autoincrement", true),
                    IdExtracto = table.Column<long>(type: "INTEGER", nullable: false),
                    FechaOperacion = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DescripcionConcepto = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    ReferenciaDocumento = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Monto = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    EsCredito = table.Column<bool>(type: "INTEGER", nullable: false),
                    EstaConciliada = table.Column<bool>(type: "INTEGER", nullable: false),
                    IdMovimientoTesoreriaMatch = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LineasExtracto", x => x.IdLinea);
                    // Cascade means deleting a statement removes all of its lines. The cascade on
                    // accounts chains into this one.
                    table.ForeignKey(
                        name: "FK_LineasExtracto_ExtractosBancarios_IdExtracto",
                        column: x => x.IdExtracto,
                        principalTable: "ExtractosBancarios",
                        principalColumn: "IdExtracto",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull means deleting a movement clears IdMovimientoTesoreriaMatch on the
                    // line that pointed to it and keeps the line. EstaConciliada is a separate
                    // column that this rule does not touch, so it keeps its stored value.
                    table.ForeignKey(
                        name: "FK_LineasExtracto_MovimientosTesoreria_IdMovimientoTesoreriaMatch",
                        column: x => x.IdMovimientoTesoreriaMatch,
                        principalTable: "MovimientosTesoreria",
                        principalColumn: "IdMovimientoTesoreria",
                        onDelete: ReferentialAction.SetNull);
                });

            // One row per company and account number. SQLite treats NULLs as distinct in unique
            // indexes, so rows with a null IdEmpresa can repeat the same NumeroCuenta. A second
            // row with the same non-null IdEmpresa and NumeroCuenta is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_CuentasBancarias_IdEmpresa_NumeroCuenta",
                table: "CuentasBancarias",
                columns: new[] { "IdEmpresa", "NumeroCuenta" },
                unique: true);

            // The leading IdCuenta column also serves foreign key lookups, so no separate IdCuenta
            // index is created. FechaDesde and FechaHasta narrow an account's statements by
            // period.
            migrationBuilder.CreateIndex(
                name: "IX_ExtractosBancarios_IdCuenta_FechaDesde_FechaHasta",
                table: "ExtractosBancarios",
                columns: new[] { "IdCuenta", "FechaDesde", "FechaHasta" });

            // Non-unique index on the flag, for filtering lines by reconciled state.
            migrationBuilder.CreateIndex(
                name: "IX_LineasExtracto_EstaConciliada",
                table: "LineasExtracto",
                column: "EstaConciliada");

            // Index on the foreign key to ExtractosBancarios. It is used when loading a
            // statement's lines and when the cascade deletes them.
            migrationBuilder.CreateIndex(
                name: "IX_LineasExtracto_IdExtracto",
                table: "LineasExtracto",
                column: "IdExtracto");

            // A unique index on a nullable column makes the link one-to-one. Each movement can be
            // matched by at most one line, and any number of unmatched lines can hold NULL.
            // Storing a second line for an already matched movement fails with a constraint error.
            migrationBuilder.CreateIndex(
                name: "IX_LineasExtracto_IdMovimientoTesoreriaMatch",
                table: "LineasExtracto",
                column: "IdMovimientoTesoreriaMatch",
                unique: true);

            // Not unique, so several lines can share the same document reference.
            migrationBuilder.CreateIndex(
                name: "IX_LineasExtracto_ReferenciaDocumento",
                table: "LineasExtracto",
                column: "ReferenciaDocumento");

            // Non-unique index on the flag, for filtering movements by reconciled state.
            migrationBuilder.CreateIndex(
                name: "IX_MovimientosTesoreria_EstaConciliado",
                table: "MovimientosTesoreria",
                column: "EstaConciliado");

            // Same pattern as the statement index. It covers the IdCuenta foreign key and
            // date-ordered lookups within one account.
            migrationBuilder.CreateIndex(
                name: "IX_MovimientosTesoreria_IdCuenta_FechaOperacion",
                table: "MovimientosTesoreria",
                columns: new[] { "IdCuenta", "FechaOperacion" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first because it references both ExtractosBancarios and
            // MovimientosTesoreria. This is the reverse of the creation order in Up.
            migrationBuilder.DropTable(
                name: "LineasExtracto");

            // This table and MovimientosTesoreria each depend only on CuentasBancarias, so their
            // order relative to each other does not matter.
            migrationBuilder.DropTable(
                name: "ExtractosBancarios");

            migrationBuilder.DropTable(
                name: "MovimientosTesoreria");

            // Dropped last because both ExtractosBancarios and MovimientosTesoreria referenced it.
            migrationBuilder.DropTable(
                name: "CuentasBancarias");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records the EF Core tooling version that produced this model. It does not change the
            // schema.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            // Entity types are named by string, so this metadata does not depend on the current
            // CLR classes. After the key, properties appear in alphabetical order rather than the
            // column order used in Up.
            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.CuentaBancaria", b =>
                {
                    // ValueGeneratedOnAdd matches the AUTOINCREMENT column. EF leaves the key to
                    // the database on insert and reads the generated value back.
                    b.Property<long>("IdCuenta")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Activo")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Banco")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    // The nullable type matches the nullable column in Up, so an account that was
                    // never modified stores NULL here.
                    b.Property<DateTime?>("FechaModificacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<int>("IdCuentaFinanciera")
                        .HasColumnType("INTEGER");

                    // Guid? matches the nullable column. This is why the unique index accepts
                    // repeated account numbers when there is no company.
                    b.Property<Guid?>("IdEmpresa")
                        .HasColumnType("TEXT");

                    // Required but without a max length, so the column is unbounded TEXT.
                    b.Property<string>("IdUsuarioCreacion")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Non-null even when PermiteSobregiro is false. The schema does not link the
                    // two columns.
                    b.Property<decimal>("LimiteSobregiro")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("MonedaCodigo")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroCuenta")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<bool>("PermiteSobregiro")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TipoCuenta")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Titular")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.HasKey("IdCuenta");

                    // Same unique composite index as in Up. The model and the migration must
                    // agree, or the next migration would try to change it.
                    b.HasIndex("IdEmpresa", "NumeroCuenta")
                        .IsUnique();

                    b.ToTable("CuentasBancarias");
                });

            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.ExtractoBancario", b =>
                {
                    b.Property<long>("IdExtracto")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Estado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaDesde")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaHasta")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaImportacionUtc")
                        .HasColumnType("TEXT");

                    // Foreign key column. Its index comes from the composite index declared below,
                    // not from a separate one.
                    b.Property<long>("IdCuenta")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LineasConciliadas")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NombreArchivo")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalCreditos")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalDebitos")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<int>("TotalLineas")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdExtracto");

                    b.HasIndex("IdCuenta", "FechaDesde", "FechaHasta");

                    b.ToTable("ExtractosBancarios");
                });

            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.LineaExtracto", b =>
                {
                    b.Property<long>("IdLinea")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("DescripcionConcepto")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<bool>("EsCredito")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EstaConciliada")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaOperacion")
                        .HasColumnType("TEXT");

                    b.Property<long>("IdExtracto")
                        .HasColumnType("INTEGER");

                    // Nullable long, so a line can exist without a matched movement. This is the
                    // dependent side of the one-to-one link.
                    b.Property<long?>("IdMovimientoTesoreriaMatch")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Monto")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("ReferenciaDocumento")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.HasKey("IdLinea");

                    b.HasIndex("EstaConciliada");

                    b.HasIndex("IdExtracto");

                    // Uniqueness here is what EF reads as the one-to-one shape of the relationship
                    // configured further down.
                    b.HasIndex("IdMovimientoTesoreriaMatch")
                        .IsUnique();

                    b.HasIndex("ReferenciaDocumento");

                    b.ToTable("LineasExtracto");
                });

            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria", b =>
                {
                    b.Property<long>("IdMovimientoTesoreria")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("BeneficiarioOrdenante")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("Concepto")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstaConciliado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("FechaConciliacion")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaOperacion")
                        .HasColumnType("TEXT");

                    b.Property<long>("IdCuenta")
                        .HasColumnType("INTEGER");

                    // Plain nullable property with no relationship configured for it anywhere in
                    // this model.
                    b.Property<long?>("IdLineaExtractoRef")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IdUsuario")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Moneda")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Monto")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoBase")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("ReferenciaBancaria")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    // Six decimal places, matching the TasaCambio column in Up, while the other
                    // decimals keep four.
                    b.Property<decimal>("TasaCambio")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");

                    b.Property<int>("Tipo")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdMovimientoTesoreria");

                    b.HasIndex("EstaConciliado");

                    b.HasIndex("IdCuenta", "FechaOperacion");

                    b.ToTable("MovimientosTesoreria");
                });

            // Relationships are set up in a second pass, after every entity's properties are
            // declared, so both ends already exist. A statement must belong to exactly one
            // account, and the cascade matches the foreign key in Up.
            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.ExtractoBancario", b =>
                {
                    b.HasOne("ZenvaRa.Tesoreria.Shared.Entities.CuentaBancaria", "Cuenta")
                        .WithMany("Extractos")
                        .HasForeignKey("IdCuenta")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Cuenta");
                });

            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.LineaExtracto", b =>
                {
                    // A line must belong to one statement. The cascade matches the database rule,
                    // so deleting a statement deletes its lines.
                    b.HasOne("ZenvaRa.Tesoreria.Shared.Entities.ExtractoBancario", "Extracto")
                        .WithMany("Lineas")
                        .HasForeignKey("IdExtracto")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // One-to-one with the foreign key on the LineaExtracto side. Naming the
                    // dependent type in HasForeignKey tells EF which end holds the key. Without
                    // IsRequired the link is optional, and SetNull matches the database rule in
                    // Up.
                    b.HasOne("ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria", "MovimientoTesoreria")
                        .WithOne("LineaExtracto")
                        .HasForeignKey("ZenvaRa.Tesoreria.Shared.Entities.LineaExtracto", "IdMovimientoTesoreriaMatch")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Extracto");

                    b.Navigation("MovimientoTesoreria");
                });

            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria", b =>
                {
                    // Restrict matches the foreign key in Up. EF does not cascade-delete movements
                    // with their account, and the database refuses the delete while movements
                    // remain.
                    b.HasOne("ZenvaRa.Tesoreria.Shared.Entities.CuentaBancaria", "Cuenta")
                        .WithMany("Movimientos")
                        .HasForeignKey("IdCuenta")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Cuenta");
                });

            // Inverse navigations: an account exposes its statements and movements, a statement
            // its lines, and a movement the single line matched to it.
            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.CuentaBancaria", b =>
                {
                    b.Navigation("Extractos");

                    b.Navigation("Movimientos");
                });

            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.ExtractoBancario", b =>
                {
                    b.Navigation("Lineas");
                });

            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria", b =>
                {
                    b.Navigation("LineaExtracto");
                });
        }
    }
}
