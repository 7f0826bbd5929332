using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenvaRa.Compras.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ComprasDbContext))]
    [Migration("20260923194243_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Children go before their parents so no foreign key is left pointing at a dropped
            // table: CostosAdicionalesCompra, DetallesCompra and PagosCompra reference Compras,
            // and DetallesDevolucionCompra references DevolucionesCompra.
            migrationBuilder.DropTable(
                name: "CostosAdicionalesCompra");

            migrationBuilder.DropTable(
                name: "DetallesCompra");

            migrationBuilder.DropTable(
                name: "DetallesDevolucionCompra");

            migrationBuilder.DropTable(
                name: "DetallesOrdenCompra");

            migrationBuilder.DropTable(
                name: "PagosCompra");

            // DevolucionesCompra can only go once DetallesDevolucionCompra is gone, and it must go
            // before Compras because it references that table through IdCompra.
            migrationBuilder.DropTable(
                name: "DevolucionesCompra");

            // OrdenesCompra is only referenced by DetallesOrdenCompra, dropped above; no table in
            // this model has a foreign key from Compras to OrdenesCompra.
            migrationBuilder.DropTable(
                name: "OrdenesCompra");

            // Compras is dropped last because four tables hold required foreign keys to it; moving
            // this call earlier fails on any provider that enforces those constraints.
            migrationBuilder.DropTable(
                name: "Compras");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This snapshot records the model the migration targets, and EF Core compares later
            // model changes against it; edits here do not change the database.
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.12");

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.Compra", b =>
                {
                    // On SQLite a long key stored as INTEGER with ValueGeneratedOnAdd becomes the
                    // rowid alias, so the database assigns the value on insert.
                    b.Property<long>("IdCompra")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("EmpresaTransporte")
                        .HasColumnType("TEXT");

                    b.Property<int>("EstadoOrden")
                        .HasColumnType("INTEGER");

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

                    // Every decimal is stored as TEXT on SQLite, so the database compares and
                    // sorts these columns as strings; ordering or summing in SQL does not follow
                    // numeric order.
                    b.Property<decimal>("GranTotalLanded")
                        .HasColumnType("TEXT");

                    b.Property<long?>("IdActivoFijoGenerado")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdEmpresa")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdMovimientoFinanzas")
                        .HasColumnType("INTEGER");

                    // IdOrdenCompraRef is only a nullable number with no relationship configured,
                    // so the database does not check that it names an existing OrdenesCompra row.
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

                    // Only the members marked IsRequired are NOT NULL among the string columns;
                    // the others accept null.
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

                    // NumeroCompra must be unique within one IdEmpresa, but two companies may
                    // reuse the same number; a duplicate inside one company fails on insert.
                    b.HasIndex("IdEmpresa", "NumeroCompra")
                        .IsUnique();

                    // This index is not unique, so the same supplier invoice number may be stored
                    // more than once for a company and supplier; it only speeds up lookups by
                    // those three columns.
                    b.HasIndex("IdEmpresa", "IdProveedor", "NumeroFacturaProveedor");

                    b.ToTable("Compras");
                });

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

                    // IdCompra is the foreign key to Compras configured further down with cascade
                    // delete.
                    b.Property<long>("IdCompra")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MetodoProrrateo")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Monto")
                        .HasColumnType("TEXT");

                    b.HasKey("IdCosto");

                    // EF Core indexes each foreign key column so joins and cascade deletes from
                    // the parent don't scan the whole child table.
                    b.HasIndex("IdCompra");

                    b.ToTable("CostosAdicionalesCompra");
                });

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

                    b.Property<decimal>("Cbm")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("CostoProrrateado")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("CostoUnitarioFactura")
                        .HasColumnType("TEXT");

                    // These per-line cost columns are separate stored values; nothing in the
                    // schema ties them to each other or to the totals on Compras.
                    b.Property<decimal>("CostoUnitarioRealLanded")
                        .HasColumnType("TEXT");

                    b.Property<string>("DescripcionItem")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<long>("IdCompra")
                        .HasColumnType("INTEGER");

                    // IdPresentacion and IdProducto are nullable int columns with no relationship,
                    // so a line can exist without a product and the ids are not checked against
                    // any table.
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

                    b.HasIndex("IdCompra");

                    b.ToTable("DetallesCompra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleDevolucionCompra", b =>
                {
                    b.Property<long>("IdDetalleDevolucion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CantidadDevuelta")
                        .HasColumnType("INTEGER");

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

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleOrdenCompra", b =>
                {
                    b.Property<long>("IdDetalleOrden")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CantidadPedida")
                        .HasColumnType("INTEGER");

                    // CantidadRecibida and CantidadPedida are independent integers; the schema
                    // sets no limit between them and no range on either.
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

                    b.Property<string>("NumeroNotaCreditoProveedor")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("IdDevolucion");

                    b.HasIndex("IdCompra");

                    b.ToTable("DevolucionesCompra");
                });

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

                    // IdCompraGenerada is a plain nullable column with no foreign key, so the link
                    // from an order to a purchase is not enforced by the database.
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

                    b.Property<decimal>("TotalEstimado")
                        .HasColumnType("TEXT");

                    b.HasKey("IdOrdenCompra");

                    // NumeroOrden is unique per IdEmpresa, following the same rule as NumeroCompra
                    // on Compras.
                    b.HasIndex("IdEmpresa", "NumeroOrden")
                        .IsUnique();

                    b.ToTable("OrdenesCompra");
                });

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

                    // Unlike the other movement references in this model, IdMovimientoFinanzasRef
                    // here is a non-nullable long, so every payment row must carry a value.
                    b.Property<long>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Moneda")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Monto")
                        .HasColumnType("TEXT");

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

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.CostoAdicionalCompra", b =>
                {
                    // Deleting a Compra removes its additional costs in the same operation because
                    // the relationship is required and set to cascade.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("CostosAdicionales")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleCompra", b =>
                {
                    // Purchase lines cascade with their Compra, so a Compra can't be deleted while
                    // keeping its lines.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("Detalles")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleDevolucionCompra", b =>
                {
                    // Return lines cascade from their DevolucionCompra, which in turn cascades
                    // from Compra, so deleting a Compra removes its returns and their lines in two
                    // steps.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.DevolucionCompra", "Devolucion")
                        .WithMany("Detalles")
                        .HasForeignKey("IdDevolucion")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Devolucion");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleOrdenCompra", b =>
                {
                    // Order lines cascade with their OrdenCompra; OrdenCompra itself has no
                    // relationship to Compra in this model.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.OrdenCompra", "OrdenCompra")
                        .WithMany("Detalles")
                        .HasForeignKey("IdOrdenCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("OrdenCompra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DevolucionCompra", b =>
                {
                    // Deleting a Compra deletes its DevolucionesCompra rows, and through them
                    // their detail lines.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("Devoluciones")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.PagoCompra", b =>
                {
                    // Payments cascade with their Compra, so deleting a purchase also removes its
                    // payment records.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("Pagos")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            // These calls name the collection side of the relationships above; the names must
            // match the collection properties on the entity classes.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.Compra", b =>
                {
                    b.Navigation("CostosAdicionales");

                    b.Navigation("Detalles");

                    b.Navigation("Devoluciones");

                    b.Navigation("Pagos");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DevolucionCompra", b =>
                {
                    b.Navigation("Detalles");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.OrdenCompra", b =>
                {
                    b.Navigation("Detalles");
                });
#pragma warning restore 612, 618
        }
    }
}
