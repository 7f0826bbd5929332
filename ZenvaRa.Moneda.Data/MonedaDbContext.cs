/*
 * EF Core context for currencies: it maps the Divisa entity to the Monedas table, keyed by
 * IdMoneda, and exposes it as the Monedas set.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Moneda.Shared.Entities;

namespace ZenvaRa.Moneda.Data;

public class MonedaDbContext : DbContext
{
    public MonedaDbContext(DbContextOptions<MonedaDbContext> options)
        : base(options)
    {
    }

    public DbSet<Divisa> Monedas { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // The table name and key match what the InitialCreate migration creates.
        modelBuilder.Entity<Divisa>(entity =>
        {
            entity.ToTable("Monedas");
            entity.HasKey(e => e.IdMoneda);
        });
    }
}
