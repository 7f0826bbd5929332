using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ZenvaRa.Socios.Shared.Entities;

namespace ZenvaRa.Socios.Data.Data;

/// <summary>
/// Contexto Entity Framework Core para acceso a la base de datos SQLite del módulo de Socios.
/// Configura el modelo de datos completo de la trazabilidad legal de participaciones,
/// aportes y dividendos, incluyendo índices, restricciones de integridad y borrado en cascada.
/// </summary>
public class SociosDbContext : DbContext
{
    /// <summary>
    /// Inicializa el contexto con las opciones de configuración proporcionadas.
    /// </summary>
    /// <param name="options">Opciones configuradas del <see cref="SociosDbContext"/>.</param>
    public SociosDbContext(DbContextOptions<SociosDbContext> options) : base(options) { }

    /// <summary>Conjunto de configuraciones del capital por empresa (un registro por Empresa).</summary>
    public DbSet<ConfiguracionCapitalSocial> Configuraciones { get; set; } = null!;

    /// <summary>Conjunto de socios registrados.</summary>
    public DbSet<Socio> Socios { get; set; } = null!;

    /// <summary>Conjunto de aportes de capital.</summary>
    public DbSet<AporteCapital> Aportes { get; set; } = null!;

    /// <summary>Conjunto de decretos de dividendos.</summary>
    public DbSet<DecretoDividendo> Decretos { get; set; } = null!;

    /// <summary>Conjunto de pagos individuales de dividendos a socios.</summary>
    public DbSet<PagoDividendo> PagosDividendos { get; set; } = null!;

    /// <summary>Configura el modelo de datos: tablas, llaves, restricciones, índices y comportamiento de borrado en cascada.</summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Kept first so any base configuration is applied before the entity mappings below.
        base.OnModelCreating(modelBuilder);

        // ConfiguracionCapitalSocial
        modelBuilder.Entity<ConfiguracionCapitalSocial>(entity =>
        {
            entity.ToTable("ConfiguracionesCapitalSocial");
            entity.HasKey(e => e.IdConfiguracion);
            entity.Property(e => e.IdConfiguracion).ValueGeneratedOnAdd();

            entity.Property(e => e.CapitalSocialSuscrito).HasPrecision(18, 4);
            entity.Property(e => e.TotalAccionesEmitidas).HasPrecision(18, 4);
            entity.Property(e => e.ValorNominalPorAccion).HasPrecision(18, 4);
            entity.Property(e => e.MonedaCodigo).HasMaxLength(10).IsRequired();
        });

        // Socio
        modelBuilder.Entity<Socio>(entity =>
        {
            entity.ToTable("Socios");
            entity.HasKey(e => e.IdSocio);
            entity.Property(e => e.IdSocio).ValueGeneratedOnAdd();

            entity.Property(e => e.IdentificacionFiscal).HasMaxLength(64).IsRequired();
            entity.Property(e => e.NombreCompleto).HasMaxLength(128).IsRequired();
            entity.Property(e => e.CantidadAcciones).HasPrecision(18, 4);
            // Precision (5, 2) holds values up to 999.99, so a percentage like 33.335 is stored to
            // two decimals and the stakes may not sum exactly to 100.
            entity.Property(e => e.PorcentajeParticipacion).HasPrecision(5, 2);
            entity.Property(e => e.Email).HasMaxLength(128);
            entity.Property(e => e.Telefono).HasMaxLength(64);
            entity.Property(e => e.Direccion).HasMaxLength(256);

            // Unicidad del RNC/Cédula por empresa
            entity.HasIndex(e => new { e.IdEmpresa, e.IdentificacionFiscal }).IsUnique();
        });

        // AporteCapital
        modelBuilder.Entity<AporteCapital>(entity =>
        {
            entity.ToTable("AportesCapital");
            entity.HasKey(e => e.IdAporte);
            entity.Property(e => e.IdAporte).ValueGeneratedOnAdd();

            entity.Property(e => e.Monto).HasPrecision(18, 4);
            // Exchange rates keep six decimals while converted amounts keep four; MontoBase is
            // stored, not computed, so it must be kept consistent with Monto and TasaCambio by
            // whoever writes it.
            entity.Property(e => e.TasaCambio).HasPrecision(18, 6);
            entity.Property(e => e.MontoBase).HasPrecision(18, 4);
            entity.Property(e => e.ValorTasacionBien).HasPrecision(18, 4);
            entity.Property(e => e.MonedaCodigo).HasMaxLength(10).IsRequired();
            entity.Property(e => e.NumeroActaAsamblea).HasMaxLength(64).IsRequired();
            entity.Property(e => e.DescripcionBienEspecie).HasMaxLength(256);
            // Optional foreign key value with no relationship configured here, so nothing checks
            // that the account exists.
            entity.Property(e => e.IdCuentaBancariaDestino).IsRequired(false);

            // Restrict means a partner with recorded contributions cannot be deleted; the database
            // rejects the delete instead of orphaning or erasing capital history.
            entity.HasOne(e => e.Socio)
                .WithMany(s => s.Aportes)
                .HasForeignKey(e => e.IdSocio)
                .OnDelete(DeleteBehavior.Restrict);

            // Índices para consultas de trazabilidad y reportes
            entity.HasIndex(e => e.IdSocio);
            entity.HasIndex(e => e.FechaAporteUtc);
        });

