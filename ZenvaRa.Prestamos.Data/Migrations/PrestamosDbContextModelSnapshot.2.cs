/*
 * Records the EF Core model of PrestamosDbContext as of the latest migration, mapped to SQLite;
 * the migration tools compare it with the current model to work out the next migration. BuildModel
 * first declares, for each entity, its columns with their SQLite types, its key, its indexes and
 * its table name. Later blocks then add the relationships and navigations among Prestamo,
 * CuotaAmortizacion and PagoCuotaPrestamo. Decimals, dates and the Guid become TEXT columns, while
 * ints, longs and bools become INTEGER.
 */
using System;
using ZenvaRa.Prestamos.Data.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ZenvaRa.Prestamos.Data.Migrations
{
    [DbContext(typeof(PrestamosDbContext))]
    partial class PrestamosDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entity types are named by string, and properties by name and CLR type, so this block
        /// holds the recorded shape of the model whatever the entity classes contain now.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This annotation stores the EF Core version that wrote the snapshot.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            // After the key, properties are listed in alphabetical order, not in the order
            // PrestamosDbContext configures them.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", b =>
                {
                    b.Property<long>("IdCuota")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // In SQLite, decimals are kept as TEXT, which preserves their exact digits;
                    // the 18,4 precision stays in the model, but the TEXT column itself does not
                    // limit the digits.
                    b.Property<decimal>("CuotaTotalProgramada")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    // The bool is stored as an INTEGER holding 0 or 1.
                    b.Property<bool>("EstaPagada")
                        .HasColumnType("INTEGER");

                    // A nullable DateTime maps to a TEXT column that accepts null; non-nullable
                    // dates such as FechaVencimiento are NOT NULL.
                    b.Property<DateTime?>("FechaLiquidacionTotal")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaVencimiento")
                        .HasColumnType("TEXT");

                    // This is the foreign key column for the loan; the relationship itself is
                    // declared in a later block for this same entity.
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

                    // This is the same unique pair as in PrestamosDbContext, so the migrations
                    // create a unique index over both columns together.
                    b.HasIndex("IdPrestamo", "NumeroCuota")
                        .IsUnique();

                    b.ToTable("CuotasAmortizacion");
                });

            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.PagoCuotaPrestamo", b =>
                {
                    b.Property<long>("IdPagoCuota")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaPagoUtc")
                        .HasColumnType("TEXT");

                    // IdCuentaBancaria and IdMovimientoFinanzasRef are plain columns with no
                    // relationship in this model, so the database does not check what they refer
                    // to.
                    b.Property<int>("IdCuentaBancaria")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdCuota")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdPrestamo")
                        .HasColumnType("INTEGER");

                    // IsRequired with no maximum length gives a NOT NULL TEXT column of any
                    // length.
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

                    // The exchange rate keeps six decimal places, matching
                    // TasaInteresAnualPorcentual in Prestamos.
                    b.Property<decimal>("TasaCambio")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");

                    b.HasKey("IdPagoCuota");

                    b.HasIndex("FechaPagoUtc");

                    b.HasIndex("IdCuota");

                    b.HasIndex("IdPrestamo");

                    b.ToTable("PagosCuotas");
                });

            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.Prestamo", b =>
                {
                    b.Property<long>("IdPrestamo")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CantidadCuotasTotal")
                        .HasColumnType("INTEGER");

                    // Estado, MetodoAmortizacion, Periodicidad, TipoPrestamo and TipoTasa are all
                    // stored as INTEGER columns.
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

                    // The four financial account ids are non-nullable ints with no foreign key, so
                    // each loan row needs a value, but the database does not check what it refers
                    // to.
                    b.Property<int>("IdCuentaFinancieraBanco")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IdCuentaFinancieraIntereses")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IdCuentaFinancieraMora")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IdCuentaFinancieraPrincipal")
                        .HasColumnType("INTEGER");

                    // Guid? is stored as TEXT; IdEmpresa may be null and still takes part in the
                    // IdEmpresa and Estado index.
                    b.Property<Guid?>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<int?>("IdMovimientoFinanzasDesembolso")
                        .HasColumnType("INTEGER");

                    // IdPrestamoOrigen and IdTercero are nullable longs that only have indexes; no
                    // relationship below covers them.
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

                    // IdEmpresa leads this index, so it serves filters on the company alone or on
                    // company and state together.
                    b.HasIndex("IdEmpresa", "Estado");

                    b.ToTable("Prestamos");
                });

            // A second Entity call with the same type name adds to that entity instead of defining
            // a new one; here it adds the relationship to Prestamo.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", b =>
                {
                    // IsRequired follows from the non-nullable long IdPrestamo: each installment
                    // must reference an existing loan, and deleting the loan removes its
                    // installment rows.
                    b.HasOne("ZenvaRa.Prestamos.Shared.Entities.Prestamo", "Prestamo")
                        .WithMany("Cuotas")
                        .HasForeignKey("IdPrestamo")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Prestamo");
                });

            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.PagoCuotaPrestamo", b =>
                {
                    // Restrict on both payment foreign keys makes the database refuse to delete an
                    // installment or a loan that still has payments. So a loan with any payment
                    // cannot be removed through the cascade above.
                    b.HasOne("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", "Cuota")
                        .WithMany("Pagos")
                        .HasForeignKey("IdCuota")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("ZenvaRa.Prestamos.Shared.Entities.Prestamo", "Prestamo")
                        .WithMany("Pagos")
                        .HasForeignKey("IdPrestamo")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // These Navigation calls name the properties that expose each relationship:
                    // Cuota and Prestamo on the payment, Pagos on the installment, and Cuotas and
                    // Pagos on the loan.
                    b.Navigation("Cuota");

                    b.Navigation("Prestamo");
                });

            // This is the inverse side of the payment-to-installment relationship, reached through
            // Pagos.
            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.CuotaAmortizacion", b =>
                {
                    b.Navigation("Pagos");
                });

            modelBuilder.Entity("ZenvaRa.Prestamos.Shared.Entities.Prestamo", b =>
                {
                    // The loan exposes both its installments and its payments directly, matching
                    // the two relationships declared above.
                    b.Navigation("Cuotas");

                    b.Navigation("Pagos");
                });
#pragma warning restore 612, 618
        }
    }
}
