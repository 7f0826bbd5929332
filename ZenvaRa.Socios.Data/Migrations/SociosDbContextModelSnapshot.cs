/*
 * Holds the Entity Framework Core model of SociosDbContext for the migrations tooling, which
 * compares it with the context's current model to work out what the next migration must change.
 * BuildModel declares five entities: shareholders, capital contributions, share-capital
 * configuration, dividend declarations and dividend payments, using the column types INTEGER and
 * TEXT. A first group of blocks defines each entity's columns, key, indexes and table name. A
 * later group adds the foreign keys and the navigation pairs between entities. Entities are named
 * by string rather than by CLR type, so this model does not depend on the entity classes compiling
 * as they are now.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using ZenvaRa.Socios.Data.Data;

#nullable disable

namespace ZenvaRa.Socios.Data.Migrations
{
    /// <summary>
    /// Binds this snapshot to SociosDbContext, so the tooling picks it for that context when a
    /// project holds more than one context.
    /// </summary>
    [DbContext(typeof(SociosDbContext))]
    internal class SociosDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Builds the whole model in one call on the builder it is given; the later relationship
        /// blocks refer to entities by the same names declared earlier.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records which Entity Framework Core version wrote this model, as metadata on the
            // model.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.AporteCapital", b =>
                {
                    // ValueGeneratedOnAdd lets the database assign the key on insert, so a new
                    // contribution is added with the default 0 and gets its real id after saving.
                    b.Property<long>("IdAporte")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("DescripcionBienEspecie")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaAporteUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    // IdActivoFijoRef, IdCuentaBancariaDestino and IdMovimientoFinanzasRef are
                    // nullable plain columns with no relationship configured here, so the database
                    // does not check that they point at existing rows.
                    b.Property<long?>("IdActivoFijoRef")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdCuentaBancariaDestino")
                        .HasColumnType("INTEGER");

                    // Required integer with no relationship in this model; the database accepts
                    // any value here.
                    b.Property<int>("IdCuentaFinancieraDestino")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdSocio")
                        .HasColumnType("INTEGER");

                    // IsRequired maps to a NOT NULL column; inserting a null string fails at the
                    // database.
                    b.Property<string>("IdUsuarioCreacion")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("MonedaCodigo")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    // Precision 18 with scale 4 allows up to 14 digits before the point and 4
                    // after, for example 12345678901234.5678.
                    b.Property<decimal>("Monto")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoBase")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroActaAsamblea")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    // Scale 6 keeps six decimals, one more pair than the amounts, for example
                    // 0.000123.
                    b.Property<decimal>("TasaCambio")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");

                    b.Property<int>("TipoAporte")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("ValorTasacionBien")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    // IdAporte is the sole primary key; the indexes below are not unique, so one
                    // shareholder may hold many contributions on the same date.
                    b.HasKey("IdAporte");

                    b.HasIndex("FechaAporteUtc");

                    b.HasIndex("IdSocio");

                    // Passing a null schema keeps the table in the default schema of the database.
                    b.ToTable("AportesCapital", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.ConfiguracionCapitalSocial", b =>
                {
                    b.Property<long>("IdConfiguracion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The capital figures share the 18,4 decimal shape of the contribution
                    // amounts.
                    b.Property<decimal>("CapitalSocialSuscrito")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FechaUltimaAsambleaUtc")
                        .HasColumnType("TEXT");

                    b.Property<int>("IdCuentaFinancieraCapitalSocial")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IdCuentaFinancieraDividendosPorPagar")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IdCuentaFinancieraRetencionesImpuesto")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IdCuentaFinancieraUtilidadesAcumuladas")
                        .HasColumnType("INTEGER");

                    // Nullable Guid stored as TEXT; a configuration row may exist without a
                    // company.
                    b.Property<Guid?>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<string>("MonedaCodigo")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalAccionesEmitidas")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("ValorNominalPorAccion")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    // Only the key is declared, with no index on IdEmpresa, so the schema does not
                    // limit how many configuration rows a company may have.
                    b.HasKey("IdConfiguracion");

                    b.ToTable("ConfiguracionesCapitalSocial", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.DecretoDividendo", b =>
                {
                    b.Property<long>("IdDecreto")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Estado is stored as its integer value; the meaning of each number lives
                    // outside this model.
                    b.Property<int>("Estado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaDecretoUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<int?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IdUsuarioCreacion")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("MonedaCodigo")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    // The per-share amount keeps six decimals while the total keeps four, so small
                    // per-share values such as 0.012345 are not rounded to four places.
                    b.Property<decimal>("MontoDividendoPorAccion")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoTotalDecretado")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroActaAsamblea")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("PeriodoFiscal")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TasaCambio")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");

                    b.HasKey("IdDecreto");

                    // Composite index is not unique: lookups by company and fiscal period are
                    // indexed, yet the same company may record several declarations for one
                    // period.
                    b.HasIndex("IdEmpresa", "PeriodoFiscal");

                    b.ToTable("DecretosDividendo", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.PagoDividendo", b =>
                {
                    b.Property<long>("IdPagoDividendo")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Share count at the cut-off is stored on the payment itself, so later changes
                    // to the shareholder's share count do not alter it.
                    b.Property<decimal>("CantidadAccionesAlCorte")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<int>("Estado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaPagoUtc")
                        .HasColumnType("TEXT");

                    b.Property<int>("IdCuentaFinancieraOrigen")
                        .HasColumnType("INTEGER");

                    // Foreign key to DecretosDividendo; the relationship and its cascade rule are
                    // set in a later block.
                    b.Property<long>("IdDecreto")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdSocio")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("MontoBrutoDividendo")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoRetenidoImpuesto")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("NetoPagado")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    // Precision 5 with scale 2 holds values up to 999.99, for example 15.00.
                    b.Property<decimal>("PorcentajeRetencion")
                        .HasPrecision(5, 2)
                        .HasColumnType("TEXT");

                    // Required, at most 64 characters, with no index, so the schema does not
                    // enforce unique payment references.
                    b.Property<string>("ReferenciaPago")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    // Surrogate key; uniqueness of the business pair is enforced by the index
                    // below.
                    b.HasKey("IdPagoDividendo");

                    b.HasIndex("IdSocio");

                    // Unique pair (IdDecreto, IdSocio) allows at most one payment per shareholder
                    // for each declaration; a second insert for the same pair fails at the
                    // database.
                    b.HasIndex("IdDecreto", "IdSocio")
                        .IsUnique();

                    b.ToTable("PagosDividendos", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.Socio", b =>
                {
                    b.Property<long>("IdSocio")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Booleans are stored as INTEGER columns.
                    b.Property<bool>("Activo")
                        .HasColumnType("INTEGER");

                    // Share count uses a decimal with four places rather than an integer, so
                    // fractional shares such as 10.5 can be stored.
                    b.Property<decimal>("CantidadAcciones")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("Direccion")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("Email")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FechaModificacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<string>("IdUsuarioCreacion")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("IdentificacionFiscal")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("NombreCompleto")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    // Same 5,2 shape as the withholding percentage, so up to 999.99.
                    b.Property<decimal>("PorcentajeParticipacion")
                        .HasPrecision(5, 2)
                        .HasColumnType("TEXT");

                    b.Property<string>("Telefono")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<bool>("TieneDerechoVoto")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdSocio");

                    // Unique pair (IdEmpresa, IdentificacionFiscal): within one company two
                    // shareholders cannot share a tax identification.
                    b.HasIndex("IdEmpresa", "IdentificacionFiscal")
                        .IsUnique();

                    b.ToTable("Socios", (string)null);
                });

            // Relationship pass: these blocks reopen entities declared above to add foreign keys
            // and navigations only.
            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.AporteCapital", b =>
                {
                    // Restrict means deleting a shareholder who still has contributions is refused
                    // instead of removing those contributions.
                    b.HasOne("ZenvaRa.Socios.Shared.Entities.Socio", "Socio")
                        .WithMany("Aportes")
                        .HasForeignKey("IdSocio")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // Names the reference navigation on the contribution; the matching collection
                    // Aportes is declared in the last block.
                    b.Navigation("Socio");
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.PagoDividendo", b =>
                {
                    // Cascade means deleting a dividend declaration also deletes all of its
                    // payments.
                    b.HasOne("ZenvaRa.Socios.Shared.Entities.DecretoDividendo", "Decreto")
                        .WithMany("Pagos")
                        .HasForeignKey("IdDecreto")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Restrict here, together with the cascade above, means a shareholder with
                    // payments cannot be deleted, while their payments still vanish if the
                    // declaration is deleted.
                    b.HasOne("ZenvaRa.Socios.Shared.Entities.Socio", "Socio")
                        .WithMany("PagosDividendos")
                        .HasForeignKey("IdSocio")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // Both reference navigations are listed so each payment links to its
                    // declaration and its shareholder.
                    b.Navigation("Decreto");

                    b.Navigation("Socio");
                });

            // Declares the collection side of the declaration to payments relationship set up in
            // the payment block.
            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.DecretoDividendo", b =>
                {
                    b.Navigation("Pagos");
                });

            // Declares the shareholder's two collections, the inverse sides of the contribution
            // and payment relationships above.
            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.Socio", b =>
                {
                    b.Navigation("Aportes");

                    b.Navigation("PagosDividendos");
                });
#pragma warning restore 612, 618
        }
    }
}
