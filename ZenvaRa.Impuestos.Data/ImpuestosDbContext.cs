/*
 * Maps six tax entity types to EF Core tables and sets their keys, unique indexes, required
 * columns, text lengths and decimal precision. Each set is a read-only property that calls
 * Set<T>() on every access, so no setter or field is needed. OnModelCreating runs when EF builds
 * the model, and its rules shape both the schema that migrations create and how values are stored.
 * The only relationship configured here links a withholding receipt to its detail lines, with
 * cascade delete. The other entities reach a company only through their IdEmpresa column.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Impuestos.Shared.Entities;

namespace ZenvaRa.Impuestos.Data
{
    public class ImpuestosDbContext : DbContext
    {
        public ImpuestosDbContext(DbContextOptions<ImpuestosDbContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// EF Core still finds these entity types through the DbSet properties, even though each
        /// getter returns a fresh Set&lt;T&gt;() call rather than a stored set.
        /// </summary>
        public DbSet<ConfiguracionFiscal> ConfiguracionesFiscales => Set<ConfiguracionFiscal>();
        public DbSet<TasaImpositiva> TasasImpositivas => Set<TasaImpositiva>();
        public DbSet<ComprobanteRetencion> ComprobantesRetencion => Set<ComprobanteRetencion>();
        public DbSet<DetalleComprobanteRetencion> DetallesComprobanteRetencion => Set<DetalleComprobanteRetencion>();
        public DbSet<DeclaracionFiscal> DeclaracionesFiscales => Set<DeclaracionFiscal>();
        public DbSet<LibroFiscalRegistro> LibrosFiscales => Set<LibroFiscalRegistro>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The base call comes first, so the entity rules below are applied after it.
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<ConfiguracionFiscal>(entity =>
            {
                entity.HasKey(c => c.IdConfiguracion);
                // One fiscal configuration per company: a second row with the same IdEmpresa is
                // rejected by the unique index when changes are saved.
                entity.HasIndex(c => c.IdEmpresa).IsUnique();
                entity.Property(c => c.RIF_NIT_Fiscal).IsRequired().HasMaxLength(50);
                entity.Property(c => c.RazonSocial).IsRequired().HasMaxLength(200);
                entity.Property(c => c.DireccionFiscal).HasMaxLength(300);
                // Precision 18 with scale 4 allows 14 integer digits and 4 decimals, so the
                // largest value is 99999999999999.9999; the other decimal columns in this model
                // use the same setting.
                entity.Property(c => c.PorcentajeRetencionIvaDefecto).HasPrecision(18, 4);
            });

            modelBuilder.Entity<TasaImpositiva>(entity =>
            {
                entity.HasKey(t => t.IdTasa);
                // Codes are unique per company, not across the table: two companies may both
                // define the same code, but one company cannot repeat it.
                entity.HasIndex(t => new { t.IdEmpresa, t.Codigo }).IsUnique();
                entity.Property(t => t.Codigo).IsRequired().HasMaxLength(50);
                entity.Property(t => t.Descripcion).IsRequired().HasMaxLength(200);
                entity.Property(t => t.Porcentaje).HasPrecision(18, 4);
            });

            modelBuilder.Entity<ComprobanteRetencion>(entity =>
            {
                entity.HasKey(c => c.IdComprobanteRetencion);
                // Receipt numbers follow the same rule: they may repeat across companies but never
                // within one.
                entity.HasIndex(c => new { c.IdEmpresa, c.NumeroComprobanteFiscal }).IsUnique();
                entity.Property(c => c.NumeroComprobanteFiscal).IsRequired().HasMaxLength(50);
                entity.Property(c => c.NombreTercero).IsRequired().HasMaxLength(200);
                entity.Property(c => c.RifTercero).IsRequired().HasMaxLength(50);
                entity.Property(c => c.BaseImponibleTotal).HasPrecision(18, 4);
                entity.Property(c => c.MontoTotalRetenido).HasPrecision(18, 4);

                // Detail lines belong to their receipt: deleting a ComprobanteRetencion also
                // removes its DetalleComprobanteRetencion rows, both for tracked entities and
                // through the database foreign key.
                entity.HasMany(c => c.Detalles)
                      .WithOne(d => d.Comprobante)
                      .HasForeignKey(d => d.IdComprobanteRetencion)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<DetalleComprobanteRetencion>(entity =>
            {
                entity.HasKey(d => d.IdDetalle);
                entity.Property(d => d.TipoDocumentoOrigen).IsRequired().HasMaxLength(50);
                entity.Property(d => d.NumeroFacturaAfectada).IsRequired().HasMaxLength(100);
                entity.Property(d => d.NumeroControlFactura).HasMaxLength(100);
                entity.Property(d => d.MontoTotalFactura).HasPrecision(18, 4);
                entity.Property(d => d.BaseImponible).HasPrecision(18, 4);
                entity.Property(d => d.PorcentajeAlicuota).HasPrecision(18, 4);
                entity.Property(d => d.MontoImpuesto).HasPrecision(18, 4);
                entity.Property(d => d.PorcentajeRetencion).HasPrecision(18, 4);
                entity.Property(d => d.MontoRetenido).HasPrecision(18, 4);
            });

            modelBuilder.Entity<DeclaracionFiscal>(entity =>
            {
                entity.HasKey(d => d.IdDeclaracion);
                // Uniqueness covers all four columns together, so one company and period can hold
                // several declarations that differ in tax type or Quincena, but never two that
                // match on all four values.
                entity.HasIndex(d => new { d.IdEmpresa, d.PeriodoFecha, d.TipoImpuesto, d.Quincena }).IsUnique();
                entity.Property(d => d.DebitoFiscalTotal).HasPrecision(18, 4);
                entity.Property(d => d.CreditoFiscalTotal).HasPrecision(18, 4);
                entity.Property(d => d.RemanenteCreditoPeriodoAnterior).HasPrecision(18, 4);
                entity.Property(d => d.RetencionesSoportadasPeriodo).HasPrecision(18, 4);
                entity.Property(d => d.SaldoAPagar).HasPrecision(18, 4);
                entity.Property(d => d.SaldoAFavorSiguientePeriodo).HasPrecision(18, 4);
                entity.Property(d => d.NumeroCertificadoDeclaracion).HasMaxLength(100);
            });

            modelBuilder.Entity<LibroFiscalRegistro>(entity =>
            {
                // No unique index is configured for book entries, so the schema accepts repeated
                // invoice numbers for the same third party.
                entity.HasKey(l => l.IdRegistro);
                entity.Property(l => l.RifTercero).IsRequired().HasMaxLength(50);
                entity.Property(l => l.NombreTercero).IsRequired().HasMaxLength(200);
                entity.Property(l => l.NumeroFactura).IsRequired().HasMaxLength(100);
                entity.Property(l => l.NumeroControl).HasMaxLength(100);
                // The document type is capped at 20 characters, shorter than the 50 allowed for
                // TipoDocumentoOrigen on receipt detail lines.
                entity.Property(l => l.TipoDocumento).IsRequired().HasMaxLength(20);
                entity.Property(l => l.TotalDocumento).HasPrecision(18, 4);
                entity.Property(l => l.MontoExento).HasPrecision(18, 4);
                entity.Property(l => l.BaseImponible).HasPrecision(18, 4);
                entity.Property(l => l.PorcentajeAlicuota).HasPrecision(18, 4);
                entity.Property(l => l.MontoIva).HasPrecision(18, 4);
                entity.Property(l => l.IvaRetenido).HasPrecision(18, 4);
                // The receipt number is kept as plain text with the same 50-character limit as
                // NumeroComprobanteFiscal, and no foreign key to ComprobanteRetencion is
                // configured for it.
                entity.Property(l => l.NumeroComprobanteRetencion).HasMaxLength(50);
            });
        }
    }
}
