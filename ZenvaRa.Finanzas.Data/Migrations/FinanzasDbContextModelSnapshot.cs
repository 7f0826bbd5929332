/*
 * Records the Entity Framework Core model for the finance database: four entities mapped to SQLite
 * column types, their keys, indexes, seed rows and the relationships between them. The migrations
 * tooling compares the current DbContext model against this one to work out what the next
 * migration must change. The relationships are configured in separate blocks after the entity
 * definitions, so each referenced entity is defined before any foreign key points at it. Editing
 * this by hand without a matching migration makes later diffs produce wrong schema changes.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#pragma warning disable 219, 612, 618

namespace ZenvaRa.Finanzas.Data.Migrations
{
    [DbContext(typeof(FinanzasDbContext))]
    partial class FinanzasDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// EF Core calls this to rebuild the stored model. Everything here describes the schema as
        /// of the latest migration, not what the current entity classes say.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");
            // Only SQLite type names appear (INTEGER, TEXT), so this model targets the SQLite
            // provider.
            modelBuilder.Entity("ZenvaRa.Finanzas.Shared.Entities.CuentaFinanciera", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");
                    // SQLite has no boolean type, so the flag is stored as an INTEGER holding 0 or
                    // 1.
                    b.Property<bool>("Estado")
                        .HasColumnType("INTEGER");
                    b.Property<string>("Nombre")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");
                    b.Property<int>("TipoCuenta")
                        .HasColumnType("INTEGER");
                    b.HasKey("Id");
                    // A null schema means the table is created without a schema qualifier, which
                    // SQLite does not use anyway.
                    b.ToTable("CuentasFinancieras", (string)null);
                    // The seed rows have fixed keys, so other seed data can refer to them by Id.
                    // TipoCuenta is not unique: rows 10 and 12 both carry 10. Changing, adding or
                    // removing a row here makes the next migration emit matching insert, update or
                    // delete statements.
                    b.HasData(
                        new { Id = 1, Estado = true, Nombre = "Caja POS", TipoCuenta = 1 },
                        new { Id = 2, Estado = true, Nombre = "Banco", TipoCuenta = 2 },
                        new { Id = 3, Estado = true, Nombre = "Activo Fijo", TipoCuenta = 3 },
                        new { Id = 4, Estado = true, Nombre = "Inventario", TipoCuenta = 4 },
                        new { Id = 5, Estado = true, Nombre = "Cuentas por Cobrar", TipoCuenta = 5 },
                        new { Id = 6, Estado = true, Nombre = "Cuentas por Pagar", TipoCuenta = 6 },
                        new { Id = 7, Estado = true, Nombre = "IVA por Pagar", TipoCuenta = 7 },
                        new { Id = 8, Estado = true, Nombre = "Ingresos", TipoCuenta = 8 },
                        new { Id = 9, Estado = true, Nombre = "Gastos", TipoCuenta = 9 },
                        new { Id = 10, Estado = true, Nombre = "Aportes de Capital", TipoCuenta = 10 },
                        new { Id = 11, Estado = true, Nombre = "Costos Directos / Costo de Ventas", TipoCuenta = 11 },
                        new { Id = 12, Estado = true, Nombre = "Resultados Acumulados", TipoCuenta = 10 });
                });
            modelBuilder.Entity("ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento", b =>
                {
                    b.Property<int>("IdDetalleMovimiento")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");
                    b.Property<bool>("Estado")
                        .HasColumnType("INTEGER");
                    b.Property<int>("IdCuentaFinanciera")
                        .HasColumnType("INTEGER");
                    b.Property<int>("IdFormaPago")
                        .HasColumnType("INTEGER");
                    b.Property<int>("IdMovimiento")
                        .HasColumnType("INTEGER");
                    b.Property<string>("Moneda")
                        .IsRequired()
                        .HasMaxLength(5)
                        .HasColumnType("TEXT");
                    // The SQLite provider stores decimal values as TEXT. HasPrecision(18, 2) is
                    // kept as model metadata, so amounts carry two decimal places.
                    b.Property<decimal>("Monto")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");
                    b.Property<decimal>("MontoBase")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");
                    b.Property<string>("NumeroOperacion")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");
                    // Exchange rates keep six decimal places, against two for the amounts, so a
                    // rate such as 36.624500 is not rounded.
                    b.Property<decimal>("TasaCambio")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");
                    b.Property<string>("TipoLinea")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");
                    b.HasKey("IdDetalleMovimiento");
                    // Each foreign key column gets its own index, so looking up the details for a
                    // given account, payment method or movement does not scan the whole table.
                    b.HasIndex("IdCuentaFinanciera");
                    b.HasIndex("IdFormaPago");
                    b.HasIndex("IdMovimiento");
                    b.ToTable("DetallesMovimiento", (string)null);
                });
            modelBuilder.Entity("ZenvaRa.Finanzas.Shared.Entities.FormaPago", b =>
                {
                    b.Property<int>("IdFormaPago")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");
                    b.Property<bool>("Estado")
                        .HasColumnType("INTEGER");
                    // No relationship is configured for this long column anywhere in the model, so
                    // it is a plain nullable value with no foreign key constraint.
                    b.Property<long?>("IdCuentaBancaria")
                        .HasColumnType("INTEGER");
                    // This nullable column also has no relationship configured, so the database
                    // does not check that it refers to an existing CuentaFinanciera row.
                    b.Property<int?>("IdCuentaFinanciera")
                        .HasColumnType("INTEGER");
                    b.Property<string>("Nombre")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");
                    b.Property<int>("Orden")
                        .HasColumnType("INTEGER");
                    b.Property<bool>("RequiereReferencia")
                        .HasColumnType("INTEGER");
                    b.HasKey("IdFormaPago");
                    b.ToTable("FormasPago", (string)null);
                    // Only the cash entry is linked to account 1. Transferencia and Crédito leave
                    // IdCuentaFinanciera null and are the two that set RequiereReferencia.
                    b.HasData(
                        new { IdFormaPago = 1, Estado = true, IdCuentaFinanciera = 1, Nombre = "Efectivo", Orden = 1, RequiereReferencia = false },
                        new { IdFormaPago = 2, Estado = true, Nombre = "Transferencia", Orden = 2, RequiereReferencia = true },
                        new { IdFormaPago = 3, Estado = true, Nombre = "Crédito", Orden = 3, RequiereReferencia = true });
                });
            modelBuilder.Entity("ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero", b =>
                {
                    b.Property<int>("IdMovimiento")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");
                    // Required strings become NOT NULL columns. HasMaxLength is recorded in the
                    // model, but SQLite does not enforce TEXT lengths.
                    b.Property<string>("Descripcion")
                        .IsRequired()
                        .HasMaxLength(250)
                        .HasColumnType("TEXT");
                    b.Property<bool>("Estado")
                        .HasColumnType("INTEGER");
                    // The SQLite provider stores DateTime as TEXT, so the Fecha index orders rows
                    // by that text form.
                    b.Property<DateTime>("Fecha")
                        .HasColumnType("TEXT");
                    b.Property<string>("GrupoContable")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");
                    // IdSesion is nullable, so a movement can exist without being tied to a
                    // session.
                    b.Property<int?>("IdSesion")
                        .HasColumnType("INTEGER");
                    b.Property<int>("IdUsuario")
                        .HasColumnType("INTEGER");
                    b.Property<string>("ModuloOrigen")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");
                    // This column is neither required nor length-limited, unlike the other
                    // currency field Moneda, which is capped at 5 characters.
                    b.Property<string>("MonedaVuelto")
                        .HasColumnType("TEXT");
                    b.Property<decimal>("MontoRecibido")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");
                    b.Property<decimal>("MontoTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");
                    b.Property<int>("ReferenciaId")
                        .HasColumnType("INTEGER");
                    // TasaVuelto is nullable while Vuelto is not, so a zero change amount can be
                    // stored with no rate.
                    b.Property<decimal?>("TasaVuelto")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");
                    b.Property<string>("TipoMovimiento")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");
                    b.Property<decimal>("Vuelto")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");
                    b.HasKey("IdMovimiento");
                    b.HasIndex("Estado");
                    b.HasIndex("Fecha");
                    b.HasIndex("IdSesion");
                    // Column order in the composite index matters. It serves queries that filter
                    // on GrupoContable alone or on GrupoContable plus a Fecha range, but not
                    // queries on Fecha alone, which rely on the single-column index above.
                    b.HasIndex("GrupoContable", "Fecha");
                    // This index serves lookups of the movements recorded for a given source
                    // module and reference id.
                    b.HasIndex("ModuloOrigen", "ReferenciaId");
                    b.ToTable("MovimientosFinancieros", (string)null);
                });
            // A second block for the same entity adds its relationships once all the referenced
            // entities are defined.
            modelBuilder.Entity("ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento", b =>
                {
                    // Restrict means an account that is still referenced by any detail row cannot
                    // be deleted; the database rejects the delete instead of removing or orphaning
                    // the details.
                    b.HasOne("ZenvaRa.Finanzas.Shared.Entities.CuentaFinanciera", "CuentaFinanciera")
                        .WithMany()
                        .HasForeignKey("IdCuentaFinanciera")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                    // Restrict likewise blocks deleting a payment method while details still use
                    // it.
                    b.HasOne("ZenvaRa.Finanzas.Shared.Entities.FormaPago", "FormaPago")
                        .WithMany()
                        .HasForeignKey("IdFormaPago")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                    // Cascade means deleting a movement also deletes all of its detail lines.
                    // WithMany("Detalles") ties this foreign key to the collection navigation on
                    // the movement.
                    b.HasOne("ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero", "Movimiento")
                        .WithMany("Detalles")
                        .HasForeignKey("IdMovimiento")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                    b.Navigation("CuentaFinanciera");
                    b.Navigation("FormaPago");
                    b.Navigation("Movimiento");
                });
            // This block declares the collection side of the movement-to-detail relationship
            // configured above.
            modelBuilder.Entity("ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero", b =>
                {
                    b.Navigation("Detalles");
                });
#pragma warning restore 612, 618
        }
    }
}
