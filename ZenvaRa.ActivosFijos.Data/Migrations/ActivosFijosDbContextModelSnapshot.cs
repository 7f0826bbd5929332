/*
 * Holds the model as of the latest migration, so EF Core can compare it with ActivosFijosDbContext
 * when a new migration is added. It describes the three entities by full type name with SQLite
 * column types. Separate later blocks then describe the two relationships and the navigations on
 * each side. Unlike OnModelCreating, it also lists properties mapped only by convention, such as
 * dates, account ids, int-valued fields and audit fields. Schema edits belong in the context
 * configuration, followed by a new migration, not here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ZenvaRa.ActivosFijos.Data.Data;

#nullable disable

namespace ZenvaRa.ActivosFijos.Data.Migrations
{
    [DbContext(typeof(ActivosFijosDbContext))]
    partial class ActivosFijosDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// The migrations tooling compares this model with the current context model to work out
        /// which schema changes a new migration needs.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records which EF Core version this model was built with; it carries no schema
            // information.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            // Entities are referred to by full type-name strings rather than by their CLR types.
            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.ActivoFijo", b =>
                {
                    b.Property<long>("IdActivo")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CodigoPlacaSerial")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    // Int-valued fields such as CondicionCompra and Estado get no explicit
                    // configuration in OnModelCreating; they appear here through convention
                    // mapping.
                    b.Property<int>("CondicionCompra")
                        .HasColumnType("INTEGER");

                    // SQLite has no decimal column type, so decimals are stored as TEXT while the
                    // 18,4 precision is kept as model metadata.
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

                    // DateTime values are likewise stored as TEXT columns in SQLite.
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

                    // Nullable company id stored as TEXT; SQLite treats NULLs in a unique index as
                    // distinct, so the plate-serial uniqueness below only constrains rows that
                    // carry a company id.
                    b.Property<Guid?>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<int?>("IdMovimientoFinanzasBaja")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdMovimientoFinanzasCompra")
                        .HasColumnType("INTEGER");

                    // Required here by convention, although OnModelCreating does not configure it.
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

                    b.Property<decimal>("ValorResidualEstimado")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.HasKey("IdActivo");

                    b.HasIndex("Estado");

                    b.HasIndex("IdCategoria");

                    b.HasIndex("IdEmpresa", "CodigoPlacaSerial")
                        .IsUnique();

                    // The null schema argument places the table in the database's default schema.
                    b.ToTable("ActivosFijos", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.CategoriaActivoFijo", b =>
                {
                    b.Property<long>("IdCategoria")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Booleans become INTEGER columns in SQLite, holding 0 or 1.
                    b.Property<bool>("Activo")
                        .HasColumnType("INTEGER");

                    // The six IdCuentaFinanciera columns are plain integers; no relationship is
                    // configured for them in this model.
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

                    b.Property<decimal>("PorcentajeDepreciacionAnual")
                        .HasPrecision(5, 2)
                        .HasColumnType("TEXT");

                    b.Property<int>("VidaUtilMeses")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdCategoria");

                    b.HasIndex("IdEmpresa", "Nombre");

                    b.ToTable("CategoriasActivoFijo", (string)null);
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

                    // Nullable, so a depreciation row may exist without a linked finance entry id.
                    b.Property<int?>("IdMovimientoFinanzasAsiento")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("PeriodoFecha")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("ValorEnLibrosCorte")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.HasKey("IdDepreciacion");

                    b.HasIndex("PeriodoFecha");

                    // Composite unique index enforcing one row per asset and period, as configured
                    // in the context.
                    b.HasIndex("IdActivo", "PeriodoFecha")
                        .IsUnique();

                    b.ToTable("HistoricosDepreciacion", (string)null);
                });

            // Relationships are described in a second pass after all entity tables, so each
            // referenced entity is already declared.
            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.ActivoFijo", b =>
                {
                    // IsRequired matches the non-nullable long IdCategoria foreign key, so every
                    // asset must have a category.
                    b.HasOne("ZenvaRa.ActivosFijos.Shared.Entities.CategoriaActivoFijo", "Categoria")
                        .WithMany("Activos")
                        .HasForeignKey("IdCategoria")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Categoria");
                });

            modelBuilder.Entity("ZenvaRa.ActivosFijos.Shared.Entities.HistoricoDepreciacion", b =>
                {
                    // Cascade matches OnDelete in the context, so deleting an asset deletes its
                    // history rows.
                    b.HasOne("ZenvaRa.ActivosFijos.Shared.Entities.ActivoFijo", "Activo")
                        .WithMany("HistoricoDepreciaciones")
                        .HasForeignKey("IdActivo")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Activo");
                });

            // These last blocks register the collection navigations on the principal side of each
            // relationship.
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
