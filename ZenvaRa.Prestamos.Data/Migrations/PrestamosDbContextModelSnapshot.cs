/*
 * Holds EF Core's record of the current model for PrestamosDbContext. When a new migration is
 * added, EF Core compares the live model against this snapshot and emits only the differences. Its
 * contents match InitialCreate's BuildTargetModel entry for entry, so the database built by that
 * migration and this record agree. If the snapshot is edited by hand so it no longer matches, the
 * next migration will contain wrong or missing operations.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ZenvaRa.Prestamos.Data.Data;
using ZenvaRa.Prestamos.Shared.Entities;

#nullable disable

namespace ZenvaRa.Prestamos.Data.Migrations
{
    [DbContext(typeof(PrestamosDbContext))]
    partial class PrestamosDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// BuildModel replays every entity, property, key, index and relationship as plain strings,
        /// so comparing it against the model works without the entity classes.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Stores the EF Core release the snapshot was built with, alongside the model.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            // The installment entity's columns and precisions here must stay in line with the
            // CuotasAmortizacion table, or the next migration will try to alter them.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", b =>
            {
                // The key is generated on add, which matches the AUTOINCREMENT column.
                b.Property<long>("IdCuota")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                // Every decimal property records HasPrecision. Without it, the next comparison
                // would register a change in each column's precision and scale.
                b.Property<decimal>("CuotaTotalProgramada")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<bool>("EstaPagada")
                    .HasColumnType("INTEGER");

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

                // This unique pair is what rejects a duplicate NumeroCuota within one loan. Its
                // leading IdPrestamo column also serves the foreign key.
                b.HasIndex("IdPrestamo", "NumeroCuota")
                    .IsUnique();

                b.ToTable("CuotasAmortizacion");
            });

            // The PagoCuotaPrestamo entity is mapped to the PagosCuotas table by the ToTable call
            // below.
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

                // TasaCambio keeps scale 6, which differs from the scale-4 amount columns.
                b.Property<decimal>("TasaCambio")
                    .HasPrecision(18, 6)
                    .HasColumnType("TEXT");

                // The key and the three single-column indexes match those created in Up.
                b.HasKey("IdPagoCuota");

                b.HasIndex("FechaPagoUtc");

                b.HasIndex("IdCuota");

                b.HasIndex("IdPrestamo");

                b.ToTable("PagosCuotas");
            });

            // The loan entity comes last but is the principal of every relationship configured
            // below.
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

                // A nullable Guid key stored as TEXT.
                b.Property<Guid?>("IdEmpresa")
                    .HasColumnType("TEXT");

                b.Property<int?>("IdMovimientoFinanzasDesembolso")
                    .HasColumnType("INTEGER");

                // IdPrestamoOrigen and IdTercero are plain nullable properties with indexes and no
                // relationship, so no foreign key is emitted for them.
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

                // Column order matters here: reversing it would count as an index change and
                // appear in the next migration.
                b.HasIndex("IdEmpresa", "Estado");

                b.ToTable("Prestamos");
            });

            // Relationships are recorded after all three entities exist, so every principal they
            // name is already defined.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", b =>
            {
                // A required relationship with cascade delete from loan to installments. Changing
                // the delete behavior here without a migration would leave the database and the
                // model out of step.
                b.HasOne("ZenvaRa.Prestamos.Shared.Entities.Prestamo", "Prestamo")
                    .WithMany("Cuotas")
                    .HasForeignKey("IdPrestamo")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Prestamo");
            });

            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.PagoCuotaPrestamo", b =>
            {
                // Both payment relationships use Restrict, so a payment row blocks deleting its
                // installment and its loan.
                b.HasOne("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", "Cuota")
                    .WithMany("Pagos")
                    .HasForeignKey("IdCuota")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                // This is the second relationship from payments to loans, alongside the one that
                // passes through the installment.
                b.HasOne("ZenvaRa.Prestamos.Shared.Entities.Prestamo", "Prestamo")
                    .WithMany("Pagos")
                    .HasForeignKey("IdPrestamo")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                b.Navigation("Cuota");

                b.Navigation("Prestamo");
            });

            // The collection navigations are registered only after both sides of their
            // relationships exist.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", b =>
            {
                b.Navigation("Pagos");
            });

            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.Prestamo", b =>
            {
                b.Navigation("Cuotas");

                b.Navigation("Pagos");
            });
#pragma warning restore 612, 618
        }
    }
}
