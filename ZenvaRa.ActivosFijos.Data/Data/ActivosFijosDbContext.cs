/*
 * Defines the Entity Framework Core model for fixed assets, their categories and their monthly
 * depreciation records, and supplies a SQLite-backed context for design-time tooling.
 * OnModelCreating maps each entity to its table and sets keys, text lengths, decimal precision and
 * indexes. It links category to asset with deletes restricted, and asset to depreciation history
 * with deletes cascaded. The migrations snapshot has to match this configuration, so any change
 * here needs a new migration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using ZenvaRa.ActivosFijos.Shared.Entities;

namespace ZenvaRa.ActivosFijos.Data.Data;

public class ActivosFijosDbContext : DbContext
{
    public ActivosFijosDbContext(DbContextOptions<ActivosFijosDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// The DbContext base constructor fills these sets at runtime, so the null-forgiving
    /// initialisers only quiet nullable warnings.
    /// </summary>
    public DbSet<CategoriaActivoFijo> Categorias { get; set; } = null!;
    public DbSet<ActivoFijo> Activos { get; set; } = null!;
    public DbSet<HistoricoDepreciacion> HistoricosDepreciacion { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<CategoriaActivoFijo>(entity =>
        {
            entity.ToTable("CategoriasActivoFijo");
            entity.HasKey(e => e.IdCategoria);
            entity.Property(e => e.IdCategoria).ValueGeneratedOnAdd();
            entity.Property(e => e.Nombre).HasMaxLength(100).IsRequired();
            // Precision 5,2 holds values up to 999.99, so a 12.5 percent rate is stored as 12.50.
            entity.Property(e => e.PorcentajeDepreciacionAnual).HasPrecision(5, 2);

            // Not unique, so two categories of the same company may share a name.
            entity.HasIndex(e => new { e.IdEmpresa, e.Nombre });
        });

        modelBuilder.Entity<ActivoFijo>(entity =>
        {
            entity.ToTable("ActivosFijos");
            entity.HasKey(e => e.IdActivo);
            entity.Property(e => e.IdActivo).ValueGeneratedOnAdd();
            entity.Property(e => e.CodigoPlacaSerial).HasMaxLength(64).IsRequired();
            entity.Property(e => e.Descripcion).HasMaxLength(256).IsRequired();
            entity.Property(e => e.MarcaModelo).HasMaxLength(128);
            entity.Property(e => e.CostoAdquisicion).HasPrecision(18, 4);
            entity.Property(e => e.ValorResidualEstimado).HasPrecision(18, 4);
            entity.Property(e => e.MonedaCodigo).HasMaxLength(10).IsRequired();
            entity.Property(e => e.Ubicacion).HasMaxLength(128);
            entity.Property(e => e.CustodioResponsable).HasMaxLength(128);

            // Restrict makes deleting a category fail while any asset still references it.
            entity.HasOne(e => e.Categoria)
                .WithMany(c => c.Activos)
                .HasForeignKey(e => e.IdCategoria)
                .OnDelete(DeleteBehavior.Restrict);

            // A plate or serial code must be unique within a company, but the same code may repeat
            // across companies.
            entity.HasIndex(e => new { e.IdEmpresa, e.CodigoPlacaSerial }).IsUnique();
            entity.HasIndex(e => e.IdCategoria);
            entity.HasIndex(e => e.Estado);
        });

        modelBuilder.Entity<HistoricoDepreciacion>(entity =>
        {
            entity.ToTable("HistoricosDepreciacion");
            entity.HasKey(e => e.IdDepreciacion);
            entity.Property(e => e.IdDepreciacion).ValueGeneratedOnAdd();
            entity.Property(e => e.CuotaMensualDepreciada).HasPrecision(18, 4);
            entity.Property(e => e.DepreciacionAcumuladaCorte).HasPrecision(18, 4);
            entity.Property(e => e.ValorEnLibrosCorte).HasPrecision(18, 4);

            // Cascade removes an asset's depreciation rows when the asset itself is deleted.
            entity.HasOne(e => e.Activo)
                .WithMany(a => a.HistoricoDepreciaciones)
                .HasForeignKey(e => e.IdActivo)
                .OnDelete(DeleteBehavior.Cascade);

            // At most one depreciation row per asset per period date, so a second run for the same
            // period conflicts instead of adding a duplicate.
            entity.HasIndex(e => new { e.IdActivo, e.PeriodoFecha }).IsUnique();
            entity.HasIndex(e => e.PeriodoFecha);
        });
    }
}

internal sealed class ActivosFijosDbContextFactory : IDesignTimeDbContextFactory<ActivosFijosDbContext>
{
    /// <summary>
    /// EF Core tools call this instead of the application's configuration, for example when adding
    /// migrations; it ignores args and always points at the same SQLite file in the temp folder.
    /// </summary>
    public ActivosFijosDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<ActivosFijosDbContext>();
        var dbPath = Path.Combine(Path.GetTempPath(), "zenvara_activosfijos_design_time.db");
        optionsBuilder.UseSqlite($"Data Source={dbPath}");
        return new ActivosFijosDbContext(optionsBuilder.Options);
    }
}
