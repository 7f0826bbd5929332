using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ZenvaRa.Impuestos.Data;

#nullable disable

namespace ZenvaRa.Impuestos.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ConfiguracionesFiscales");

            migrationBuilder.DropTable(
                name: "DeclaracionesFiscales");

            migrationBuilder.DropTable(
                name: "DetallesComprobanteRetencion");

            migrationBuilder.DropTable(
                name: "LibrosFiscales");

            migrationBuilder.DropTable(
                name: "TasasImpositivas");

            migrationBuilder.DropTable(
                name: "ComprobantesRetencion");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.ComprobanteRetencion", b =>
                {
                    b.Property<long>("IdComprobanteRetencion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("BaseImponibleTotal")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<long>("CreadoPor")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Estado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaCreacion")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaEmision")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<int?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdTercero")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("MontoTotalRetenido")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("NombreTercero")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroComprobanteFiscal")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("PeriodoFecha")
                        .HasColumnType("TEXT");

                    b.Property<string>("RifTercero")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<int>("TipoOperacion")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TipoRetencion")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdComprobanteRetencion");

                    b.HasIndex("IdEmpresa", "NumeroComprobanteFiscal")
                        .IsUnique();

                    b.ToTable("ComprobantesRetencion", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.ConfiguracionFiscal", b =>
                {
                    b.Property<long>("IdConfiguracion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("CalendarioRetenciones")
                        .HasColumnType("INTEGER");

                    b.Property<long>("CreadoPor")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DireccionFiscal")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<bool>("EsAgenteRetencion")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaCreacion")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("PorcentajeRetencionIvaDefecto")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("RIF_NIT_Fiscal")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("RazonSocial")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("TipoContribuyente")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdConfiguracion");

                    b.HasIndex("IdEmpresa")
                        .IsUnique();

                    b.ToTable("ConfiguracionesFiscales", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.DeclaracionFiscal", b =>
                {
                    b.Property<long>("IdDeclaracion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("CreadoPor")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("CreditoFiscalTotal")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("DebitoFiscalTotal")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<int>("Estado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaCreacion")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaPresentacion")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<int?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("ModificadoPor")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NumeroCertificadoDeclaracion")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("PeriodoFecha")
                        .HasColumnType("TEXT");

                    b.Property<int?>("Quincena")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("RemanenteCreditoPeriodoAnterior")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("RetencionesSoportadasPeriodo")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("SaldoAFavorSiguientePeriodo")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("SaldoAPagar")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<int>("TipoImpuesto")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdDeclaracion");

                    b.HasIndex("IdEmpresa", "PeriodoFecha", "TipoImpuesto", "Quincena")
                        .IsUnique();

                    b.ToTable("DeclaracionesFiscales", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.DetalleComprobanteRetencion", b =>
                {
                    b.Property<long>("IdDetalle")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("BaseImponible")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaFactura")
                        .HasColumnType("TEXT");

                    b.Property<long>("IdComprobanteRetencion")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("IdDocumentoOrigen")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoImpuesto")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoRetenido")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoTotalFactura")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroControlFactura")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroFacturaAfectada")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("PorcentajeAlicuota")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("PorcentajeRetencion")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("TipoDocumentoOrigen")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.HasKey("IdDetalle");

                    b.HasIndex("IdComprobanteRetencion");

                    b.ToTable("DetallesComprobanteRetencion", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.LibroFiscalRegistro", b =>
                {
                    b.Property<long>("IdRegistro")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("BaseImponible")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<bool>("EsLibroVentas")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaDocumento")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("IvaRetenido")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoExento")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoIva")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("NombreTercero")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroComprobanteRetencion")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroControl")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroFactura")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int>("NumeroOperacion")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("PeriodoFecha")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("PorcentajeAlicuota")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("RifTercero")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("TipoDocumento")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalDocumento")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.HasKey("IdRegistro");

                    b.ToTable("LibrosFiscales", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.TasaImpositiva", b =>
                {
                    b.Property<long>("IdTasa")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Activo")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Codigo")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<long>("CreadoPor")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Descripcion")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<bool>("EsRetencion")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaCreacion")
                        .HasColumnType("TEXT");

                    b.Property<int?>("IdCuentaFinancieraCredito")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdCuentaFinancieraPasivo")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Porcentaje")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<int>("Tipo")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdTasa");

                    b.HasIndex("IdEmpresa", "Codigo")
                        .IsUnique();

                    b.ToTable("TasasImpositivas", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.DetalleComprobanteRetencion", b =>
                {
                    b.HasOne("ZenvaRa.Impuestos.Shared.Entities.ComprobanteRetencion", "Comprobante")
                        .WithMany("Detalles")
                        .HasForeignKey("IdComprobanteRetencion")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Comprobante");
                });

            modelBuilder.Entity("ZenvaRa.Impuestos.Shared.Entities.ComprobanteRetencion", b =>
                {
                    b.Navigation("Detalles");
                });
#pragma warning restore 612, 618
        }
    }
}
