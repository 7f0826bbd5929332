/*
 * Maps purchase invoices with their lines, extra costs and payments, purchase returns with their
 * lines, and purchase orders with their lines, to tables of their own in the shared database.
 * Line, cost and payment rows hang from their header and are removed with it by cascade. Returns
 * differ: their purchase id is a plain indexed column with no key to the invoice table, so a
 * return can refer to a purchase kept elsewhere.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Compras.Shared.Entities;

namespace ZenvaRa.Compras.Data;

/// <summary>
/// Compras, órdenes, pagos y devoluciones. OBBETIX StoreLogic ya usa las tablas "Compras" y
/// "DetallesCompra" en la misma base, así que la cabecera y sus líneas van a tablas propias.
/// </summary>
public class ComprasDbContext : DbContext
{
    public ComprasDbContext(DbContextOptions<ComprasDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// DbContext assigns these properties when it is constructed; the null! initializers only
    /// satisfy nullable analysis.
    /// </summary>
    public DbSet<Compra> Compras { get; set; } = null!;
    public DbSet<DetalleCompra> DetallesCompra { get; set; } = null!;
    public DbSet<CostoAdicionalCompra> CostosAdicionalesCompra { get; set; } = null!;
    public DbSet<PagoCompra> PagosCompra { get; set; } = null!;
    public DbSet<DevolucionCompra> DevolucionesCompra { get; set; } = null!;
    public DbSet<DetalleDevolucionCompra> DetallesDevolucionCompra { get; set; } = null!;
    public DbSet<OrdenCompra> OrdenesCompra { get; set; } = null!;
    public DbSet<DetalleOrdenCompra> DetallesOrdenCompra { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base call runs first, so any default model setup is in place before the explicit
        // mappings.
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<Compra>(entity =>
        {
            entity.ToTable("FacturasCompra");
            entity.HasKey(e => e.IdCompra);
            // Purchase numbers are unique per company: two companies can both have number 1, but
            // one company cannot repeat a number.
            entity.HasIndex(e => new { e.IdEmpresa, e.NumeroCompra }).IsUnique();
            // Non-unique index for looking up a supplier's invoice number within a company, so the
            // same supplier invoice number can be stored twice.
            entity.HasIndex(e => new { e.IdEmpresa, e.IdProveedor, e.NumeroFacturaProveedor });
            // Not mapped, since returns have no relationship to this table; EF queries never fill
            // it.
            entity.Ignore(e => e.Devoluciones);
        });

        modelBuilder.Entity<DetalleCompra>(entity =>
        {
            entity.ToTable("DetallesFacturaCompra");
            entity.HasKey(e => e.IdDetalleCompra);
            // Deleting a purchase deletes its detail lines.
            entity.HasOne(e => e.Compra)
                .WithMany(c => c.Detalles)
                .HasForeignKey(e => e.IdCompra)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<CostoAdicionalCompra>(entity =>
        {
            entity.ToTable("CostosAdicionalesCompra");
            entity.HasKey(e => e.IdCosto);
            entity.HasOne(e => e.Compra)
                .WithMany(c => c.CostosAdicionales)
                .HasForeignKey(e => e.IdCompra)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<PagoCompra>(entity =>
        {
            entity.ToTable("PagosCompra");
            entity.HasKey(e => e.IdPagoCompra);
            entity.HasOne(e => e.Compra)
                .WithMany(c => c.Pagos)
                .HasForeignKey(e => e.IdCompra)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<DevolucionCompra>(entity =>
        {
            entity.ToTable("DevolucionesCompra");
            entity.HasKey(e => e.IdDevolucion);
            // IdCompra es la compra del host (en OBBETIX, la del store), sin llave hacia FacturasCompra.
            entity.Ignore(e => e.Compra);
            // Index for finding the returns of a purchase, because without a foreign key EF does
            // not create one for this column.
            entity.HasIndex(e => e.IdCompra);
        });

        modelBuilder.Entity<DetalleDevolucionCompra>(entity =>
        {
            entity.ToTable("DetallesDevolucionCompra");
            entity.HasKey(e => e.IdDetalleDevolucion);
            // Return lines are deleted with their return.
            entity.HasOne(e => e.Devolucion)
                .WithMany(d => d.Detalles)
                .HasForeignKey(e => e.IdDevolucion)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<OrdenCompra>(entity =>
        {
            entity.ToTable("OrdenesCompra");
            entity.HasKey(e => e.IdOrdenCompra);
            // Order numbers are unique per company, like purchase numbers.
            entity.HasIndex(e => new { e.IdEmpresa, e.NumeroOrden }).IsUnique();
        });

        modelBuilder.Entity<DetalleOrdenCompra>(entity =>
        {
            entity.ToTable("DetallesOrdenCompra");
            entity.HasKey(e => e.IdDetalleOrden);
            // Order lines are deleted with their order.
            entity.HasOne(e => e.OrdenCompra)
                .WithMany(o => o.Detalles)
                .HasForeignKey(e => e.IdOrdenCompra)
                .OnDelete(DeleteBehavior.Cascade);
        });
    }
}
