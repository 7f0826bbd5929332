/*
 * Builds the SQLite sales schema: quote headers and sale headers, then their child tables for
 * quote lines, sale lines, returns, payments and return lines. Up creates each parent table before
 * any table whose foreign key points at it, and only then adds the indexes. Down drops child
 * tables before their parents. Every foreign key here cascades on delete, so removing a sale also
 * removes its lines, payments and returns, and through the returns their return lines. Decimal and
 * DateTime columns are declared with SQLite type TEXT.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenvaRa.Ventas.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Quote header. IdCliente and FechaVencimiento may be null. IdVentaGenerada is a
            // nullable plain column with no foreign key to Ventas, so the database does not check
            // that the sale it holds exists.
            migrationBuilder.CreateTable(
                name: "CotizacionesVenta",
                columns: table => new
                {
                    IdCotizacion = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpresa = table.Column<long>(type: "INTEGER", nullable: false),
                    IdCliente = table.Column<long>(type: "INTEGER", nullable: true),
                    IdUsuario = table.Column<long>(type: "INTEGER", nullable: false),
                    NumeroCotizacion = table.Column<string>(type: "TEXT", nullable: false),
                    FechaEmision = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaVencimiento = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Estado = table.Column<int>(type: "INTEGER", nullable: false),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalDescuento = table.Column<decimal>(type: "TEXT", nullable: false),
                    ImpuestoTotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalFinal = table.Column<decimal>(type: "TEXT", nullable: false),
                    IdVentaGenerada = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // The autoincrement key gives each new quote a larger id than any used before
                    // in this table.
                    table.PrimaryKey("PK_CotizacionesVenta", x => x.IdCotizacion);
                });

            // Sale header. IdSesionCaja, IdCotizacionOrigen, IdCliente, IdMovimientoFinanzas and
            // IdMovimientoCostoVentas are plain columns with no foreign keys here, so those links
            // are kept only by application code. TotalFinal is stored alongside
            // TotalFinalMonedaBase and TasaCambio. The repository's search turns other amounts
            // into the base currency by dividing by TasaCambio. IdSesionCaja is a 32-bit integer
            // in the model, while the other ids are long.
            migrationBuilder.CreateTable(
                name: "Ventas",
                columns: table => new
                {
                    IdVenta = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpresa = table.Column<long>(type: "INTEGER", nullable: false),
                    IdSesionCaja = table.Column<int>(type: "INTEGER", nullable: true),
                    IdCotizacionOrigen = table.Column<long>(type: "INTEGER", nullable: true),
                    IdCliente = table.Column<long>(type: "INTEGER", nullable: true),
                    IdUsuario = table.Column<long>(type: "INTEGER", nullable: false),
                    NumeroComprobante = table.Column<string>(type: "TEXT", nullable: false),
                    TipoDocumento = table.Column<string>(type: "TEXT", nullable: false),
                    TipoConcepto = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaVenta = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaVencimiento = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CondicionVenta = table.Column<int>(type: "INTEGER", nullable: false),
                    MonedaCodigo = table.Column<string>(type: "TEXT", nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", nullable: false),
                    SubtotalBaseImponible = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalDescuento = table.Column<decimal>(type: "TEXT", nullable: false),
                    ImpuestoTotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalFinal = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalFinalMonedaBase = table.Column<decimal>(type: "TEXT", nullable: false),
                    EstadoVenta = table.Column<int>(type: "INTEGER", nullable: false),
                    IdMovimientoFinanzas = table.Column<long>(type: "INTEGER", nullable: true),
                    IdMovimientoCostoVentas = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // The autoincrement key means sale ids keep growing. The repository orders
                    // lines, payments and returns by their own ids to list them in insertion
                    // order.
                    table.PrimaryKey("PK_Ventas", x => x.IdVenta);
                });

            // Quote lines. EsServicio, together with nullable IdProducto and IdPresentacion, lets
            // a line carry only a description and price with no product reference. The product
            // columns have no foreign key in this schema.
            migrationBuilder.CreateTable(
                name: "DetallesCotizacionVenta",
                columns: table => new
                {
                    IdDetalleCotizacion = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdCotizacion = table.Column<long>(type: "INTEGER", nullable: false),
                    EsServicio = table.Column<bool>(type: "INTEGER", nullable: false),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: true),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    DescripcionItem = table.Column<string>(type: "TEXT", nullable: false),
                    CantidadPresentacion = table.Column<int>(type: "INTEGER", nullable: false),
                    CantidadUnidades = table.Column<int>(type: "INTEGER", nullable: false),
                    PrecioUnitario = table.Column<decimal>(type: "TEXT", nullable: false),
                    PorcentajeDescuento = table.Column<decimal>(type: "TEXT", nullable: false),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesCotizacionVenta", x => x.IdDetalleCotizacion);
                    // A quote line cannot point at a missing quote. Deleting a quote deletes all
                    // its lines in the same statement.
                    table.ForeignKey(
                        name: "FK_DetallesCotizacionVenta_CotizacionesVenta_IdCotizacion",
                        column: x => x.IdCotizacion,
                        principalTable: "CotizacionesVenta",
                        principalColumn: "IdCotizacion",
                        onDelete: ReferentialAction.Cascade);
                });

            // Sale lines keep their own description and unit price columns, so a line still reads
            // correctly without IdProducto, which has no foreign key here. CostoUnitarioEstimado
            // is stored per line next to the sale price.
            migrationBuilder.CreateTable(
                name: "DetallesVenta",
                columns: table => new
                {
                    IdDetalleVenta = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdVenta = table.Column<long>(type: "INTEGER", nullable: false),
                    EsServicio = table.Column<bool>(type: "INTEGER", nullable: false),
                    DescripcionSnapshot = table.Column<string>(type: "TEXT", nullable: false),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: true),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    CantidadPresentacion = table.Column<int>(type: "INTEGER", nullable: false),
                    Cantidad = table.Column<int>(type: "INTEGER", nullable: false),
                    PrecioUnitarioSnapshot = table.Column<decimal>(type: "TEXT", nullable: false),
                    PorcentajeDescuento = table.Column<decimal>(type: "TEXT", nullable: false),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoUnitarioEstimado = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesVenta", x => x.IdDetalleVenta);
                    // Deleting a sale deletes its lines. The same applies to its payments and
                    // returns through the two foreign keys further down.
                    table.ForeignKey(
                        name: "FK_DetallesVenta_Ventas_IdVenta",
                        column: x => x.IdVenta,
                        principalTable: "Ventas",
                        principalColumn: "IdVenta",
                        onDelete: ReferentialAction.Cascade);
                });

            // A return belongs to exactly one sale through the non-null IdVenta. Its credit note
            // number must be unique within the company, as set by an index below.
            migrationBuilder.CreateTable(
                name: "DevolucionesVenta",
                columns: table => new
                {
                    IdDevolucion = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdEmpresa = table.Column<long>(type: "INTEGER", nullable: false),
                    IdVenta = table.Column<long>(type: "INTEGER", nullable: false),
                    NumeroNotaCredito = table.Column<string>(type: "TEXT", nullable: false),
                    FechaDevolucion = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Motivo = table.Column<string>(type: "TEXT", nullable: false),
                    MontoTotalReversado = table.Column<decimal>(type: "TEXT", nullable: false),
                    IdMovimientoFinanzas = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DevolucionesVenta", x => x.IdDevolucion);
                    // Deleting a sale cascades to its returns, and from there to each return's
                    // lines through the foreign key on DetallesDevolucionVenta. One delete of a
                    // sale therefore clears two levels of child rows.
                    table.ForeignKey(
                        name: "FK_DevolucionesVenta_Ventas_IdVenta",
                        column: x => x.IdVenta,
                        principalTable: "Ventas",
                        principalColumn: "IdVenta",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each payment row stores the amount in its own currency together with TasaCambio and
            // MontoBase, plus the amount received and the change given. MonedaVuelto, TasaVuelto
            // and NumeroOperacion are the only nullable columns. IdMovimientoFinanzasRef and
            // IdCuentaFinanciera are required but have no foreign key here.
            migrationBuilder.CreateTable(
                name: "PagosVenta",
                columns: table => new
                {
                    IdPagoVenta = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdVenta = table.Column<long>(type: "INTEGER", nullable: false),
                    IdMovimientoFinanzasRef = table.Column<long>(type: "INTEGER", nullable: false),
                    IdCuentaFinanciera = table.Column<long>(type: "INTEGER", nullable: false),
                    FormaPago = table.Column<string>(type: "TEXT", nullable: false),
                    Monto = table.Column<decimal>(type: "TEXT", nullable: false),
                    Moneda = table.Column<string>(type: "TEXT", nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoBase = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoRecibido = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoVuelto = table.Column<decimal>(type: "TEXT", nullable: false),
                    MonedaVuelto = table.Column<string>(type: "TEXT", nullable: true),
                    TasaVuelto = table.Column<decimal>(type: "TEXT", nullable: true),
                    NumeroOperacion = table.Column<string>(type: "TEXT", nullable: true),
                    FechaPago = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PagosVenta", x => x.IdPagoVenta);
                    // A payment cannot exist without its sale and is deleted with it.
                    table.ForeignKey(
                        name: "FK_PagosVenta_Ventas_IdVenta",
                        column: x => x.IdVenta,
                        principalTable: "Ventas",
                        principalColumn: "IdVenta",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created last among the tables because its foreign key targets DevolucionesVenta,
            // which must already exist. IdDetalleVentaOriginal has no foreign key, so the database
            // does not tie a return line to a DetallesVenta row.
            migrationBuilder.CreateTable(
                name: "DetallesDevolucionVenta",
                columns: table => new
                {
                    IdDetalleDevolucion = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdDevolucion = table.Column<long>(type: "INTEGER", nullable: false),
                    IdDetalleVentaOriginal = table.Column<long>(type: "INTEGER", nullable: false),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: true),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    DescripcionItem = table.Column<string>(type: "TEXT", nullable: false),
                    CantidadDevuelta = table.Column<int>(type: "INTEGER", nullable: false),
                    PrecioUnitarioReversado = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoUnitarioReingreso = table.Column<decimal>(type: "TEXT", nullable: false),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesDevolucionVenta", x => x.IdDetalleDevolucion);
                    // Deleting a return removes its lines. This is also how a sale delete reaches
                    // return lines, through the return in between.
                    table.ForeignKey(
                        name: "FK_DetallesDevolucionVenta_DevolucionesVenta_IdDevolucion",
                        column: x => x.IdDevolucion,
                        principalTable: "DevolucionesVenta",
                        principalColumn: "IdDevolucion",
                        onDelete: ReferentialAction.Cascade);
                });

            // Quote numbers are unique per company, not across the whole table. Two companies may
            // both use the same number, but inserting a repeated number for the same company fails
            // with a constraint error.
            migrationBuilder.CreateIndex(
                name: "IX_CotizacionesVenta_IdEmpresa_NumeroCotizacion",
                table: "CotizacionesVenta",
                columns: new[] { "IdEmpresa", "NumeroCotizacion" },
                unique: true);

            // Non-unique index on the foreign key column. It serves loading a parent's children by
            // id, as the repository's Include calls do.
            migrationBuilder.CreateIndex(
                name: "IX_DetallesCotizacionVenta_IdCotizacion",
                table: "DetallesCotizacionVenta",
                column: "IdCotizacion");

            // Same child-lookup index for return lines by their return.
            migrationBuilder.CreateIndex(
                name: "IX_DetallesDevolucionVenta_IdDevolucion",
                table: "DetallesDevolucionVenta",
                column: "IdDevolucion");

            // Serves both the Include of sale lines and the detail query that filters
            // DetallesVenta by IdVenta.
            migrationBuilder.CreateIndex(
                name: "IX_DetallesVenta_IdVenta",
                table: "DetallesVenta",
                column: "IdVenta");

            // A credit note number may repeat across companies but not within one. Inserting a
            // second return with the same company and number is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_DevolucionesVenta_IdEmpresa_NumeroNotaCredito",
                table: "DevolucionesVenta",
                columns: new[] { "IdEmpresa", "NumeroNotaCredito" },
                unique: true);

            // Serves loading a sale's returns and the return listing filtered by IdVenta.
            migrationBuilder.CreateIndex(
                name: "IX_DevolucionesVenta_IdVenta",
                table: "DevolucionesVenta",
                column: "IdVenta");

            // Serves loading a sale's payments and the payment listing filtered by IdVenta.
            migrationBuilder.CreateIndex(
                name: "IX_PagosVenta_IdVenta",
                table: "PagosVenta",
                column: "IdVenta");

            // Non-unique index with the company first, then the date. It matches searches that
            // filter by company and a date range, since a leading equality and a range on the
            // second column can use it.
            migrationBuilder.CreateIndex(
                name: "IX_Ventas_IdEmpresa_FechaVenta",
                table: "Ventas",
                columns: new[] { "IdEmpresa", "FechaVenta" });

            // Receipt numbers are unique within a company. A second sale with the same company and
            // number fails on insert.
            migrationBuilder.CreateIndex(
                name: "IX_Ventas_IdEmpresa_NumeroComprobante",
                table: "Ventas",
                columns: new[] { "IdEmpresa", "NumeroComprobante" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops tables in reverse dependency order. Every table holding a foreign key
            // goes before the table it references, so no drop leaves a reference to a table that
            // no longer exists.
            migrationBuilder.DropTable(
                name: "DetallesCotizacionVenta");

            // This table must go before DevolucionesVenta, which its foreign key targets.
            migrationBuilder.DropTable(
                name: "DetallesDevolucionVenta");

            // Sale lines, payments and returns all reference Ventas, so each is dropped before
            // Ventas.
            migrationBuilder.DropTable(
                name: "DetallesVenta");

            migrationBuilder.DropTable(
                name: "PagosVenta");

            // Dropped only after DetallesCotizacionVenta, its only dependent.
            migrationBuilder.DropTable(
                name: "CotizacionesVenta");

            // Dropped after DetallesDevolucionVenta and before Ventas, which it references.
            migrationBuilder.DropTable(
                name: "DevolucionesVenta");

            // Ventas goes last because three tables referenced it.
            migrationBuilder.DropTable(
                name: "Ventas");
        }
    }
}
