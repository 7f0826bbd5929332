using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ZenvaRa.ActivosFijos.Data.Data;
#nullable disable
namespace ZenvaRa.ActivosFijos.Data.Migrations
{
    [DbContext(typeof(ActivosFijosDbContext))]
    [Migration("20260923192218_InitialCreate")]
    public partial class InitialCreate
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The snapshot records the model as it stands after this migration. The next migration
            // is generated from the difference between this snapshot and the current entity
            // classes, so any hand edit here changes what that diff produces.
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.12");
            // Properties appear here in alphabetical order. The physical column order comes from
            // CreateTable in the migration, not from this list.
            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.ActivoFijo", b =>
            {
                b.Property<long>("IdActivo")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");
                b.Property<string>("CodigoPlacaSerial")
                    .IsRequired()
                    .HasMaxLength(64)
                    .HasColumnType("TEXT");
                b.Property<int>("CondicionCompra")
                    .HasColumnType("INTEGER");
                b.Property<decimal>("CostoAdquisicion")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");
                b.Property<string>("CustodioResponsable")
                    .HasMaxLength(128)
                    .HasColumnType("TEXT");
                b.Property<string>("Descripcion")
                    .IsRequired()
                    .HasMaxLength(256)
                    .HasColumnType("TEXT");
                b.Property<int>("Estado")
                    .HasColumnType("INTEGER");
                b.Property<DateTime>("FechaAdquisicion")
                    .HasColumnType("TEXT");
                b.Property<DateTime>("FechaCreacionUtc")
                    .HasColumnType("TEXT");
                b.Property<DateTime?>("FechaModificacionUtc")
                    .HasColumnType("TEXT");
                b.Property<long>("IdCategoria")
                    .HasColumnType("INTEGER");
                b.Property<int>("IdCuentaOrigenPago")
                    .HasColumnType("INTEGER");
                // IdEmpresa is nullable, so rows can exist with no company assigned. That affects
                // how the unique index below treats duplicate codes.
                b.Property<Guid?>("IdEmpresa")
                    .HasColumnType("TEXT");
                b.Property<int?>("IdMovimientoFinanzasBaja")
                    .HasColumnType("INTEGER");
                b.Property<int?>("IdMovimientoFinanzasCompra")
                    .HasColumnType("INTEGER");
                b.Property<string>("IdUsuarioCreacion")
                    .IsRequired()
                    .HasColumnType("TEXT");
                b.Property<string>("MarcaModelo")
                    .HasMaxLength(128)
                    .HasColumnType("TEXT");
                b.Property<int>("MesesVidaUtilTotal")
                    .HasColumnType("INTEGER");
                b.Property<string>("MonedaCodigo")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("TEXT");
                b.Property<string>("Ubicacion")
                    .HasMaxLength(128)
                    .HasColumnType("TEXT");
                // The precision and scale here must match the migration. A mismatch would make the
                // next generated migration emit an AlterColumn that nobody intended.
                b.Property<decimal>("ValorResidualEstimado")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");
                b.HasKey("IdActivo");
                b.HasIndex("Estado");
                b.HasIndex("IdCategoria");
                // This mirrors the unique index in the migration. Removing IsUnique here would
                // produce a later migration that drops the uniqueness rule.
                b.HasIndex("IdEmpresa", "CodigoPlacaSerial")
                    .IsUnique();
                b.ToTable("ActivosFijos");
            });
            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.CategoriaActivoFijo", b =>
            {
                b.Property<long>("IdCategoria")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");
                b.Property<bool>("Activo")
                    .HasColumnType("INTEGER");
                b.Property<int>("IdCuentaFinancieraActivo")
                    .HasColumnType("INTEGER");
                b.Property<int>("IdCuentaFinancieraDeprecAcum")
                    .HasColumnType("INTEGER");
                b.Property<int>("IdCuentaFinancieraDeprecGasto")
                    .HasColumnType("INTEGER");
                b.Property<int>("IdCuentaFinancieraGananciaVenta")
                    .HasColumnType("INTEGER");
                b.Property<int>("IdCuentaFinancieraPerdidaBaja")
                    .HasColumnType("INTEGER");
                b.Property<int>("IdCuentaFinancieraPerdidaVenta")
                    .HasColumnType("INTEGER");
                b.Property<Guid?>("IdEmpresa")
                    .HasColumnType("TEXT");
                b.Property<int>("MetodoDepreciacion")
                    .HasColumnType("INTEGER");
                b.Property<string>("Nombre")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");
                // Scale 2 matches the migration, so percentages with more than two decimals do not
                // fit the declared scale.
                b.Property<decimal>("PorcentajeDepreciacionAnual")
                    .HasPrecision(5, 2)
                    .HasColumnType("TEXT");
                b.Property<int>("VidaUtilMeses")
                    .HasColumnType("INTEGER");
                b.HasKey("IdCategoria");
                // No IsUnique call means duplicate category names are accepted within a company,
                // as the migration also allows.
                b.HasIndex("IdEmpresa", "Nombre");
                b.ToTable("CategoriasActivoFijo");
            });
            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.HistoricoDepreciacion", b =>
            {
                b.Property<long>("IdDepreciacion")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");
                b.Property<decimal>("CuotaMensualDepreciada")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");
                b.Property<decimal>("DepreciacionAcumuladaCorte")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");
                b.Property<DateTime>("FechaEjecucionUtc")
                    .HasColumnType("TEXT");
                b.Property<long>("IdActivo")
                    .HasColumnType("INTEGER");
                b.Property<int?>("IdMovimientoFinanzasAsiento")
                    .HasColumnType("INTEGER");
                b.Property<DateTime>("PeriodoFecha")
                    .HasColumnType("TEXT");
                b.Property<decimal>("ValorEnLibrosCorte")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");
                b.HasKey("IdDepreciacion");
                b.HasIndex("PeriodoFecha");
                // This is the rule that allows one depreciation entry per asset and period, and it
                // must stay in step with the migration's unique index.
                b.HasIndex("IdActivo", "PeriodoFecha")
                    .IsUnique();
                b.ToTable("HistoricosDepreciacion");
            });
            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.ActivoFijo", b =>
            {
                // Relationships are declared in a separate pass after all entities, so both ends
                // already exist in the model when they are linked. Restrict blocks deleting a
                // category that still has assets.
                b.HasOne("ZenvaRa.ActivosFijos.Shared.Entities.CategoriaActivoFijo", "Categoria")
                    .WithMany("Activos")
                    .HasForeignKey("IdCategoria")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();
                b.Navigation("Categoria");
            });
            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.HistoricoDepreciacion", b =>
            {
                // With Cascade in the model, EF Core also deletes tracked history rows when their
                // asset is deleted, matching the database rule.
                b.HasOne("ZenvaRa.ActivosFijos.Shared.Entities.ActivoFijo", "Activo")
                    .WithMany("HistoricoDepreciaciones")
                    .HasForeignKey("IdActivo")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
                b.Navigation("Activo");
            });
            // These are inverse navigations only; they add no columns or keys.
            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.ActivoFijo", b =>
            {
                b.Navigation("HistoricoDepreciaciones");
            });
            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.CategoriaActivoFijo", b =>
            {
                b.Navigation("Activos");
            });
#pragma warning restore 612, 618
        }
    }
}
