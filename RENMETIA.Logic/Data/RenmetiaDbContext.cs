/*
 * Maps catalogue categories, products, per-product cost history and the settings record onto EF
 * Core tables. Money and margin columns use precision 18,4, so a margin fraction such as 0.3000
 * keeps four decimals. The delete rules on the category and history links decide what removing a
 * row does to the rows that point at it.
 */
using Microsoft.EntityFrameworkCore;
using RENMETIA.Logic.Entities.Catalogo;
using RENMETIA.Logic.Entities.Configuracion;

namespace RENMETIA.Logic.Data;

public class RenmetiaDbContext : DbContext
{
    public RenmetiaDbContext(DbContextOptions<RenmetiaDbContext> options) : base(options)
    {
    }

    public DbSet<Categoria> Categorias => Set<Categoria>();
    public DbSet<Producto> Productos => Set<Producto>();
    public DbSet<HistoricoCostoProducto> HistoricoCostos => Set<HistoricoCostoProducto>();
    public DbSet<ConfiguracionRenmetia> Configuracion => Set<ConfiguracionRenmetia>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Categoria>(e =>
        {
            e.ToTable("Categorias");
            e.HasKey(c => c.IdCategoria);
            e.Property(c => c.Nombre).IsRequired().HasMaxLength(100);
            e.Property(c => c.Descripcion).HasMaxLength(200);
            e.Property(c => c.MargenSugerido).HasPrecision(18, 4);
        });

        modelBuilder.Entity<Producto>(e =>
        {
            e.ToTable("Productos");
            e.HasKey(p => p.IdProducto);
            e.Property(p => p.Codigo).IsRequired().HasMaxLength(50);
            // The unique index is filtered to non-empty codes, so any number of products can share
            // the empty code while a non-empty code can appear only once.
            e.HasIndex(p => p.Codigo).IsUnique().HasFilter("\"Codigo\" <> ''");
            e.Property(p => p.Nombre).IsRequired().HasMaxLength(200);
            e.Property(p => p.PrecioCompra).HasPrecision(18, 4);
            e.Property(p => p.Margen).HasPrecision(18, 4);
            // Restrict stops the database from deleting a category that still has products; the
            // catalogue service deactivates categories instead.
            e.HasOne(p => p.Categoria)
                .WithMany(c => c.Productos)
                .HasForeignKey(p => p.IdCategoria)
                .OnDelete(DeleteBehavior.Restrict);
        });

        modelBuilder.Entity<HistoricoCostoProducto>(e =>
        {
            e.ToTable("HistoricoCostosProducto");
            e.HasKey(h => h.IdHistorico);
            e.Property(h => h.PrecioCompraAnterior).HasPrecision(18, 4);
            e.Property(h => h.PrecioCompraNuevo).HasPrecision(18, 4);
            e.Property(h => h.MargenAnterior).HasPrecision(18, 4);
            e.Property(h => h.MargenNuevo).HasPrecision(18, 4);
            // Cascade removes a product's history rows with it, which lets EliminarProductoAsync
            // delete a product that has recorded cost changes.
            e.HasOne(h => h.Producto)
                .WithMany(p => p.HistoricoCostos)
                .HasForeignKey(h => h.IdProducto)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<ConfiguracionRenmetia>(e =>
        {
            e.ToTable("ConfiguracionRenmetia");
            e.HasKey(c => c.IdConfiguracion);
        });
    }
}
