using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenvaRa.Nomina.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ContratosLaborales");

            migrationBuilder.DropTable(
                name: "DetallesReciboNomina");

            migrationBuilder.DropTable(
                name: "HistorialSalarios");

            migrationBuilder.DropTable(
                name: "LiquidacionesFiniquitos");

            migrationBuilder.DropTable(
                name: "NovedadesNomina");

            migrationBuilder.DropTable(
                name: "RecibosNomina");

            migrationBuilder.DropTable(
                name: "Empleados");

            migrationBuilder.DropTable(
                name: "PeriodosNomina");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.ContratoLaboral", b =>
                {
                    b.Property<long>("IdContrato")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("FechaFin")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaInicio")
                        .HasColumnType("TEXT");

                    b.Property<int>("FrecuenciaPago")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdCuentaBancariaPago")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdEmpleado")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MonedaCodigo")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("SalarioBaseActual")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<int>("TipoContrato")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdContrato");

                    b.HasIndex("IdEmpleado")
                        .IsUnique();

                    b.ToTable("ContratosLaborales");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.DetalleReciboNomina", b =>
                {
                    b.Property<long>("IdDetalle")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("BaseCalculo")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("CantidadHoras")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("CodigoConcepto")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("Descripcion")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<long?>("IdCuotaPrestamoRef")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdPrestamoRef")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdRecibo")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Monto")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<int>("TipoConcepto")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdDetalle");

                    b.HasIndex("IdRecibo");

                    b.ToTable("DetallesReciboNomina");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.Empleado", b =>
                {
                    b.Property<long>("IdEmpleado")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Cargo")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("Departamento")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("DocumentoIdentidad")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("Email")
                        .HasColumnType("TEXT");

                    b.Property<bool>("EstadoActivo")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaCreacionUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaIngreso")
                        .HasColumnType("TEXT");

                    b.Property<string>("NombreCompleto")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Telefono")
                        .HasColumnType("TEXT");

                    b.HasKey("IdEmpleado");

                    b.HasIndex("DocumentoIdentidad")
                        .IsUnique();

                    b.ToTable("Empleados");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.HistorialSalario", b =>
                {
                    b.Property<long>("IdHistorial")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaVigencia")
                        .HasColumnType("TEXT");

                    b.Property<long>("IdEmpleado")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdUsuarioRegistro")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MotivoAjuste")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("SalarioBaseAnterior")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("SalarioBaseNuevo")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.HasKey("IdHistorial");

                    b.HasIndex("IdEmpleado");

                    b.ToTable("HistorialSalarios");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.LiquidacionFiniquito", b =>
                {
                    b.Property<long>("IdLiquidacion")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Estado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaEgresoUtc")
                        .HasColumnType("TEXT");

                    b.Property<int?>("IdCuentaBancariaPago")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdEmpleado")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdMovimientoFinanzas")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MotivoSalida")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("NetoLiquidacion")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("Observaciones")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalDeduccionesPendientes")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalIndemnizacionDespido")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalPrestacionesAcumuladas")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalVacacionesNoGozadas")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.HasKey("IdLiquidacion");

                    b.HasIndex("IdEmpleado");

                    b.ToTable("LiquidacionesFiniquitos");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.NovedadNomina", b =>
                {
                    b.Property<long>("IdNovedad")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Aprobado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("FechaRegistroUtc")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("HorasODias")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<long>("IdEmpleado")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("IdPeriodo")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("MontoCalculado")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("Observaciones")
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<int>("TipoNovedad")
                        .HasColumnType("INTEGER");

                    b.HasKey("IdNovedad");

                    b.HasIndex("IdEmpleado");

                    b.HasIndex("IdPeriodo");

                    b.ToTable("NovedadesNomina");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.PeriodoNomina", b =>
                {
                    b.Property<long>("IdPeriodo")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CodigoPeriodo")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<int>("Estado")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("FechaCierreUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaDesde")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FechaHasta")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FechaPagoUtc")
                        .HasColumnType("TEXT");

                    b.Property<int>("Frecuencia")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdMovimientoFinanzasDevengo")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("IdMovimientoFinanzasPago")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("SnapshotTotalAportesPatronales")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("SnapshotTotalBruto")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("SnapshotTotalDeducciones")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("SnapshotTotalNetoPagar")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.HasKey("IdPeriodo");

                    b.ToTable("PeriodosNomina");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.ReciboNomina", b =>
                {
                    b.Property<long>("IdRecibo")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("EstadoPago")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdEmpleado")
                        .HasColumnType("INTEGER");

                    b.Property<long>("IdPeriodo")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("MontoPagado")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("NetoCobrar")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalAportesPatronales")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalAsignaciones")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalDeducciones")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.HasKey("IdRecibo");

                    b.HasIndex("IdEmpleado");

                    b.HasIndex("IdPeriodo");

                    b.ToTable("RecibosNomina");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.ContratoLaboral", b =>
                {
                    b.HasOne("ZenvaRa.Nomina.Shared.Entities.Empleado", "Empleado")
                        .WithOne("Contrato")
                        .HasForeignKey("ZenvaRa.Nomina.Shared.Entities.ContratoLaboral", "IdEmpleado")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Empleado");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.DetalleReciboNomina", b =>
                {
                    b.HasOne("ZenvaRa.Nomina.Shared.Entities.ReciboNomina", "Recibo")
                        .WithMany("Detalles")
                        .HasForeignKey("IdRecibo")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Recibo");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.HistorialSalario", b =>
                {
                    b.HasOne("ZenvaRa.Nomina.Shared.Entities.Empleado", "Empleado")
                        .WithMany("HistorialSalarios")
                        .HasForeignKey("IdEmpleado")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Empleado");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.LiquidacionFiniquito", b =>
                {
                    b.HasOne("ZenvaRa.Nomina.Shared.Entities.Empleado", "Empleado")
                        .WithMany()
                        .HasForeignKey("IdEmpleado")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Empleado");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.NovedadNomina", b =>
                {
                    b.HasOne("ZenvaRa.Nomina.Shared.Entities.Empleado", "Empleado")
                        .WithMany("Novedades")
                        .HasForeignKey("IdEmpleado")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ZenvaRa.Nomina.Shared.Entities.PeriodoNomina", "Periodo")
                        .WithMany("Novedades")
                        .HasForeignKey("IdPeriodo")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Empleado");
                    b.Navigation("Periodo");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.ReciboNomina", b =>
                {
                    b.HasOne("ZenvaRa.Nomina.Shared.Entities.Empleado", "Empleado")
                        .WithMany()
                        .HasForeignKey("IdEmpleado")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("ZenvaRa.Nomina.Shared.Entities.PeriodoNomina", "Periodo")
                        .WithMany("Recibos")
                        .HasForeignKey("IdPeriodo")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Empleado");
                    b.Navigation("Periodo");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.Empleado", b =>
                {
                    b.Navigation("Contrato");

                    b.Navigation("HistorialSalarios");

                    b.Navigation("Novedades");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.PeriodoNomina", b =>
                {
                    b.Navigation("Novedades");

                    b.Navigation("Recibos");
                });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.ReciboNomina", b =>
                {
                    b.Navigation("Detalles");
                });
#pragma warning restore 612, 618
        }
    }
}
