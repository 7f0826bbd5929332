using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenvaRa.Socios.Data.Data;

#nullable disable

namespace ZenvaRa.Socios.Data.Migrations
{
    [DbContext(typeof(SociosDbContext))]
    [Migration("20260928162750_InitialCreate")]
    partial class InitialCreate
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.AporteCapital", b =>
                {
                    b.Property<long>("IdAporte")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("DescripcionBienEspecie")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaAporteUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<long?>("IdActivoFijoRef")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdCuentaBancariaDestino")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IdCuentaFinancieraDestino")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdSocio")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IdUsuarioCreacion")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("MonedaCodigo")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Monto")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoBase")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroActaAsamblea")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TasaCambio")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");

                    b.Property<int>("TipoAporte")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("ValorTasacionBien")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.HasKey("IdAporte");

                    b.HasIndex("FechaAporteUtc");

                    b.HasIndex("IdSocio");

                    b.ToTable("AportesCapital", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.ConfiguracionCapitalSocial", b =>
                {
                    b.Property<long>("IdConfiguracion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("CapitalSocialSuscrito")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FechaUltimaAsambleaUtc")
                        .HasColumnType("TEXT");

                    b.Property<int>("IdCuentaFinancieraCapitalSocial")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IdCuentaFinancieraDividendosPorPagar")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IdCuentaFinancieraRetencionesImpuesto")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IdCuentaFinancieraUtilidadesAcumuladas")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<string>("MonedaCodigo")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalAccionesEmitidas")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("ValorNominalPorAccion")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.HasKey("IdConfiguracion");

                    b.ToTable("ConfiguracionesCapitalSocial", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.DecretoDividendo", b =>
                {
                    b.Property<long>("IdDecreto")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Estado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaDecretoUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<int?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IdUsuarioCreacion")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("MonedaCodigo")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoDividendoPorAccion")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoTotalDecretado")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("NumeroActaAsamblea")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("PeriodoFiscal")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TasaCambio")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");

                    b.HasKey("IdDecreto");

                    b.HasIndex("IdEmpresa", "PeriodoFiscal");

                    b.ToTable("DecretosDividendo", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.PagoDividendo", b =>
                {
                    b.Property<long>("IdPagoDividendo")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("CantidadAccionesAlCorte")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<int>("Estado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaPagoUtc")
                        .HasColumnType("TEXT");

                    b.Property<int>("IdCuentaFinancieraOrigen")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdDecreto")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdMovimientoFinanzasRef")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdSocio")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("MontoBrutoDividendo")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MontoRetenidoImpuesto")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("NetoPagado")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("PorcentajeRetencion")
                        .HasPrecision(5, 2)
                        .HasColumnType("TEXT");

                    b.Property<string>("ReferenciaPago")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.HasKey("IdPagoDividendo");

                    b.HasIndex("IdSocio");

                    b.HasIndex("IdDecreto", "IdSocio")
                        .IsUnique();

                    b.ToTable("PagosDividendos", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.Socio", b =>
                {
                    b.Property<long>("IdSocio")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Activo")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("CantidadAcciones")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("Direccion")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("Email")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FechaModificacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("IdEmpresa")
                        .HasColumnType("TEXT");

                    b.Property<string>("IdUsuarioCreacion")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("IdentificacionFiscal")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("NombreCompleto")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("PorcentajeParticipacion")
                        .HasPrecision(5, 2)
                        .HasColumnType("TEXT");

                    b.Property<string>("Telefono")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<bool>("TieneDerechoVoto")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdSocio");

                    b.HasIndex("IdEmpresa", "IdentificacionFiscal")
                        .IsUnique();

                    b.ToTable("Socios", (string)null);
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.AporteCapital", b =>
                {
                    b.HasOne("ZenvaRa.Socios.Shared.Entities.Socio", "Socio")
                        .WithMany("Aportes")
                        .HasForeignKey("IdSocio")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Socio");
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.PagoDividendo", b =>
                {
                    b.HasOne("ZenvaRa.Socios.Shared.Entities.DecretoDividendo", "Decreto")
                        .WithMany("Pagos")
                        .HasForeignKey("IdDecreto")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ZenvaRa.Socios.Shared.Entities.Socio", "Socio")
                        .WithMany("PagosDividendos")
                        .HasForeignKey("IdSocio")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Decreto");

                    b.Navigation("Socio");
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.DecretoDividendo", b =>
                {
                    b.Navigation("Pagos");
                });

            modelBuilder.Entity("ZenvaRa.Socios.Shared.Entities.Socio", b =>
                {
                    b.Navigation("Aportes");

                    b.Navigation("PagosDividendos");
                });
#pragma warning restore 612, 618
        }
    }
}
