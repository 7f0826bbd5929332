/*
 * Creates and removes the purchasing schema on SQLite, and describes the EF Core model that schema
 * matches. Up builds eight tables. Purchase invoices (FacturasCompra) and purchase orders
 * (OrdenesCompra) come first, then the tables whose required foreign keys point at them, and every
 * index is added only after all tables exist. Down drops the tables in reverse dependency order,
 * so no table still has a foreign key to a table already removed. BuildTargetModel restates the
 * same columns, keys, indexes and cascade relationships as entity metadata, so it must agree with
 * Up column for column.
 */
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
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // FacturasCompra is created first because four later tables declare required foreign
            // keys to its IdCompra: CostosAdicionalesCompra, DetallesFacturaCompra,
            // DevolucionesCompra and PagosCompra. SQLite has no decimal or date type, so decimal
            // and DateTime columns are declared TEXT, which keeps decimal values exact instead of
            // rounding them through floating point. The Sqlite:Autoincrement annotation gives
            // IdCompra the AUTOINCREMENT keyword: if rows 1 to 5 exist and row 5 is deleted, the
            // next insert receives 6, not 5.
            migrationBuilder.CreateTable(
                name: "FacturasCompra",
                columns: table => new
                {
                    IdCompra = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EmpresaTransporte = table.Column<string>(type: "TEXT", nullable: true),
                    EstadoOrden = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaDespacho = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaEmision = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaEstimadaLlegada = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaRecepcion = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaVencimiento = table.Column<DateTime>(type: "TEXT", nullable: true),
                    GranTotalLanded = table.Column<decimal>(type: "TEXT", nullable: false),
                    IdActivoFijoGenerado = table.Column<long>(type: "INTEGER", nullable: true),
                    IdEmpresa = table.Column<long>(type: "INTEGER", nullable: false),
                    IdMovimientoFinanzas = table.Column<long>(type: "INTEGER", nullable: true),
                    IdOrdenCompraRef = table.Column<long>(type: "INTEGER", nullable: true),
                    IdPaisOrigenAduanero = table.Column<string>(type: "TEXT", nullable: true),
                    IdProveedor = table.Column<long>(type: "INTEGER", nullable: false),
                    IdUsuario = table.Column<long>(type: "INTEGER", nullable: false),
                    MetodoProrrateo = table.Column<int>(type: "INTEGER", nullable: false),
                    MonedaCodigo = table.Column<string>(type: "TEXT", nullable: false),
                    MontoExento = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoImpuesto = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoTotalFactura = table.Column<decimal>(type: "TEXT", nullable: false),
                    NumeroCompra = table.Column<string>(type: "TEXT", nullable: false),
                    NumeroControlFiscal = table.Column<string>(type: "TEXT", nullable: true),
                    NumeroFacturaProveedor = table.Column<string>(type: "TEXT", nullable: false),
                    NumeroGuiaTracking = table.Column<string>(type: "TEXT", nullable: true),
                    SubtotalBaseImponible = table.Column<decimal>(type: "TEXT", nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", nullable: false),
                    TipoCompra = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoDocumento = table.Column<string>(type: "TEXT", nullable: false),
                    TotalCostosAdicionales = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Only the primary key is declared for this table. IdEmpresa, IdProveedor,
                    // IdUsuario, IdOrdenCompraRef, IdMovimientoFinanzas and IdActivoFijoGenerado
                    // carry no foreign key constraint, so the database accepts any integer in
                    // them, and keeping them consistent with other tables rests on the code that
                    // writes them.
                    table.PrimaryKey("PK_FacturasCompra", x => x.IdCompra);
                });

            // No foreign key joins OrdenesCompra and FacturasCompra in either direction. The
            // order-to-invoice link exists only as the nullable, unconstrained IdCompraGenerada
            // here and IdOrdenCompraRef on FacturasCompra, so keeping the two values consistent is
            // left to the writing code.
            migrationBuilder.CreateTable(
                name: "OrdenesCompra",
                columns: table => new
                {
                    IdOrdenCompra = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EmpresaTransporte = table.Column<string>(type: "TEXT", nullable: true),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaEmision = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaEstimadaEntrega = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IdCompraGenerada = table.Column<long>(type: "INTEGER", nullable: true),
                    IdEmpresa = table.Column<long>(type: "INTEGER", nullable: false),
                    IdPaisOrigenAduanero = table.Column<string>(type: "TEXT", nullable: true),
                    IdProveedor = table.Column<long>(type: "INTEGER", nullable: false),
                    IdUsuario = table.Column<long>(type: "INTEGER", nullable: false),
                    MonedaCodigo = table.Column<string>(type: "TEXT", nullable: false),
                    MontoImpuesto = table.Column<decimal>(type: "TEXT", nullable: false),
                    NumeroGuiaTracking = table.Column<string>(type: "TEXT", nullable: true),
                    NumeroOrden = table.Column<string>(type: "TEXT", nullable: false),
                    Observaciones = table.Column<string>(type: "TEXT", nullable: true),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", nullable: false),
                    TipoCompra = table.Column<int>(type: "INTEGER", nullable: false),
                    TotalEstimado = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Only the key is declared here; the per-company uniqueness of NumeroOrden
                    // comes later from IX_OrdenesCompra_IdEmpresa_NumeroOrden, once all tables
                    // exist.
                    table.PrimaryKey("PK_OrdenesCompra", x => x.IdOrdenCompra);
                });

            // Every cost row must belong to exactly one FacturasCompra row through the non-null
            // IdCompra. IdMovimientoFinanzasRef is nullable and unconstrained, so a cost can be
            // stored with no linked movement value.
            migrationBuilder.CreateTable(
                name: "CostosAdicionalesCompra",
                columns: table => new
                {
                    IdCosto = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CategoriaCosto = table.Column<string>(type: "TEXT", nullable: false),
                    Concepto = table.Column<string>(type: "TEXT", nullable: false),
                    IdCompra = table.Column<long>(type: "INTEGER", nullable: false),
                    IdMovimientoFinanzasRef = table.Column<long>(type: "INTEGER", nullable: true),
                    MetodoProrrateo = table.Column<int>(type: "INTEGER", nullable: false),
                    Monto = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CostosAdicionalesCompra", x => x.IdCosto);
                    // Cascade means that deleting a FacturasCompra row also deletes its cost rows,
                    // rather than the delete failing on the reference. SQLite applies this only on
                    // connections where foreign key enforcement is switched on.
                    table.ForeignKey(
                        name: "FK_CostosAdicionalesCompra_FacturasCompra_IdCompra",
                        column: x => x.IdCompra,
                        principalTable: "FacturasCompra",
                        principalColumn: "IdCompra",
                        onDelete: ReferentialAction.Cascade);
                });

            // Stores the invoice lines. Quantities are INTEGER, while money, weight and the size
            // columns (Largo, Ancho, Alto, Cbm) are TEXT decimals. IdProducto and IdPresentacion
            // are nullable, so a line can be stored with only DescripcionItem filled in.
            // CostoProrrateado and CostoUnitarioRealLanded are plain stored values; nothing in the
            // schema computes them.
            migrationBuilder.CreateTable(
                name: "DetallesFacturaCompra",
                columns: table => new
                {
                    IdDetalleCompra = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Alto = table.Column<decimal>(type: "TEXT", nullable: false),
                    Ancho = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cantidad = table.Column<int>(type: "INTEGER", nullable: false),
                    CantidadPresentacion = table.Column<int>(type: "INTEGER", nullable: false),
                    Cbm = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoProrrateado = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoUnitarioFactura = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoUnitarioRealLanded = table.Column<decimal>(type: "TEXT", nullable: false),
                    DescripcionItem = table.Column<string>(type: "TEXT", nullable: false),
                    IdCompra = table.Column<long>(type: "INTEGER", nullable: false),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: true),
                    Largo = table.Column<decimal>(type: "TEXT", nullable: false),
                    PesoKg = table.Column<decimal>(type: "TEXT", nullable: false),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesFacturaCompra", x => x.IdDetalleCompra);
                    // Same cascade rule as the cost rows: the lines are removed with their
                    // purchase. The required IdCompra means a line can never be inserted before
                    // its FacturasCompra row exists.
                    table.ForeignKey(
                        name: "FK_DetallesFacturaCompra_FacturasCompra_IdCompra",
                        column: x => x.IdCompra,
                        principalTable: "FacturasCompra",
                        principalColumn: "IdCompra",
                        onDelete: ReferentialAction.Cascade);
                });

            // DevolucionesCompra must come after FacturasCompra, which it references, and before
            // DetallesDevolucionCompra, which references it. Its own IdEmpresa is an unconstrained
            // copy, so the database does not check that it matches the company on the referenced
            // purchase.
            migrationBuilder.CreateTable(
                name: "DevolucionesCompra",
                columns: table => new
                {
                    IdDevolucion = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FechaDevolucion = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IdCompra = table.Column<long>(type: "INTEGER", nullable: false),
                    IdEmpresa = table.Column<long>(type: "INTEGER", nullable: false),
                    IdMovimientoFinanzas = table.Column<long>(type: "INTEGER", nullable: true),
                    MontoTotalReversado = table.Column<decimal>(type: "TEXT", nullable: false),
                    Motivo = table.Column<string>(type: "TEXT", nullable: false),
                    NumeroNotaCreditoProveedor = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DevolucionesCompra", x => x.IdDevolucion);
                    // This cascade is the first link of a two-level chain, because
                    // DetallesDevolucionCompra cascades from this table in turn. Example: a
                    // purchase with 3 lines, 1 cost, 2 payments and 1 return that has 2 return
                    // lines. Deleting that one FacturasCompra row removes 1 + 3 + 1 + 2 + 1 + 2 =
                    // 10 rows in total.
                    table.ForeignKey(
                        name: "FK_DevolucionesCompra_FacturasCompra_IdCompra",
                        column: x => x.IdCompra,
                        principalTable: "FacturasCompra",
                        principalColumn: "IdCompra",
                        onDelete: ReferentialAction.Cascade);
                });

            // DetallesOrdenCompra depends only on OrdenesCompra. CantidadPedida and
            // CantidadRecibida are both NOT NULL, so an ordered line with nothing received yet
            // must still store a number, such as 0, never null.
            migrationBuilder.CreateTable(
                name: "DetallesOrdenCompra",
                columns: table => new
                {
                    IdDetalleOrden = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CantidadPedida = table.Column<int>(type: "INTEGER", nullable: false),
                    CantidadRecibida = table.Column<int>(type: "INTEGER", nullable: false),
                    CostoUnitarioPactado = table.Column<decimal>(type: "TEXT", nullable: false),
                    DescripcionItem = table.Column<string>(type: "TEXT", nullable: false),
                    IdOrdenCompra = table.Column<long>(type: "INTEGER", nullable: false),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: true),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesOrdenCompra", x => x.IdDetalleOrden);
                    // The cascade runs from an order to its own lines only. Deleting an order
                    // leaves untouched any FacturasCompra row whose IdOrdenCompraRef names it,
                    // since no constraint joins them.
                    table.ForeignKey(
                        name: "FK_DetallesOrdenCompra_OrdenesCompra_IdOrdenCompra",
                        column: x => x.IdOrdenCompra,
                        principalTable: "OrdenesCompra",
                        principalColumn: "IdOrdenCompra",
                        onDelete: ReferentialAction.Cascade);
                });

            // IdCuentaFinanciera and IdMovimientoFinanzasRef are NOT NULL, so a payment row cannot
            // be saved without both values; IdComprobanteRetencionRef is optional. Monto,
            // MontoBase, MontoRetencionFiscal and TasaCambio are stored side by side, and the
            // schema enforces no arithmetic relation among them.
            migrationBuilder.CreateTable(
                name: "PagosCompra",
                columns: table => new
                {
                    IdPagoCompra = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FechaPago = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FormaPago = table.Column<string>(type: "TEXT", nullable: false),
                    IdCompra = table.Column<long>(type: "INTEGER", nullable: false),
                    IdComprobanteRetencionRef = table.Column<long>(type: "INTEGER", nullable: true),
                    IdCuentaFinanciera = table.Column<long>(type: "INTEGER", nullable: false),
                    IdMovimientoFinanzasRef = table.Column<long>(type: "INTEGER", nullable: false),
                    Moneda = table.Column<string>(type: "TEXT", nullable: false),
                    Monto = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoBase = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoRetencionFiscal = table.Column<decimal>(type: "TEXT", nullable: false),
                    ReferenciaOperacion = table.Column<string>(type: "TEXT", nullable: true),
                    TasaCambio = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PagosCompra", x => x.IdPagoCompra);
                    // Payments cascade with their purchase, so deleting a FacturasCompra row also
                    // erases its payment history.
                    table.ForeignKey(
                        name: "FK_PagosCompra_FacturasCompra_IdCompra",
                        column: x => x.IdCompra,
                        principalTable: "FacturasCompra",
                        principalColumn: "IdCompra",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created last because its parent, DevolucionesCompra, must already exist. No column
            // here points to a DetallesFacturaCompra row: a returned line carries its own
            // IdProducto, IdPresentacion and DescripcionItem, not a reference to the purchased
            // line.
            migrationBuilder.CreateTable(
                name: "DetallesDevolucionCompra",
                columns: table => new
                {
                    IdDetalleDevolucion = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CantidadDevuelta = table.Column<int>(type: "INTEGER", nullable: false),
                    CostoUnitarioReversado = table.Column<decimal>(type: "TEXT", nullable: false),
                    DescripcionItem = table.Column<string>(type: "TEXT", nullable: false),
                    IdDevolucion = table.Column<long>(type: "INTEGER", nullable: false),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: true),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesDevolucionCompra", x => x.IdDetalleDevolucion);
                    // The second link of the cascade chain: removing a return, whether directly or
                    // through its purchase, removes its return lines.
                    table.ForeignKey(
                        name: "FK_DetallesDevolucionCompra_DevolucionesCompra_IdDevolucion",
                        column: x => x.IdDevolucion,
                        principalTable: "DevolucionesCompra",
                        principalColumn: "IdDevolucion",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign key columns by itself. Each single-column index on a
            // foreign key column serves lookups of a parent's children and the search for
            // dependent rows that SQLite runs when a parent row is deleted under a cascade.
            migrationBuilder.CreateIndex(
                name: "IX_CostosAdicionalesCompra_IdCompra",
                table: "CostosAdicionalesCompra",
                column: "IdCompra");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesDevolucionCompra_IdDevolucion",
                table: "DetallesDevolucionCompra",
                column: "IdDevolucion");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesFacturaCompra_IdCompra",
                table: "DetallesFacturaCompra",
                column: "IdCompra");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesOrdenCompra_IdOrdenCompra",
                table: "DetallesOrdenCompra",
                column: "IdOrdenCompra");

            // Without this index, deleting a purchase would have to scan DevolucionesCompra to
            // find the returns to cascade into, before moving on to their lines.
            migrationBuilder.CreateIndex(
                name: "IX_DevolucionesCompra_IdCompra",
                table: "DevolucionesCompra",
                column: "IdCompra");

            // Not unique, so the same supplier invoice number can be stored more than once for one
            // company and supplier. IdEmpresa is the leading column, so a filter on IdEmpresa
            // alone, or on IdEmpresa and IdProveedor, can use the index, but a filter on
            // IdProveedor alone cannot.
            migrationBuilder.CreateIndex(
                name: "IX_FacturasCompra_IdEmpresa_IdProveedor_NumeroFacturaProveedor",
                table: "FacturasCompra",
                columns: new[] { "IdEmpresa", "IdProveedor", "NumeroFacturaProveedor" });

            // NumeroCompra is unique within a company. For example, (1, "C-0001") and (2,
            // "C-0001") can both exist, but a second (1, "C-0001") is rejected, and EF reports
            // that as a DbUpdateException from SaveChanges. SQLite's default BINARY collation
            // compares case-sensitively, so "c-0001" and "C-0001" count as different numbers.
            migrationBuilder.CreateIndex(
                name: "IX_FacturasCompra_IdEmpresa_NumeroCompra",
                table: "FacturasCompra",
                columns: new[] { "IdEmpresa", "NumeroCompra" },
                unique: true);

            // The same per-company rule applies to purchase order numbers: NumeroOrden may repeat
            // across companies but not within one.
            migrationBuilder.CreateIndex(
                name: "IX_OrdenesCompra_IdEmpresa_NumeroOrden",
                table: "OrdenesCompra",
                columns: new[] { "IdEmpresa", "NumeroOrden" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_PagosCompra_IdCompra",
                table: "PagosCompra",
                column: "IdCompra");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Children go before their parents so no foreign key is left pointing at a dropped
            // table: CostosAdicionalesCompra, DetallesFacturaCompra and PagosCompra reference FacturasCompra,
            // and DetallesDevolucionCompra references DevolucionesCompra.
            migrationBuilder.DropTable(
                name: "CostosAdicionalesCompra");

            // Dropping a table in SQLite also drops every index on it, so Down needs no DropIndex
            // call for the indexes that Up created.
            migrationBuilder.DropTable(
                name: "DetallesFacturaCompra");

            migrationBuilder.DropTable(
                name: "DetallesDevolucionCompra");

            migrationBuilder.DropTable(
                name: "DetallesOrdenCompra");

            migrationBuilder.DropTable(
                name: "PagosCompra");

            // DevolucionesCompra can only go once DetallesDevolucionCompra is gone, and it must go
            // before FacturasCompra because it references that table through IdCompra.
            migrationBuilder.DropTable(
                name: "DevolucionesCompra");

            // OrdenesCompra is only referenced by DetallesOrdenCompra, dropped above; no table in
            // this model has a foreign key from FacturasCompra to OrdenesCompra.
            migrationBuilder.DropTable(
                name: "OrdenesCompra");

            // FacturasCompra is dropped last because four tables hold required foreign keys to it; moving
            // this call earlier fails on any provider that enforces those constraints.
            migrationBuilder.DropTable(
                name: "FacturasCompra");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.12");

            // Entities are named by full type-name strings rather than CLR types, so this method
            // does not bind to the current shape of the entity classes. The entity Compra maps to
            // the table FacturasCompra through ToTable below, so entity and table names differ.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.Compra", b =>
                {
                    // ValueGeneratedOnAdd tells EF to leave IdCompra for the database to assign on
                    // insert and to read the new value back, matching the AUTOINCREMENT column
                    // that Up creates.
                    b.Property<long>("IdCompra")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // A string property without IsRequired maps to a nullable column, matching
                    // nullable: true for EmpresaTransporte in Up.
                    b.Property<string>("EmpresaTransporte")
                        .HasColumnType("TEXT");

                    b.Property<int>("EstadoOrden")
                        .HasColumnType("INTEGER");

                    // Nullable DateTime? properties match the nullable TEXT date columns;
                    // FechaEmision and FechaRecepcion are non-nullable DateTime and must always
                    // hold a value.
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

                    b.Property<decimal>("GranTotalLanded")
                        .HasColumnType("TEXT");

                    b.Property<long?>("IdActivoFijoGenerado")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdEmpresa")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdMovimientoFinanzas")
                        .HasColumnType("INTEGER");

                    // IdOrdenCompraRef is declared only as a scalar; no relationship block below
                    // uses it, which matches the absence of a foreign key in Up.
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

                    // IsRequired is what produces nullable: false for a string column. Compra has
                    // four such strings: MonedaCodigo, NumeroCompra, NumeroFacturaProveedor and
                    // TipoDocumento.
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

                    // No index name is given here, and EF's default naming of IX_ plus the table
                    // and column names yields IX_FacturasCompra_IdEmpresa_NumeroCompra, the same
                    // name Up used. Renaming the table or the columns would change that derived
                    // name.
                    b.HasIndex("IdEmpresa", "NumeroCompra")
                        .IsUnique();

                    // The non-unique counterpart of
                    // IX_FacturasCompra_IdEmpresa_IdProveedor_NumeroFacturaProveedor, with the
                    // column order kept the same as in Up.
                    b.HasIndex("IdEmpresa", "IdProveedor", "NumeroFacturaProveedor");

                    b.ToTable("FacturasCompra");
                });

            // Only scalar properties, the key and the index are declared here; the link to Compra
            // is configured in a separate block further down, after every entity has been
            // described.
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

                    b.Property<int>("MetodoProrrateo")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Monto")
                        .HasColumnType("TEXT");

                    b.HasKey("IdCosto");

                    // The index on the foreign key column matches
                    // IX_CostosAdicionalesCompra_IdCompra in Up.
                    b.HasIndex("IdCompra");

                    b.ToTable("CostosAdicionalesCompra");
                });

            // DetalleCompra is the entity stored in DetallesFacturaCompra; as with Compra, the
            // entity name and the table name differ.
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

                    b.Property<decimal>("CostoUnitarioRealLanded")
                        .HasColumnType("TEXT");

                    b.Property<string>("DescripcionItem")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<long>("IdCompra")
                        .HasColumnType("INTEGER");

                    // The int? types make IdPresentacion and IdProducto optional, matching
                    // nullable: true in Up.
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

                    b.ToTable("DetallesFacturaCompra");
                });

            // DetalleDevolucionCompra maps to DetallesDevolucionCompra; its only key to another
            // table is IdDevolucion.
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

                    // CantidadRecibida is a non-nullable int, so the model also requires a value
                    // for it.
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

            // DevolucionCompra is both a dependent of Compra and the principal of
            // DetalleDevolucionCompra; both relationships are configured below.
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

                    // IdCompraGenerada is a scalar with no relationship configured, so EF will not
                    // load or check the Compra it names.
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

                    // This unique index, matching IX_OrdenesCompra_IdEmpresa_NumeroOrden, is the
                    // only index on OrdenCompra besides its key.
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

                    // Unlike on CostoAdicionalCompra, IdMovimientoFinanzasRef is a non-nullable
                    // long here, so every payment needs a value.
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

            // HasOne and WithMany name the navigation on both ends: Compra on the cost and
            // CostosAdicionales on the purchase. IsRequired makes IdCompra a non-null foreign key,
            // and DeleteBehavior.Cascade matches ReferentialAction.Cascade in Up. EF also applies
            // the cascade to tracked cost entities when their Compra is deleted in the context.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.CostoAdicionalCompra", b =>
                {
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("CostosAdicionales")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleCompra", b =>
                {
                    // The purchase-to-lines relationship. Its collection navigation on Compra is
                    // named Detalles, the same name used on DevolucionCompra and OrdenCompra; each
                    // name belongs to a different entity, so they do not clash.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("Detalles")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleDevolucionCompra", b =>
                {
                    // On this side the navigation is named Devolucion, not DevolucionCompra, so
                    // code that loads a return line's parent must use that name.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.DevolucionCompra", "Devolucion")
                        .WithMany("Detalles")
                        .HasForeignKey("IdDevolucion")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Devolucion");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DetalleOrdenCompra", b =>
                {
                    // The order-to-lines relationship, the only relationship OrdenCompra takes
                    // part in.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.OrdenCompra", "OrdenCompra")
                        .WithMany("Detalles")
                        .HasForeignKey("IdOrdenCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("OrdenCompra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DevolucionCompra", b =>
                {
                    // Declares the first link of the cascade chain, Compra to DevolucionCompra,
                    // with its collection named Devoluciones.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("Devoluciones")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.PagoCompra", b =>
                {
                    // Payments hang off Compra through the Pagos collection, with the same
                    // required cascade rule as the other children.
                    b.HasOne("ZenvaRa.Compras.Shared.Entities.Compra", "Compra")
                        .WithMany("Pagos")
                        .HasForeignKey("IdCompra")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Compra");
                });

            // Compra's four collection navigations are listed once the relationships that define
            // them exist; each name must match the corresponding WithMany argument above.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.Compra", b =>
                {
                    b.Navigation("CostosAdicionales");

                    b.Navigation("Detalles");

                    b.Navigation("Devoluciones");

                    b.Navigation("Pagos");
                });

            // DevolucionCompra has a single collection, Detalles, which is filled from the
            // relationship that DetalleDevolucionCompra declares.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.DevolucionCompra", b =>
                {
                    b.Navigation("Detalles");
                });

            // OrdenCompra's single collection, Detalles, comes from the relationship that
            // DetalleOrdenCompra declares.
            modelBuilder.Entity("ZenvaRa.Compras.Shared.Entities.OrdenCompra", b =>
                {
                    b.Navigation("Detalles");
                });
#pragma warning restore 612, 618
        }
    }
}
