/*
 * Maps the payroll entities to a relational schema: keys, required text lengths, 18,4 decimal
 * columns for amounts, and relationships with explicit delete rules. An employee owns its
 * contract, salary history and payroll novelties through cascades. Receipts and settlements point
 * at the employee with Restrict, so an employee who has any of them cannot be deleted until they
 * are removed. A period cascades to its receipts, and from them to their detail lines. Novelties
 * instead lose their period link and stay with their employee.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Nomina.Shared.Entities;

namespace ZenvaRa.Nomina.Data;

/// <summary>
/// Contexto de base de datos relacional local offline del Módulo de Nómina.
/// </summary>
public class NominaDbContext : DbContext
{
    public NominaDbContext(DbContextOptions<NominaDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Each set is computed from Set&lt;T&gt;() on every read rather than stored, so nothing needs
    /// initializing in the constructor.
    /// </summary>
    public DbSet<Empleado> Empleados => Set<Empleado>();
    public DbSet<ContratoLaboral> ContratosLaborales => Set<ContratoLaboral>();
    public DbSet<HistorialSalario> HistorialSalarios => Set<HistorialSalario>();
    public DbSet<NovedadNomina> NovedadesNomina => Set<NovedadNomina>();
    public DbSet<PeriodoNomina> PeriodosNomina => Set<PeriodoNomina>();
    public DbSet<ReciboNomina> RecibosNomina => Set<ReciboNomina>();
    public DbSet<DetalleReciboNomina> DetallesReciboNomina => Set<DetalleReciboNomina>();
    public DbSet<LiquidacionFiniquito> LiquidacionesFiniquitos => Set<LiquidacionFiniquito>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // 1. Empleado
        modelBuilder.Entity<Empleado>(entity =>
        {
            entity.HasKey(e => e.IdEmpleado);
            // The unique index makes SaveChanges fail with a DbUpdateException when a second
            // employee reuses an existing DocumentoIdentidad.
            entity.HasIndex(e => e.DocumentoIdentidad).IsUnique();

            entity.Property(e => e.DocumentoIdentidad)
                .IsRequired().HasMaxLength(50);

            entity.Property(e => e.NombreCompleto)
                .IsRequired().HasMaxLength(200);

            entity.Property(e => e.Cargo)
                .IsRequired().HasMaxLength(100);

            entity.Property(e => e.Departamento)
                .IsRequired().HasMaxLength(100);

            // One-to-one with the foreign key on ContratoLaboral.IdEmpleado, so an employee has at
            // most one contract, and deleting the employee deletes it.
            entity.HasOne(e => e.Contrato)
                .WithOne(c => c.Empleado)
                .HasForeignKey<ContratoLaboral>(c => c.IdEmpleado)
                .OnDelete(DeleteBehavior.Cascade);

            // Deleting an employee removes every salary-history row along with it.
            entity.HasMany(e => e.HistorialSalarios)
                .WithOne(h => h.Empleado)
                .HasForeignKey(h => h.IdEmpleado)
                .OnDelete(DeleteBehavior.Cascade);

            // A novelty has two parents: this cascade from the employee, and the SetNull link to a
            // period configured under PeriodoNomina.
            entity.HasMany(e => e.Novedades)
                .WithOne(n => n.Empleado)
                .HasForeignKey(n => n.IdEmpleado)
                .OnDelete(DeleteBehavior.Cascade);
        });

        // 2. ContratoLaboral
        modelBuilder.Entity<ContratoLaboral>(entity =>
        {
            entity.HasKey(c => c.IdContrato);
            // HasPrecision(18, 4) declares 18 total digits with 4 after the point, leaving 14 for
            // the integer part; how strictly this is enforced depends on the provider.
            entity.Property(c => c.SalarioBaseActual).HasPrecision(18, 4);
            entity.Property(c => c.MonedaCodigo).IsRequired().HasMaxLength(10);
        });

        // 3. HistorialSalario
        modelBuilder.Entity<HistorialSalario>(entity =>
        {
            entity.HasKey(h => h.IdHistorial);
            entity.Property(h => h.SalarioBaseAnterior).HasPrecision(18, 4);
            entity.Property(h => h.SalarioBaseNuevo).HasPrecision(18, 4);
            entity.Property(h => h.MotivoAjuste).HasMaxLength(300);
        });

        // 4. PeriodoNomina
        modelBuilder.Entity<PeriodoNomina>(entity =>
        {
            entity.HasKey(p => p.IdPeriodo);
            entity.Property(p => p.CodigoPeriodo).IsRequired().HasMaxLength(50);

            // The period keeps its own stored totals next to its receipts, so these four columns
            // are separate values and not computed from the receipts at query time.
            entity.Property(p => p.SnapshotTotalBruto).HasPrecision(18, 4);
            entity.Property(p => p.SnapshotTotalDeducciones).HasPrecision(18, 4);
            entity.Property(p => p.SnapshotTotalAportesPatronales).HasPrecision(18, 4);
            entity.Property(p => p.SnapshotTotalNetoPagar).HasPrecision(18, 4);

            // Deleting a period deletes its receipts, and through the cascade on Detalles, their
            // detail lines as well.
            entity.HasMany(p => p.Recibos)
                .WithOne(r => r.Periodo)
                .HasForeignKey(r => r.IdPeriodo)
                .OnDelete(DeleteBehavior.Cascade);

            // SetNull keeps the novelties when their period is deleted and clears IdPeriodo,
            // leaving them attached only to their employee; IdPeriodo must be nullable for this to
            // work.
            entity.HasMany(p => p.Novedades)
                .WithOne(n => n.Periodo)
                .HasForeignKey(n => n.IdPeriodo)
                .OnDelete(DeleteBehavior.SetNull);
        });

        // 5. NovedadNomina
        modelBuilder.Entity<NovedadNomina>(entity =>
        {
            entity.HasKey(n => n.IdNovedad);
            entity.Property(n => n.HorasODias).HasPrecision(18, 4);
            entity.Property(n => n.MontoCalculado).HasPrecision(18, 4);
            entity.Property(n => n.Observaciones).HasMaxLength(300);
        });

        // 6. ReciboNomina
        modelBuilder.Entity<ReciboNomina>(entity =>
        {
            entity.HasKey(r => r.IdRecibo);

            entity.Property(r => r.TotalAsignaciones).HasPrecision(18, 4);
            entity.Property(r => r.TotalDeducciones).HasPrecision(18, 4);
            entity.Property(r => r.TotalAportesPatronales).HasPrecision(18, 4);
            entity.Property(r => r.NetoCobrar).HasPrecision(18, 4);
            entity.Property(r => r.MontoPagado).HasPrecision(18, 4);

            // WithMany() leaves Empleado without a navigation back to its receipts, and Restrict
            // makes deleting an employee fail while any receipt still references it, despite the
            // cascades configured on Empleado.
            entity.HasOne(r => r.Empleado)
                .WithMany()
                .HasForeignKey(r => r.IdEmpleado)
                .OnDelete(DeleteBehavior.Restrict);

            // Detail lines cannot outlive their receipt; removing a receipt removes all its
            // concept lines.
            entity.HasMany(r => r.Detalles)
                .WithOne(d => d.Recibo)
                .HasForeignKey(d => d.IdRecibo)
                .OnDelete(DeleteBehavior.Cascade);
        });

        // 7. DetalleReciboNomina
        modelBuilder.Entity<DetalleReciboNomina>(entity =>
        {
            entity.HasKey(d => d.IdDetalle);

            // Each detail line must carry a concept code and a description; a null in either makes
            // SaveChanges fail.
            entity.Property(d => d.CodigoConcepto).IsRequired().HasMaxLength(50);
            entity.Property(d => d.Descripcion).IsRequired().HasMaxLength(200);
            entity.Property(d => d.BaseCalculo).HasPrecision(18, 4);
            entity.Property(d => d.CantidadHoras).HasPrecision(18, 4);
            entity.Property(d => d.Monto).HasPrecision(18, 4);
        });

        // 8. LiquidacionFiniquito
        modelBuilder.Entity<LiquidacionFiniquito>(entity =>
        {
            entity.HasKey(l => l.IdLiquidacion);

            entity.Property(l => l.TotalPrestacionesAcumuladas).HasPrecision(18, 4);
            entity.Property(l => l.TotalVacacionesNoGozadas).HasPrecision(18, 4);
            entity.Property(l => l.TotalIndemnizacionDespido).HasPrecision(18, 4);
            entity.Property(l => l.TotalDeduccionesPendientes).HasPrecision(18, 4);
            entity.Property(l => l.NetoLiquidacion).HasPrecision(18, 4);

            // As with receipts, Restrict keeps an employee from being deleted while any settlement
            // references it, and Empleado has no navigation back to them.
            entity.HasOne(l => l.Empleado)
                .WithMany()
                .HasForeignKey(l => l.IdEmpleado)
                .OnDelete(DeleteBehavior.Restrict);
        });
    }
}
