/*
 * Defines the EF Core model for loans, their amortization installments and the payments applied to
 * them, with one table for each entity. OnModelCreating sets decimal precision on the monetary
 * columns, length limits on text columns, and the keys and indexes. It also sets the foreign keys
 * that tie installments and payments to a loan. Installments are deleted together with their loan,
 * while payments block deletion of the installment or loan they reference.
 */
using ZenvaRa.Prestamos.Shared.Entities;
using Microsoft.EntityFrameworkCore;

namespace ZenvaRa.Prestamos.Data.Data;

/// <summary>Contexto principal para el módulo de préstamos y amortización.</summary>
public class PrestamosDbContext : DbContext
{
    /// <summary>Inicializa el contexto con opciones configuradas previamente.</summary>
    public PrestamosDbContext(DbContextOptions<PrestamosDbContext> options) : base(options) { }

    /// <summary>Préstamos registrados en el sistema.</summary>
    public DbSet<Prestamo> Prestamos { get; set; }

    /// <summary>Cuotas de amortización generadas automáticamente.</summary>
    public DbSet<CuotaAmortizacion> Cuotas { get; set; }

    /// <summary>Pagos aplicados sobre cada cuota o abono directo.</summary>
    public DbSet<PagoCuotaPrestamo> PagosCuotas { get; set; }

    /// <summary>Configura el modelo EF Core con tipos decimal precisos para datos monetarios.</summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base configuration runs first, so the entity setup below is applied on top of it.
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<Prestamo>(entity =>
        {
            entity.ToTable("Prestamos");
            entity.HasKey(e => e.IdPrestamo);
            // The database assigns IdPrestamo when the row is inserted; the same pattern is used
            // for IdCuota and IdPagoCuota.
            entity.Property(e => e.IdPrestamo).ValueGeneratedOnAdd();

            entity.Property(e => e.MontoPrincipal)
                  .HasPrecision(18, 4);

            // The rate keeps six decimal places, against four for amounts, so a rate such as
            // 12.345678 percent is stored without rounding.
            entity.Property(e => e.TasaInteresAnualPorcentual)
                  .HasPrecision(18, 6);

            // IsRequired makes the column NOT NULL, so a loan without a currency code cannot be
            // saved.
            entity.Property(e => e.MonedaCodigo)
                  .HasMaxLength(10)
                  .IsRequired();

            entity.Property(e => e.NombreContraparteExterno)
                  .HasMaxLength(128);

            entity.Property(e => e.Observaciones)
                  .HasMaxLength(500);

            // This composite index starts with IdEmpresa, so it serves lookups by company, or by
            // company and state, but not by Estado alone.
            entity.HasIndex(e => new { e.IdEmpresa, e.Estado });
            entity.HasIndex(e => e.IdTercero);
            // IdPrestamoOrigen gets only an index and no relationship, so the database does not
            // check that it refers to an existing loan.
            entity.HasIndex(e => e.IdPrestamoOrigen);
        });

        modelBuilder.Entity<CuotaAmortizacion>(entity =>
        {
            entity.ToTable("CuotasAmortizacion");
            entity.HasKey(e => e.IdCuota);
            entity.Property(e => e.IdCuota).ValueGeneratedOnAdd();

            entity.Property(e => e.MontoCapitalProgramado)
                  .HasPrecision(18, 4);

            entity.Property(e => e.MontoInteresProgramado)
                  .HasPrecision(18, 4);

            entity.Property(e => e.MontoComisionYSeguro)
                  .HasPrecision(18, 4);

            entity.Property(e => e.CuotaTotalProgramada)
                  .HasPrecision(18, 4);

            entity.Property(e => e.MontoMoraAcumulado)
                  .HasPrecision(18, 4);

            entity.Property(e => e.TotalPagadoAcumulado)
                  .HasPrecision(18, 4);

            entity.Property(e => e.SaldoInsolutoRestante)
                  .HasPrecision(18, 4);

            // Cascade means that deleting a loan deletes its installments, but only when none of
            // them has payments, because PagosCuotas restricts deletion further down.
            entity.HasOne(e => e.Prestamo)
                  .WithMany(p => p.Cuotas)
                  .HasForeignKey(e => e.IdPrestamo)
                  .OnDelete(DeleteBehavior.Cascade);

            // The installment number is unique per loan: for loan 7 a second installment numbered
            // 3 is rejected, while loan 8 may still have its own installment 3.
            entity.HasIndex(e => new { e.IdPrestamo, e.NumeroCuota })
                  .IsUnique();

            entity.HasIndex(e => e.FechaVencimiento);
            entity.HasIndex(e => e.EstaPagada);
        });

        modelBuilder.Entity<PagoCuotaPrestamo>(entity =>
        {
            entity.ToTable("PagosCuotas");
            entity.HasKey(e => e.IdPagoCuota);
            entity.Property(e => e.IdPagoCuota).ValueGeneratedOnAdd();

            entity.Property(e => e.MontoTotalPagado)
                  .HasPrecision(18, 4);

            entity.Property(e => e.MontoCapitalAplicado)
                  .HasPrecision(18, 4);

            entity.Property(e => e.MontoInteresAplicado)
                  .HasPrecision(18, 4);

            entity.Property(e => e.MontoMoraAplicado)
                  .HasPrecision(18, 4);

            entity.Property(e => e.MontoComisionAplicado)
                  .HasPrecision(18, 4);

            // The exchange rate keeps six decimals, like the interest rate, while the amounts
            // above keep four.
            entity.Property(e => e.TasaCambio)
                  .HasPrecision(18, 6);

            entity.Property(e => e.MonedaCodigo)
                  .HasMaxLength(10)
                  .IsRequired();

            entity.Property(e => e.ReferenciaPago)
                  .HasMaxLength(64);

            entity.Property(e => e.Observaciones)
                  .HasMaxLength(500);

            // Restrict means an installment that has any payment cannot be deleted until its
            // payments are removed.
            entity.HasOne(e => e.Cuota)
                  .WithMany(c => c.Pagos)
                  .HasForeignKey(e => e.IdCuota)
                  .OnDelete(DeleteBehavior.Restrict);

            // Payments also point to the loan directly; with Restrict, a loan that has payments
            // cannot be deleted, which also stops the installment cascade above.
            entity.HasOne(e => e.Prestamo)
                  .WithMany(p => p.Pagos)
                  .HasForeignKey(e => e.IdPrestamo)
                  .OnDelete(DeleteBehavior.Restrict);

            entity.HasIndex(e => e.IdPrestamo);
            entity.HasIndex(e => e.IdCuota);
            entity.HasIndex(e => e.FechaPagoUtc);
        });
    }
}
