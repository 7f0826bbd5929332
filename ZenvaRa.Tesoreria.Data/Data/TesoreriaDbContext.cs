/*
 * Maps the treasury entities onto four tables for EF Core: bank accounts, treasury movements,
 * imported bank statements and the lines of those statements. OnModelCreating sets keys, string
 * lengths, decimal precision and indexes, and it decides how deletes propagate. An account takes
 * its statements and their lines with it by cascade, but it cannot be removed while movements
 * still reference it. A statement line points at no more than one movement and loses that link
 * when the movement is deleted.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Tesoreria.Shared.Entities;

namespace ZenvaRa.Tesoreria.Data.Data
{
    /// <summary>
    /// DbContext para el subsistema de Tesorería.
    /// </summary>
    public class TesoreriaDbContext : DbContext
    {
        /// <summary>
        /// Provider and connection come entirely from the caller's options; the context adds no
        /// defaults of its own.
        /// </summary>
        public TesoreriaDbContext(DbContextOptions<TesoreriaDbContext> options)
            : base(options) { }

        /// <summary>
        /// The null-forgiving initializers only silence nullable warnings, because DbContext
        /// assigns these sets itself when constructed.
        /// </summary>
        public DbSet<CuentaBancaria> Cuentas { get; set; } = null!;
        public DbSet<MovimientoTesoreria> Movimientos { get; set; } = null!;
        public DbSet<ExtractoBancario> Extractos { get; set; } = null!;
        public DbSet<LineaExtracto> LineasExtracto { get; set; } = null!;

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<CuentaBancaria>(entity =>
            {
                entity.ToTable("CuentasBancarias");
                entity.HasKey(e => e.IdCuenta);
                entity.Property(e => e.IdCuenta).ValueGeneratedOnAdd();
                entity.Property(e => e.Banco).HasMaxLength(128).IsRequired();
                entity.Property(e => e.NumeroCuenta).HasMaxLength(64).IsRequired();
                entity.Property(e => e.Titular).HasMaxLength(128).IsRequired();
                entity.Property(e => e.MonedaCodigo).HasMaxLength(10).IsRequired();
                // Precision 18,4 allows 14 integer digits and 4 decimals, for example
                // 12345678901234.5678.
                entity.Property(e => e.LimiteSobregiro).HasPrecision(18, 4);
                // Account numbers are unique per company, not globally: the same NumeroCuenta may
                // appear under two different IdEmpresa values.
                entity.HasIndex(e => new { e.IdEmpresa, e.NumeroCuenta }).IsUnique();
            });

            modelBuilder.Entity<MovimientoTesoreria>(entity =>
            {
                entity.ToTable("MovimientosTesoreria");
                entity.HasKey(e => e.IdMovimientoTesoreria);
                entity.Property(e => e.IdMovimientoTesoreria).ValueGeneratedOnAdd();
                entity.Property(e => e.Monto).HasPrecision(18, 4);
                // Exchange rates keep six decimals, two more than amounts, so a rate such as
                // 0.000123 is stored intact.
                entity.Property(e => e.TasaCambio).HasPrecision(18, 6);
                entity.Property(e => e.MontoBase).HasPrecision(18, 4);
                entity.Property(e => e.Moneda).HasMaxLength(10).IsRequired();
                entity.Property(e => e.ReferenciaBancaria).HasMaxLength(64);
                entity.Property(e => e.BeneficiarioOrdenante).HasMaxLength(128);
                entity.Property(e => e.Concepto).HasMaxLength(256).IsRequired();

                // Restrict makes deleting an account fail while any movement still references it,
                // so its movements must be removed or reassigned first.
                entity.HasOne(e => e.Cuenta)
                    .WithMany(c => c.Movimientos)
                    .HasForeignKey(e => e.IdCuenta)
                    .OnDelete(DeleteBehavior.Restrict);

                // Because IdCuenta leads, this index also serves lookups by the foreign key alone.
                entity.HasIndex(e => new { e.IdCuenta, e.FechaOperacion });
                entity.HasIndex(e => e.EstaConciliado);
            });

            modelBuilder.Entity<ExtractoBancario>(entity =>
            {
                entity.ToTable("ExtractosBancarios");
                entity.HasKey(e => e.IdExtracto);
                entity.Property(e => e.IdExtracto).ValueGeneratedOnAdd();
                entity.Property(e => e.NombreArchivo).HasMaxLength(256).IsRequired();
                entity.Property(e => e.TotalDebitos).HasPrecision(18, 4);
                entity.Property(e => e.TotalCreditos).HasPrecision(18, 4);

                // Cascade means deleting an account deletes its statements, and through the
                // mapping below their lines as well.
                entity.HasOne(e => e.Cuenta)
                    .WithMany(c => c.Extractos)
                    .HasForeignKey(e => e.IdCuenta)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.HasIndex(e => new { e.IdCuenta, e.FechaDesde, e.FechaHasta });
            });

            modelBuilder.Entity<LineaExtracto>(entity =>
            {
                entity.ToTable("LineasExtracto");
                entity.HasKey(e => e.IdLinea);
                entity.Property(e => e.IdLinea).ValueGeneratedOnAdd();
                entity.Property(e => e.Monto).HasPrecision(18, 4);
                entity.Property(e => e.DescripcionConcepto).HasMaxLength(256).IsRequired();
                entity.Property(e => e.ReferenciaDocumento).HasMaxLength(64);

                entity.HasOne(e => e.Extracto)
                    .WithMany(x => x.Lineas)
                    .HasForeignKey(e => e.IdExtracto)
                    .OnDelete(DeleteBehavior.Cascade);

                // One-to-one with the foreign key on the line side. Deleting a movement sets the
                // line's IdMovimientoTesoreriaMatch to null and keeps the line.
                entity.HasOne(e => e.MovimientoTesoreria)
                    .WithOne(m => m.LineaExtracto)
                    .HasForeignKey<LineaExtracto>(e => e.IdMovimientoTesoreriaMatch)
                    .OnDelete(DeleteBehavior.SetNull);

                entity.HasIndex(e => e.ReferenciaDocumento);
                entity.HasIndex(e => e.EstaConciliada);
            });
        }
    }
}
