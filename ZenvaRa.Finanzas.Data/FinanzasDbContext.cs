/*
 * Maps financial accounts, payment methods, financial movements and their detail lines to tables
 * for Entity Framework Core, setting table names, column lengths, decimal precision, indexes and
 * relationships. OnModelCreating configures each entity, then calls SembrarCatalogo so the
 * catalogue rows become part of the model and reach the database through migrations. Detail lines
 * belong to a movement and are removed with it. The payment methods and accounts that detail lines
 * point to are protected from cascading deletes. A design-time factory builds the context against
 * a SQLite file in the temp folder, so EF tooling can create it without the application's
 * configuration.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;

namespace ZenvaRa.Finanzas.Data;

public class FinanzasDbContext : DbContext
{
    public FinanzasDbContext(DbContextOptions<FinanzasDbContext> options) : base(options) { }

    public DbSet<Shared.Entities.CuentaFinanciera> CuentasFinancieras => Set<Shared.Entities.CuentaFinanciera>();
    public DbSet<Shared.Entities.FormaPago> FormasPago => Set<Shared.Entities.FormaPago>();
    public DbSet<Shared.Entities.MovimientoFinanciero> MovimientosFinancieros => Set<Shared.Entities.MovimientoFinanciero>();
    public DbSet<Shared.Entities.DetalleMovimiento> DetallesMovimiento => Set<Shared.Entities.DetalleMovimiento>();

    protected override void OnModelCreating(ModelBuilder mb)
    {
        mb.Entity<Shared.Entities.CuentaFinanciera>(e =>
        {
            e.ToTable("CuentasFinancieras");
            e.HasKey(x => x.Id);
            e.Property(x => x.Nombre).HasMaxLength(100).IsRequired();
            // The enum is stored as its integer value, so renumbering or reordering
            // TipoCuentaFinanciera members would change the meaning of rows already saved.
            e.Property(x => x.TipoCuenta).HasConversion<int>();
            e.Property(x => x.Estado).IsRequired();
        });


        mb.Entity<Shared.Entities.FormaPago>(e =>
        {
            e.ToTable("FormasPago");
            e.HasKey(x => x.IdFormaPago);
            e.Property(x => x.Nombre).HasMaxLength(50).IsRequired();
            e.Property(x => x.RequiereReferencia).IsRequired();
            e.Property(x => x.Orden).IsRequired();
            e.Property(x => x.Estado).IsRequired();
            e.Property(x => x.IdCuentaBancaria).IsRequired(false);
            e.Property(x => x.IdCuentaFinanciera).IsRequired(false);
        });

        mb.Entity<Shared.Entities.MovimientoFinanciero>(e =>
        {
            e.ToTable("MovimientosFinancieros");
            e.HasKey(x => x.IdMovimiento);
            // The enum is stored by member name, up to 40 characters. Renaming a member leaves
            // existing rows holding a name that no longer converts.
            e.Property(x => x.ModuloOrigen).HasConversion<string>().HasMaxLength(40);
            e.Property(x => x.GrupoContable).HasMaxLength(20).IsRequired();
            e.Property(x => x.TipoMovimiento).HasConversion<string>().HasMaxLength(10);
            e.Property(x => x.Descripcion).HasMaxLength(250);
            // Precision 18 with scale 2 allows 16 digits before the decimal point and 2 after, so
            // amounts are kept to cents.
            e.Property(x => x.MontoTotal).HasPrecision(18, 2);
            e.Property(x => x.MontoRecibido).HasPrecision(18, 2);
            e.Property(x => x.Vuelto).HasPrecision(18, 2);
            // Exchange rates keep 6 decimals, for example 36.123456, so the rate is not rounded to
            // cents like the amounts are.
            e.Property(x => x.TasaVuelto).HasPrecision(18, 6);
            e.HasIndex(x => x.Fecha);
            e.HasIndex(x => x.Estado);
            // The leading column is GrupoContable, so this index serves a group filter combined
            // with a date range. A filter on Fecha alone relies on the single-column index above.
            e.HasIndex(x => new { x.GrupoContable, x.Fecha });
            // Supports finding the movements produced by a given source module and reference.
            e.HasIndex(x => new { x.ModuloOrigen, x.ReferenciaId });
            e.HasIndex(x => x.IdSesion);
        });

        mb.Entity<Shared.Entities.DetalleMovimiento>(e =>
        {
            e.ToTable("DetallesMovimiento");
            e.HasKey(x => x.IdDetalleMovimiento);
            // The line type is stored by name with at most 10 characters, so member names longer
            // than that would not fit.
            e.Property(x => x.TipoLinea).HasConversion<string>().HasMaxLength(10);
            e.Property(x => x.Moneda).HasMaxLength(5).IsRequired();
            e.Property(x => x.Monto).HasPrecision(18, 2);
            e.Property(x => x.TasaCambio).HasPrecision(18, 6);
            e.Property(x => x.MontoBase).HasPrecision(18, 2);
            e.Property(x => x.NumeroOperacion).HasMaxLength(50);

            // Cascade means deleting a movement also deletes all of its detail lines.
            e.HasOne(x => x.Movimiento)
             .WithMany(x => x.Detalles)
             .HasForeignKey(x => x.IdMovimiento)
             .OnDelete(DeleteBehavior.Cascade);

            // WithMany() has no navigation, so FormaPago carries no collection of details.
            // Restrict blocks deleting a payment method that detail lines still reference.
            e.HasOne(x => x.FormaPago)
                .WithMany()
                .HasForeignKey(x => x.IdFormaPago)
                .OnDelete(DeleteBehavior.Restrict);

            // The same Restrict rule keeps an account from being deleted while detail lines point
            // to it.
            e.HasOne(x => x.CuentaFinanciera)
                .WithMany()
                .HasForeignKey(x => x.IdCuentaFinanciera)
                .OnDelete(DeleteBehavior.Restrict);

            e.HasIndex(x => x.IdMovimiento);
            e.HasIndex(x => x.IdCuentaFinanciera);
        });

        SembrarCatalogo(mb);
    }

    /// <summary>
    /// HasData rows need explicit keys. Editing a value here produces a migration that updates the
    /// seeded row rather than inserting a new one.
    /// </summary>
    private static void SembrarCatalogo(ModelBuilder mb)
    {
        mb.Entity<Shared.Entities.FormaPago>().HasData(
            new Shared.Entities.FormaPago { IdFormaPago = 1, Nombre = "Efectivo", RequiereReferencia = false, Orden = 1, Estado = true, IdCuentaFinanciera = 1 },
            new Shared.Entities.FormaPago { IdFormaPago = 2, Nombre = "Transferencia", RequiereReferencia = true, Orden = 2, Estado = true },
            new Shared.Entities.FormaPago { IdFormaPago = 3, Nombre = "Crédito", RequiereReferencia = true, Orden = 3, Estado = true });

        // Accounts 10 and 12 share the Patrimonio type, so the type alone does not identify a
        // single seeded account.
        mb.Entity<Shared.Entities.CuentaFinanciera>().HasData(
            new Shared.Entities.CuentaFinanciera { Id = 1, Nombre = "Caja POS", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.Caja, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 2, Nombre = "Banco", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.Banco, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 3, Nombre = "Activo Fijo", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.ActivoFijo, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 4, Nombre = "Inventario", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.Inventario, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 5, Nombre = "Cuentas por Cobrar", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.CuentasPorCobrar, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 6, Nombre = "Cuentas por Pagar", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.CuentasPorPagar, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 7, Nombre = "IVA por Pagar", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.ImpuestosPorPagar, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 8, Nombre = "Ingresos", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.Ingresos, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 9, Nombre = "Gastos", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.Gastos, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 10, Nombre = "Aportes de Capital", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.Patrimonio, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 11, Nombre = "Costos Directos / Costo de Ventas", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.Costos, Estado = true },
            new Shared.Entities.CuentaFinanciera { Id = 12, Nombre = "Resultados Acumulados", TipoCuenta = Shared.Enums.TipoCuentaFinanciera.Patrimonio, Estado = true });
    }
}

internal sealed class FinanzasDbContextFactory : Microsoft.EntityFrameworkCore.Design.IDesignTimeDbContextFactory<FinanzasDbContext>
{
    /// <summary>
    /// The arguments are ignored. Each call returns a new context pointed at the same fixed file
    /// name.
    /// </summary>
    public FinanzasDbContext CreateDbContext(string[] args)
    {
        var options = new DbContextOptionsBuilder<FinanzasDbContext>();
        var dbPath = Path.Combine(Path.GetTempPath(), "zenvara_finanzas_design_time.db");
        // Because the SQLite provider is used, migrations created through this factory are shaped
        // for SQLite.
        options.UseSqlite($"Data Source={dbPath}");
        return new FinanzasDbContext(options.Options);
    }
}