        // DecretoDividendo
        modelBuilder.Entity<DecretoDividendo>(entity =>
        {
            entity.ToTable("DecretosDividendo");
            entity.HasKey(e => e.IdDecreto);
            entity.Property(e => e.IdDecreto).ValueGeneratedOnAdd();

            entity.Property(e => e.NumeroActaAsamblea).HasMaxLength(64).IsRequired();
            entity.Property(e => e.PeriodoFiscal).HasMaxLength(32).IsRequired();
            entity.Property(e => e.MontoTotalDecretado).HasPrecision(18, 4);
            // Six decimals here versus four on the total, so a per-share amount such as 0.123456
            // keeps precision that multiplying by share counts would otherwise lose.
            entity.Property(e => e.MontoDividendoPorAccion).HasPrecision(18, 6);
            entity.Property(e => e.MonedaCodigo).HasMaxLength(10).IsRequired();
            entity.Property(e => e.TasaCambio).HasPrecision(18, 6);

            // Non-unique: several declarations may share a company and fiscal period; the index
            // only speeds lookups by that pair.
            entity.HasIndex(e => new { e.IdEmpresa, e.PeriodoFiscal });
        });

        // PagoDividendo
        modelBuilder.Entity<PagoDividendo>(entity =>
        {
            entity.ToTable("PagosDividendos");
            entity.HasKey(e => e.IdPagoDividendo);
            entity.Property(e => e.IdPagoDividendo).ValueGeneratedOnAdd();

            entity.Property(e => e.CantidadAccionesAlCorte).HasPrecision(18, 4);
            entity.Property(e => e.MontoBrutoDividendo).HasPrecision(18, 4);
            // Same (5, 2) range as the partner percentage; retention rates carry at most two
            // decimals.
            entity.Property(e => e.PorcentajeRetencion).HasPrecision(5, 2);
            entity.Property(e => e.MontoRetenidoImpuesto).HasPrecision(18, 4);
            entity.Property(e => e.NetoPagado).HasPrecision(18, 4);
            entity.Property(e => e.ReferenciaPago).HasMaxLength(64);

            // Deleting a declaration cascades to its payments, while payments block deletion of
            // the partner (Restrict), so a partner with any payment history cannot be removed
            // without first deleting those payments or their declarations.
            entity.HasOne(e => e.Decreto)
                .WithMany(d => d.Pagos)
                .HasForeignKey(e => e.IdDecreto)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasOne(e => e.Socio)
                .WithMany(s => s.PagosDividendos)
                .HasForeignKey(e => e.IdSocio)
                .OnDelete(DeleteBehavior.Restrict);

            // Un socio solo puede recibir un pago por decreto
            entity.HasIndex(e => new { e.IdDecreto, e.IdSocio }).IsUnique();
        });
    }
}

/// <summary>
/// Fábrica de diseño en tiempo de ejecución para las herramientas de EF Core (migraciones, actualización de base de datos).
/// Se usa un archivo SQLite temporal exclusivamente para la generación de migraciones; no afecta la ejecución del programa.
/// </summary>
internal sealed class SociosDbContextFactory : IDesignTimeDbContextFactory<SociosDbContext>
{
    /// <summary>
    /// Crea una instancia del <see cref="SociosDbContext"/> apuntando a un archivo SQLite temporal
    /// exclusivamente para las herramientas de diseño de EF Core (migraciones, actualización de base de datos).
    /// No afecta la base de datos activa del programa.
    /// </summary>
    /// <param name="args">Argumentos de línea de comandos (no se utilizan).</param>
    public SociosDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<SociosDbContext>();
        // Fixed file name in the user's temp folder, so successive tool runs reuse the same file;
        // it never points at the program's live database.
        var tempPath = Path.Combine(Path.GetTempPath(), "zenvara_socios_design_time.db");
        optionsBuilder.UseSqlite($"Data Source={tempPath}");
        return new SociosDbContext(optionsBuilder.Options);
    }
}
