/*
 * Describes to Entity Framework Core the SQLite schema for purchasing: supplier invoices, their
 * lines, extra costs and payments, purchase orders with their lines, and purchase returns with
 * their lines. BuildModel first declares each entity's columns, key, indexes and table name. A
 * second group of blocks reopens entities to add foreign keys and cascade deletes, and a last
 * group names the collection navigations on the parent side. When a migration is added, EF Core
 * diffs the current model against this snapshot to decide which schema changes to emit, so the
 * snapshot must stay in step with the existing migrations.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ZenvaRa.Compras.Data;

#nullable disable

namespace ZenvaRa.Compras.Data.Migrations
{
    [DbContext(typeof(ComprasDbContext))]
    partial class ComprasDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities and properties are named by strings, not CLR types, so this model stays
        /// buildable if the entity classes later change; only the migration tooling reads it.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records which EF Core version last wrote this snapshot; it is metadata only and
            // creates no table or column.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            // The purchase invoice entity, stored in FacturasCompra rather than a table named
            // after the class. Columns are listed alphabetically, not in the table's physical
            // order.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.Compra", b =>
                {
                    // A long key on an INTEGER column with ValueGeneratedOnAdd lets SQLite assign
                    // the id on insert. A new entity is saved with the key unset and receives the
                    // database value after SaveChanges.
                    b.Property<long>("IdCompra")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // With #nullable disable and no IsRequired, this string column accepts NULL.
                    // In this table only MonedaCodigo, NumeroCompra, NumeroFacturaProveedor and
                    // TipoDocumento are NOT NULL.
                    b.Property<string>("EmpresaTransporte")
                        .HasColumnType("TEXT");

                    // Stored as a plain INTEGER, and the schema does not restrict which integers
                    // may be written. The same holds for MetodoProrrateo and TipoCompra below.
                    b.Property<int>("EstadoOrden")
                        .HasColumnType("INTEGER");

                    // A DateTime? maps to a nullable TEXT column, since SQLite has no date type.
                    // FechaEmision and FechaRecepcion are non-nullable and always hold a value.
                    b.Property<DateTime?>("FechaDespacho")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaEmision")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FechaEstimadaLlegada")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaRecepcion")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FechaVencimiento")
                        .HasColumnType("TEXT");

                    // SQLite has no decimal type, so EF Core's SQLite provider keeps decimals as
                    // TEXT to preserve their exact digits. Every money, rate and measure column in
                    // this model follows the same mapping.
                    b.Property<decimal>("GranTotalLanded")
                        .HasColumnType("TEXT");

                    // This id and IdMovimientoFinanzas below get no relationship in this model.
                    // The database does not check that they point at an existing row, and deleting
                    // the target row leaves the value in place.
                    b.Property<long?>("IdActivoFijoGenerado")
                        .HasColumnType("INTEGER");

                    // Non-nullable and the leading column of both indexes below, so lookups
                    // filtered by company can use either index.
                    b.Property<long>("IdEmpresa")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdMovimientoFinanzas")
                        .HasColumnType("INTEGER");

                    // IdOrdenCompraRef here and IdCompraGenerada on OrdenCompra link order and
                    // invoice in both directions as plain columns. Nothing in the schema keeps the
                    // two in step.
                    b.Property<long?>("IdOrdenCompraRef")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IdPaisOrigenAduanero")
                        .HasColumnType("TEXT");

                    b.Property<long>("IdProveedor")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdUsuario")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MetodoProrrateo")
                        .HasColumnType("INTEGER");

                    // IsRequired makes the column NOT NULL, so the database rejects a row saved
                    // with a null currency code.
                    b.Property<string>("MonedaCodigo")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoExento")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoImpuesto")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoTotalFactura")
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroCompra")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroControlFiscal")
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroFacturaProveedor")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroGuiaTracking")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("SubtotalBaseImponible")
                        .HasColumnType("TEXT");

                    // Non-nullable decimal: a row saved without setting it stores the CLR default
                    // 0, not NULL.
                    b.Property<decimal>("TasaCambio")
                        .HasColumnType("TEXT");

                    b.Property<int>("TipoCompra")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TipoDocumento")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalCostosAdicionales")
                        .HasColumnType("TEXT");

                    b.HasKey("IdCompra");

                    // Purchase numbers are unique per company only. Company 1 and company 2 may
                    // both use "C-0001", but a second "C-0001" for company 1 fails on insert.
                    b.HasIndex("IdEmpresa", "NumeroCompra")
                        .IsUnique();

                    // Not unique: it speeds lookups by company, supplier and supplier invoice
                    // number. The schema does not stop the same supplier invoice from being stored
                    // twice.
                    b.HasIndex("IdEmpresa", "IdProveedor", "NumeroFacturaProveedor");

                    b.ToTable("FacturasCompra");
                });

            // Extra costs attached to a purchase. IdCompra becomes a required foreign key in the
            // relationship block further down.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.CostoAdicionalCompra", b =>
                {
                    b.Property<long>("IdCosto")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CategoriaCosto")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Concepto")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<long>("IdCompra")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    // Each cost row carries its own MetodoProrrateo column, separate from the one
                    // on the purchase. The schema stores both and ties neither to the other.
                    b.Property<int>("MetodoProrrateo")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Monto")
                        .HasColumnType("TEXT");

                    b.HasKey("IdCosto");

                    b.HasIndex("IdCompra");

                    b.ToTable("CostosAdicionalesCompra");
                });

            // Invoice lines, stored in DetallesFacturaCompra. IdProducto and IdPresentacion are
            // nullable int rather than long, and no relationship is configured for either.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleCompra", b =>
                {
                    b.Property<long>("IdDetalleCompra")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Alto")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Ancho")
                        .HasColumnType("TEXT");

                    b.Property<int>("Cantidad")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CantidadPresentacion")
                        .HasColumnType("INTEGER");

                    // Cbm, the three dimensions and the weight are stored independently. No
                    // computed column or constraint derives Cbm from Alto, Ancho and Largo.
                    b.Property<decimal>("Cbm")
                        .HasColumnType("TEXT");

                    // CostoUnitarioFactura, CostoProrrateado, CostoUnitarioRealLanded and Subtotal
                    // are separate stored columns. The database calculates none of them, so each
                    // holds whatever value was saved.
                    b.Property<decimal>("CostoProrrateado")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("CostoUnitarioFactura")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("CostoUnitarioRealLanded")
                        .HasColumnType("TEXT");

                    b.Property<string>("DescripcionItem")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<long>("IdCompra")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdPresentacion")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdProducto")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Largo")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("PesoKg")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Subtotal")
                        .HasColumnType("TEXT");

                    b.HasKey("IdDetalleCompra");

                    // Supports loading a purchase's lines and finding the rows removed by the
                    // cascade delete declared below.
                    b.HasIndex("IdCompra");

                    b.ToTable("DetallesFacturaCompra");
                });

            // Return lines, owned by a DevolucionCompra through IdDevolucion.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleDevolucionCompra", b =>
                {
                    b.Property<long>("IdDetalleDevolucion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CantidadDevuelta")
                        .HasColumnType("INTEGER");

                    // Stores the reversed unit cost on the return line itself. Nothing links it to
                    // the cost columns of the original invoice line.
                    b.Property<decimal>("CostoUnitarioReversado")
                        .HasColumnType("TEXT");

                    b.Property<string>("DescripcionItem")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<long>("IdDevolucion")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdPresentacion")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdProducto")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Subtotal")
                        .HasColumnType("TEXT");

                    b.HasKey("IdDetalleDevolucion");

                    b.HasIndex("IdDevolucion");

                    b.ToTable("DetallesDevolucionCompra");
                });

            // Purchase order lines. CantidadRecibida sits beside CantidadPedida with no constraint
            // keeping the received quantity at or below the ordered one.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleOrdenCompra", b =>
                {
                    b.Property<long>("IdDetalleOrden")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CantidadPedida")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CantidadRecibida")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("CostoUnitarioPactado")
                        .HasColumnType("TEXT");

                    b.Property<string>("DescripcionItem")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<long>("IdOrdenCompra")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdPresentacion")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdProducto")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Subtotal")
                        .HasColumnType("TEXT");

                    b.HasKey("IdDetalleOrden");

                    b.HasIndex("IdOrdenCompra");

                    b.ToTable("DetallesOrdenCompra");
                });

            // Purchase returns. IdCompra is an ordinary column here, never tied to FacturasCompra
            // by a relationship.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DevolucionCompra", b =>
                {
                    b.Property<long>("IdDevolucion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaDevolucion")
                        .HasColumnType("TEXT");

                    b.Property<long>("IdCompra")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdEmpresa")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdMovimientoFinanzas")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("MontoTotalReversado")
                        .HasColumnType("TEXT");

                    b.Property<string>("Motivo")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Required but neither indexed nor unique, so the same credit note number may
                    // appear on several returns.
                    b.Property<string>("NumeroNotaCreditoProveedor")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("IdDevolucion");

                    // An index only: deleting a Compra does not cascade to its returns, and a
                    // return can keep an IdCompra with no matching invoice row.
                    b.HasIndex("IdCompra");

                    b.ToTable("DevolucionesCompra");
                });

            // Purchase orders, stored in OrdenesCompra.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.OrdenCompra", b =>
                {
                    b.Property<long>("IdOrdenCompra")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("EmpresaTransporte")
                        .HasColumnType("TEXT");

                    b.Property<int>("Estado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaEmision")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FechaEstimadaEntrega")
                        .HasColumnType("TEXT");

                    // Nullable: an order with no invoice produced from it leaves this column NULL.
                    b.Property<long?>("IdCompraGenerada")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdEmpresa")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IdPaisOrigenAduanero")
                        .HasColumnType("TEXT");

                    b.Property<long>("IdProveedor")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdUsuario")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MonedaCodigo")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoImpuesto")
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroGuiaTracking")
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroOrden")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Observaciones")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Subtotal")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TasaCambio")
                        .HasColumnType("TEXT");

                    b.Property<int>("TipoCompra")
                        .HasColumnType("INTEGER");

                    // Subtotal, MontoImpuesto and TotalEstimado are stored separately. The schema
                    // does not enforce any arithmetic between them.
                    b.Property<decimal>("TotalEstimado")
                        .HasColumnType("TEXT");

                    b.HasKey("IdOrdenCompra");

                    // Order numbers are unique per company, in the same way as invoice numbers
                    // above.
                    b.HasIndex("IdEmpresa", "NumeroOrden")
                        .IsUnique();

                    b.ToTable("OrdenesCompra");
                });

            // Payments made against a purchase invoice.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.PagoCompra", b =>
                {
                    b.Property<long>("IdPagoCompra")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaPago")
                        .HasColumnType("TEXT");

                    b.Property<string>("FormaPago")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<long>("IdCompra")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdComprobanteRetencionRef")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdCuentaFinanciera")
                        .HasColumnType("INTEGER");

                    // Non-nullable with no relationship: every payment row stores a value, which
                    // is 0 if it was never set, and the database does not check that it exists
                    // elsewhere.
                    b.Property<long>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Moneda")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Monto")
                        .HasColumnType("TEXT");

                    // Monto, MontoBase, TasaCambio and MontoRetencionFiscal are all stored. No
                    // constraint relates the amount, the base amount and the rate.
                    b.Property<decimal>("MontoBase")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoRetencionFiscal")
                        .HasColumnType("TEXT");

                    b.Property<string>("ReferenciaOperacion")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TasaCambio")
                        .HasColumnType("TEXT");

                    b.HasKey("IdPagoCompra");

                    b.HasIndex("IdCompra");

                    b.ToTable("PagosCompra");
                });

            // Relationships are declared only after every entity exists in the model, so both ends
            // are known when each foreign key is built.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.CostoAdicionalCompra", b =>
                {
                    // A required cascade: deleting a Compra also deletes its extra-cost rows in
                    // the database, and EF deletes tracked dependents on SaveChanges. IsRequired
                    // keeps IdCompra non-nullable.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("CostosAdicionales")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleCompra", b =>
                {
                    // Invoice lines follow the same required cascade, so removing an invoice
                    // removes every line with its IdCompra.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("Detalles")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleDevolucionCompra", b =>
                {
                    // Deleting a return deletes its own lines. Returns keep their IdCompra with no
                    // foreign key (the host's purchase, the store's one in OBBETIX).
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.DevolucionCompra", "Devolucion")
                        .WithMany("Detalles")
                        .HasForeignKey("IdDevolucion")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Names the reference from a return line back to its return, paired with the
                    // Detalles collection declared at the end.
                    b.Navigation("Devolucion");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleOrdenCompra", b =>
                {
                    // Deleting an order deletes its lines. The invoice it produced is left
                    // untouched, because IdCompraGenerada and IdOrdenCompraRef carry no
                    // relationship.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.OrdenCompra", "OrdenCompra")
                        .WithMany("Detalles")
                        .HasForeignKey("IdOrdenCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("OrdenCompra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.PagoCompra", b =>
                {
                    // Payments cascade with their invoice as well. The finance records named by
                    // IdMovimientoFinanzasRef are outside this model and are not deleted.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("Pagos")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            // Parent-side collections for the three relationships above. Each name must match the
            // string passed to WithMany for the navigation to pair correctly.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.Compra", b =>
                {
                    b.Navigation("CostosAdicionales");

                    b.Navigation("Detalles");

                    b.Navigation("Pagos");
                });

            // The collection side of the return-to-lines relationship.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DevolucionCompra", b =>
                {
                    b.Navigation("Detalles");
                });

            // The collection side of the order-to-lines relationship. A second reopening of
            // OrdenCompra is needed because navigations can be named only after the relationship
            // exists.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.OrdenCompra", b =>
                {
                    b.Navigation("Detalles");
                });
#pragma warning restore 612, 618
        }
    }
}
