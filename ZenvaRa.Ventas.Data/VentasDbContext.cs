/*
 * Maps the sales entities to EF Core tables: quotes, sales with their payments and returns, and
 * the line items of each. Keys are declared explicitly because names like IdCotizacion fit neither
 * the Id nor the type-name-plus-Id convention that EF Core would detect on its own. Document
 * numbers are unique per company, and deleting a parent row deletes its children through cascade
 * rules.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Ventas.Shared.Entities;

namespace ZenvaRa.Ventas.Data;

public class VentasDbContext : DbContext
{
    public VentasDbContext(DbContextOptions<VentasDbContext> options) : base(options) { }

    public DbSet<CotizacionVenta> CotizacionesVenta => Set<CotizacionVenta>();
    public DbSet<DetalleCotizacionVenta> DetallesCotizacionVenta => Set<DetalleCotizacionVenta>();
    public DbSet<Venta> Ventas => Set<Venta>();
    public DbSet<DetalleVenta> DetallesVenta => Set<DetalleVenta>();
    public DbSet<PagoVenta> PagosVenta => Set<PagoVenta>();
    public DbSet<DevolucionVenta> DevolucionesVenta => Set<DevolucionVenta>();
    public DbSet<DetalleDevolucionVenta> DetallesDevolucionVenta => Set<DetalleDevolucionVenta>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<CotizacionVenta>(b =>
        {
            b.HasKey(x => x.IdCotizacion);
            // The uniqueness is per company, not global, so two companies may both use quote
            // number 100. A second quote 100 for the same company fails when SaveChanges runs.
            b.HasIndex(x => new { x.IdEmpresa, x.NumeroCotizacion }).IsUnique();
            // Cascade means deleting a quote also removes its detail lines in the database.
            b.HasMany(x => x.Detalles).WithOne(x => x.Cotizacion).HasForeignKey(x => x.IdCotizacion).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<DetalleCotizacionVenta>(b =>
        {
            b.HasKey(x => x.IdDetalleCotizacion);
        });

        modelBuilder.Entity<Venta>(b =>
        {
            b.HasKey(x => x.IdVenta);
            // Receipt numbers follow the same per-company uniqueness as quote numbers.
            b.HasIndex(x => new { x.IdEmpresa, x.NumeroComprobante }).IsUnique();
            // This index is not unique. Because IdEmpresa is its first column, it serves queries
            // that filter by company and then by sale date or date range.
            b.HasIndex(x => new { x.IdEmpresa, x.FechaVenta });
            // Deleting a sale cascades to its lines, payments and returns. Each return then
            // cascades to its own lines, as configured further down.
            b.HasMany(x => x.Detalles).WithOne(x => x.Venta).HasForeignKey(x => x.IdVenta).OnDelete(DeleteBehavior.Cascade);
            b.HasMany(x => x.Pagos).WithOne(x => x.Venta).HasForeignKey(x => x.IdVenta).OnDelete(DeleteBehavior.Cascade);
            b.HasMany(x => x.Devoluciones).WithOne(x => x.Venta).HasForeignKey(x => x.IdVenta).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<DetalleVenta>(b =>
        {
            b.HasKey(x => x.IdDetalleVenta);
        });

        modelBuilder.Entity<PagoVenta>(b =>
        {
            b.HasKey(x => x.IdPagoVenta);
        });

        modelBuilder.Entity<DevolucionVenta>(b =>
        {
            b.HasKey(x => x.IdDevolucion);
            // Credit note numbers are unique within each company.
            b.HasIndex(x => new { x.IdEmpresa, x.NumeroNotaCredito }).IsUnique();
            b.HasMany(x => x.Detalles).WithOne(x => x.Devolucion).HasForeignKey(x => x.IdDevolucion).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<DetalleDevolucionVenta>(b =>
        {
            b.HasKey(x => x.IdDetalleDevolucion);
        });
    }
}
