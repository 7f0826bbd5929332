/*
 * Describes, for the ImpuestosDbContext, the full relational model of six tax entities:
 * withholding vouchers and their lines, per-company fiscal settings, tax returns, fiscal ledger
 * rows and tax rates. Each entity is declared by its full type name with its columns, key, indexes
 * and table, using the SQLite storage classes INTEGER and TEXT. Relationships are declared only
 * after every entity's columns exist, so the voucher-to-line link can point at both tables. EF
 * Core compares this model against the context's current model when a migration is added, and the
 * difference becomes the new migration.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ZenvaRa.Impuestos.Data;

#nullable disable

namespace ZenvaRa.Impuestos.Data.Migrations
{
    /// <summary>
    /// The attribute binds this snapshot to ImpuestosDbContext, which is how the migrations tooling
    /// finds the model recorded for that context.
    /// </summary>
    [DbContext(typeof(ImpuestosDbContext))]
    internal class ImpuestosDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are named by strings instead of CLR types, so the recorded model stays valid
        /// even if the entity classes later change or are renamed.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // Records which EF Core version produced this model; the tooling reads it when
            // comparing models.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            // Withholding voucher header; its lines live in DetallesComprobanteRetencion and are
            // linked at the end of BuildModel.
            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.ComprobanteRetencion", b =>
            {
                // ValueGeneratedOnAdd means the database assigns this key on insert, so new
                // entities are saved with the default value and read back the assigned number.
                b.Property<long>("IdComprobanteRetencion")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                // Decimals are stored as TEXT so the exact digits survive; precision (18, 4)
                // allows 18 significant digits with 4 after the point, e.g. 12345678901234.5678.
                b.Property<decimal>("BaseImponibleTotal")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<long>("CreadoPor")
                    .HasColumnType("INTEGER");

                b.Property<int>("Estado")
                    .HasColumnType("INTEGER");

                // DateTime values are kept as TEXT, since SQLite has no native date type.
                b.Property<DateTime>("FechaCreacion")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("FechaEmision")
                    .HasColumnType("TEXT");

                // Company identifier stored as TEXT; it appears in most of the unique indexes
                // below, so uniqueness is scoped per company.
                b.Property<Guid>("IdEmpresa")
                    .HasColumnType("TEXT");

                // Nullable int, so a voucher may exist without a finance movement reference; note
                // it is int while the other ids here are long.
                b.Property<int?>("IdMovimientoFinanzasRef")
                    .HasColumnType("INTEGER");

                b.Property<long>("IdTercero")
                    .HasColumnType("INTEGER");

                b.Property<decimal>("MontoTotalRetenido")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                // IsRequired makes the column NOT NULL, and HasMaxLength records a 200 character
                // limit in the model.
                b.Property<string>("NombreTercero")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<string>("NumeroComprobanteFiscal")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("PeriodoFecha")
                    .HasColumnType("TEXT");

                b.Property<string>("RifTercero")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<int>("TipoOperacion")
                    .HasColumnType("INTEGER");

                b.Property<int>("TipoRetencion")
                    .HasColumnType("INTEGER");

                b.HasKey("IdComprobanteRetencion");

                // A voucher number may repeat across companies but not within one; saving a second
                // (IdEmpresa, NumeroComprobanteFiscal) pair makes SaveChanges fail with a
                // DbUpdateException.
                b.HasIndex("IdEmpresa", "NumeroComprobanteFiscal")
                    .IsUnique();

                // The null argument means no schema is set for the table.
                b.ToTable("ComprobantesRetencion", (string)null);
            });

            // Fiscal settings per company, read alongside the other entities through IdEmpresa.
            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.ConfiguracionFiscal", b =>
            {
                b.Property<long>("IdConfiguracion")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("CalendarioRetenciones")
                    .HasColumnType("INTEGER");

                b.Property<long>("CreadoPor")
                    .HasColumnType("INTEGER");

                b.Property<string>("DireccionFiscal")
                    .IsRequired()
                    .HasMaxLength(300)
                    .HasColumnType("TEXT");

                // Booleans are stored as INTEGER, 0 for false and 1 for true.
                b.Property<bool>("EsAgenteRetencion")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("FechaCreacion")
                    .HasColumnType("TEXT");

                b.Property<Guid>("IdEmpresa")
                    .HasColumnType("TEXT");

                b.Property<decimal>("PorcentajeRetencionIvaDefecto")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<string>("RIF_NIT_Fiscal")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("RazonSocial")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<int>("TipoContribuyente")
                    .HasColumnType("INTEGER");

                b.HasKey("IdConfiguracion");

                // Unique on IdEmpresa alone, so each company can have at most one configuration
                // row.
                b.HasIndex("IdEmpresa")
                    .IsUnique();

                b.ToTable("ConfiguracionesFiscales", (string)null);
            });

            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.DeclaracionFiscal", b =>
            {
                // Tax return, one per company, period, tax type and optional fortnight, per the
                // unique index below.
                b.Property<long>("IdDeclaracion")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<long>("CreadoPor")
                    .HasColumnType("INTEGER");

                b.Property<decimal>("CreditoFiscalTotal")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("DebitoFiscalTotal")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<int>("Estado")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("FechaCreacion")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("FechaPresentacion")
                    .HasColumnType("TEXT");

                b.Property<Guid>("IdEmpresa")
                    .HasColumnType("TEXT");

                b.Property<int?>("IdMovimientoFinanzasRef")
                    .HasColumnType("INTEGER");

                // Nullable, unlike CreadoPor, so a return that was never modified keeps NULL here.
                b.Property<long?>("ModificadoPor")
                    .HasColumnType("INTEGER");

                // No IsRequired, so the certificate number is a nullable column and may be absent
                // until one is recorded.
                b.Property<string>("NumeroCertificadoDeclaracion")
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("PeriodoFecha")
                    .HasColumnType("TEXT");

                // Nullable, so a return can be stored with or without a fortnight number.
                b.Property<int?>("Quincena")
                    .HasColumnType("INTEGER");

                b.Property<decimal>("RemanenteCreditoPeriodoAnterior")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("RetencionesSoportadasPeriodo")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("SaldoAFavorSiguientePeriodo")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("SaldoAPagar")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<int>("TipoImpuesto")
                    .HasColumnType("INTEGER");

                b.HasKey("IdDeclaracion");

                // In SQLite, NULLs count as distinct in a unique index, so two returns with the
                // same company, period and tax type and a NULL Quincena are not rejected by this
                // index; only rows with equal non-null Quincena values conflict.
                b.HasIndex("IdEmpresa", "PeriodoFecha", "TipoImpuesto", "Quincena")
                    .IsUnique();

                b.ToTable("DeclaracionesFiscales", (string)null);
            });

            // Line of a withholding voucher, each tied to one ComprobanteRetencion through
            // IdComprobanteRetencion.
            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.DetalleComprobanteRetencion", b =>
            {
                b.Property<long>("IdDetalle")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<decimal>("BaseImponible")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("FechaFactura")
                    .HasColumnType("TEXT");

                // Foreign key column for the relationship declared at the end of BuildModel; it is
                // long to match the parent key.
                b.Property<long>("IdComprobanteRetencion")
                    .HasColumnType("INTEGER");

                // Together with TipoDocumentoOrigen this identifies the source document; no
                // foreign key is declared for it, so the database does not check it.
                b.Property<Guid>("IdDocumentoOrigen")
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoImpuesto")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoRetenido")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoTotalFactura")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<string>("NumeroControlFactura")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                b.Property<string>("NumeroFacturaAfectada")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                b.Property<decimal>("PorcentajeAlicuota")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("PorcentajeRetencion")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<string>("TipoDocumentoOrigen")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.HasKey("IdDetalle");

                // Non-unique index on the foreign key, so loading the lines of one voucher does
                // not scan the whole table.
                b.HasIndex("IdComprobanteRetencion");

                b.ToTable("DetallesComprobanteRetencion", (string)null);
            });

            // Ledger row; one table holds both ledger kinds, told apart by EsLibroVentas, and it
            // has no unique index besides the key.
            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.LibroFiscalRegistro", b =>
            {
                b.Property<long>("IdRegistro")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<decimal>("BaseImponible")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<bool>("EsLibroVentas")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("FechaDocumento")
                    .HasColumnType("TEXT");

                b.Property<Guid>("IdEmpresa")
                    .HasColumnType("TEXT");

                b.Property<decimal>("IvaRetenido")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoExento")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<decimal>("MontoIva")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<string>("NombreTercero")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                // Not required, so rows without a withholding voucher store NULL.
                b.Property<string>("NumeroComprobanteRetencion")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("NumeroControl")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                b.Property<string>("NumeroFactura")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                // NumeroOperacion carries no index or uniqueness rule, so nothing in the database
                // stops repeated numbers within a period.
                b.Property<int>("NumeroOperacion")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("PeriodoFecha")
                    .HasColumnType("TEXT");

                b.Property<decimal>("PorcentajeAlicuota")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<string>("RifTercero")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("TipoDocumento")
                    .IsRequired()
                    .HasMaxLength(20)
                    .HasColumnType("TEXT");

                b.Property<decimal>("TotalDocumento")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.HasKey("IdRegistro");

                b.ToTable("LibrosFiscales", (string)null);
            });

            // Tax rate scoped per company, optionally tied to finance accounts.
            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.TasaImpositiva", b =>
            {
                b.Property<long>("IdTasa")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<bool>("Activo")
                    .HasColumnType("INTEGER");

                b.Property<string>("Codigo")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<long>("CreadoPor")
                    .HasColumnType("INTEGER");

                b.Property<string>("Descripcion")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<bool>("EsRetencion")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("FechaCreacion")
                    .HasColumnType("TEXT");

                // Both account ids are nullable ints with no foreign key declared, so a rate can
                // exist without linked accounts.
                b.Property<int?>("IdCuentaFinancieraCredito")
                    .HasColumnType("INTEGER");

                b.Property<int?>("IdCuentaFinancieraPasivo")
                    .HasColumnType("INTEGER");

                b.Property<Guid>("IdEmpresa")
                    .HasColumnType("TEXT");

                b.Property<decimal>("Porcentaje")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<int>("Tipo")
                    .HasColumnType("INTEGER");

                b.HasKey("IdTasa");

                // A rate code is unique within a company; the same code may be reused by another
                // company.
                b.HasIndex("IdEmpresa", "Codigo")
                    .IsUnique();

                b.ToTable("TasasImpositivas", (string)null);
            });

            // A second Entity call for the same name adds to the entity already declared above,
            // here only its relationship.
            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.DetalleComprobanteRetencion", b =>
            {
                // One voucher has many lines; the required foreign key rules out orphan lines, and
                // Cascade deletes a voucher's lines when the voucher itself is deleted.
                b.HasOne("ZenvaRa.Impuestos.Shared.Entities.ComprobanteRetencion", "Comprobante")
                    .WithMany("Detalles")
                    .HasForeignKey("IdComprobanteRetencion")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Names the line's reference to its parent as Comprobante, so both ends of the
                // relationship map to navigation properties.
                b.Navigation("Comprobante");
            });

            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.ComprobanteRetencion", b =>
            {
                // Declares Detalles as the collection side of the same relationship, matching the
                // WithMany call above.
                b.Navigation("Detalles");
            });
#pragma warning restore 612, 618
        }
    }
}
