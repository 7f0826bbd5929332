/*
 * Records the complete EF Core model of TesoreriaDbContext so that the migrations tooling can
 * compare the current OnModelCreating result against it and emit only the difference as a new
 * migration. BuildModel first declares each entity's columns, key, indexes and table, then wires
 * the relationships in separate blocks, and finally lists the principal-side navigations. Column
 * types follow the SQLite provider: keys, integers and booleans become INTEGER, while strings,
 * dates, GUIDs and decimals become TEXT. Changing this model by hand changes what the next
 * migration treats as the existing schema.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ZenvaRa.Tesoreria.Data.Data;

#nullable disable

namespace ZenvaRa.Tesoreria.Data.Migrations
{
    [DbContext(typeof(TesoreriaDbContext))]
    partial class TesoreriaDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are declared in alphabetical order of full type name, and relationships are
        /// added only after all four entities exist.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.CuentaBancaria", b =>
                {
                    // The database assigns the value on insert; a key left at 0 tells EF that the
                    // entity is new and has no value yet.
                    b.Property<long>("IdCuenta")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Booleans are kept as INTEGER 0 or 1.
                    b.Property<bool>("Activo")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Banco")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // DateTime is stored as TEXT, so range filters and ordering compare strings.
                    // That matches time order only while every value shares the provider's fixed
                    // text format.
                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FechaModificacionUtc")
                        .HasColumnType("TEXT");

                    // Plain column with no relationship in this model, so the database checks
                    // nothing about the value.
                    b.Property<int>("IdCuentaFinanciera")
                        .HasColumnType("INTEGER");

                    // IdEmpresa is nullable, and SQLite treats NULLs as distinct in unique
                    // indexes. The unique IdEmpresa+NumeroCuenta index therefore does not stop two
                    // accounts without a company from sharing a number.
                    b.Property<Guid?>("IdEmpresa")
                        .HasColumnType("TEXT");

                    // SQLite does not enforce declared TEXT lengths, so the HasMaxLength limits
                    // throughout this model are not checked by the database.
                    b.Property<string>("IdUsuarioCreacion")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Decimals are stored as TEXT because SQLite has no exact decimal type; the
                    // 18,4 precision is kept as model metadata.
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

                    // No separate index exists on this foreign key because the composite index on
                    // IdCuenta, FechaDesde and FechaHasta starts with it and covers foreign-key
                    // lookups.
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

                    // An equality on IdCuenta followed by a range on FechaDesde can use this index
                    // to find an account's statements for a period.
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

                    // Nullable, so a line can exist without a matched movement. The unique index
                    // below still allows many lines to hold null, because SQLite treats NULLs as
                    // distinct.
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

                    // Index on the foreign key to the statement. Unlike the account foreign keys,
                    // it is not the leading column of any other index, so it stands alone.
                    b.HasIndex("IdExtracto");

                    // Unique because the link is one-to-one: a second line pointing at the same
                    // movement fails on insert or update.
                    b.HasIndex("IdMovimientoTesoreriaMatch")
                        .IsUnique();

                    // Non-unique, so several lines may carry the same document reference while
                    // lookups by it avoid a scan.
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

                    // Plain column, not a foreign key. The line-to-movement link is held only by
                    // LineaExtracto.IdMovimientoTesoreriaMatch, and nothing in the schema keeps
                    // this value in step with it.
                    b.Property<long?>("IdLineaExtractoRef")
                        .HasColumnType("INTEGER");

                    // Another plain reference column with no relationship or index, so its value
                    // is not checked by the database.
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

                    // Six decimals here against four for amounts, so MontoBase is rounded to four
                    // places when stored even if the rate carries six.
                    b.Property<decimal>("TasaCambio")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");

                    b.Property<int>("Tipo")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdMovimientoTesoreria");

                    // Lets queries filter movements by EstaConciliado without scanning the whole
                    // table.
                    b.HasIndex("EstaConciliado");

                    // Because IdCuenta leads this index, it also covers the foreign-key lookups,
                    // which is why no single-column IdCuenta index appears.
                    b.HasIndex("IdCuenta", "FechaOperacion");

                    b.ToTable("MovimientosTesoreria");
                });

            // A required relationship with cascade: deleting an account deletes its statements,
            // and the next block cascades on to their lines.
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
                    b.HasOne("ZenvaRa.Tesoreria.Shared.Entities.ExtractoBancario", "Extracto")
                        .WithMany("Lineas")
                        .HasForeignKey("IdExtracto")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // SetNull on an optional one-to-one: deleting a movement clears the matching
                    // line's IdMovimientoTesoreriaMatch and keeps the line. The line's
                    // EstaConciliada is a separate column that the database leaves unchanged.
                    b.HasOne("ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria", "MovimientoTesoreria")
                        .WithOne("LineaExtracto")
                        .HasForeignKey("ZenvaRa.Tesoreria.Shared.Entities.LineaExtracto", "IdMovimientoTesoreriaMatch")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Extracto");

                    b.Navigation("MovimientoTesoreria");
                });

            modelBuilder.Entity("ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria", b =>
                {
                    // Restrict blocks deleting an account that still has movements, even though
                    // its statements would cascade. Once the movements are gone, the account's
                    // statements and lines are deleted with it.
                    b.HasOne("ZenvaRa.Tesoreria.Shared.Entities.CuentaBancaria", "Cuenta")
                        .WithMany("Movimientos")
                        .HasForeignKey("IdCuenta")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Cuenta");
                });

            // Principal-side collections matching the Cuenta references declared on
            // ExtractoBancario and MovimientoTesoreria above.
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
                    // Reference back to the one line matched to this movement, or null when no
                    // line points at it.
                    b.Navigation("LineaExtracto");
                });
#pragma warning restore 612, 618
        }
    }
}
