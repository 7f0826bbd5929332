/*
 * Describes, through Entity Framework Core's ModelBuilder API, the full database model that
 * NominaDbContext maps: eight payroll entities (employees, contracts, salary history, payroll
 * events, periods, payslips with their line items, and termination settlements), with their
 * columns, keys, indexes and relationships. BuildModel first declares every entity's scalar
 * properties, key, indexes and table name. It then declares the foreign keys with their delete
 * rules, and finally the collection navigations on the principal side. The migrations tooling
 * compares the live model against this one when a new migration is added, so any difference here
 * changes what the next migration emits.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using ZenvaRa.Nomina.Data;

#nullable disable

namespace ZenvaRa.Nomina.Data.Migrations
{
    /// <summary>
    /// Binds this snapshot to NominaDbContext, which is how the migrations tooling finds the
    /// snapshot for that context when several contexts share an assembly.
    /// </summary>
    [DbContext(typeof(NominaDbContext))]
    class NominaDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Called by the migrations infrastructure rather than by application code; each Entity
        /// block is identified by the entity's full type name as a string, so renaming a class
        /// without updating these strings makes the next migration see a dropped and a new entity.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // Records the tooling version that last wrote this model as an annotation; it has no
            // effect on the schema.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.12");

            // Employment contract table; together with the unique index below and the one-to-one
            // relationship further down, each employee has at most one contract row.
            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.ContratoLaboral", b =>
            {
                // Every entity in this model uses a long key generated by the database on insert,
                // so new rows must be added with the key left at its default value.
                b.Property<long>("IdContrato")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                // Nullable end date, so a contract with no end date stores null here.
                b.Property<DateTime?>("FechaFin")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("FechaInicio")
                    .HasColumnType("TEXT");

                // Plain integer columns such as this one store whatever numeric value the entity
                // property holds; the mapping declares no range check.
                b.Property<int>("FrecuenciaPago")
                    .HasColumnType("INTEGER");

                // Nullable int, unlike the long keys used elsewhere; the model declares no
                // relationship for it, so no foreign key constraint backs it.
                b.Property<int?>("IdCuentaBancariaPago")
                    .HasColumnType("INTEGER");

                b.Property<long>("IdEmpleado")
                    .HasColumnType("INTEGER");

                // Required text limited to 10 characters; a null value is rejected by the required
                // rule before it reaches the table.
                b.Property<string>("MonedaCodigo")
                    .IsRequired()
                    .HasMaxLength(10)
                    .HasColumnType("TEXT");

                // Every decimal in this model has precision 18 and scale 4, which is 14 digits
                // before the point and 4 after, e.g. 1500.2500. It is stored in a TEXT column, as
                // are all DateTime values here.
                b.Property<decimal>("SalarioBaseActual")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                b.Property<int>("TipoContrato")
                    .HasColumnType("INTEGER");

                b.HasKey("IdContrato");

                // Unique, so a second contract row for the same IdEmpleado violates the index;
                // this backs the one-to-one relationship with Empleado.
                b.HasIndex("IdEmpleado")
                    .IsUnique();

                b.ToTable("ContratosLaborales");
            });

            // Line items of a payslip; each row belongs to exactly one ReciboNomina through
            // IdRecibo.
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

                // These two loan reference columns are nullable and have no relationship declared
                // in this model, so their values are not checked against any table.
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

                // Non-unique index, since one payslip holds many detail rows; it supports the
                // foreign key declared further down.
                b.HasIndex("IdRecibo");

                b.ToTable("DetallesReciboNomina");
            });

            // Employee master table and the principal for contracts, salary history, payroll
            // events, payslips and settlements.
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

                // Email and Telefono are optional and have no declared maximum length, unlike the
                // other text columns of this entity.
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

                // Unique, so two employees cannot share the same identity document value.
                b.HasIndex("DocumentoIdentidad")
                    .IsUnique();

                b.ToTable("Empleados");
            });

            // Salary change log per employee, holding both the previous and the new base salary of
            // each change.
            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.HistorialSalario", b =>
            {
                b.Property<long>("IdHistorial")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("FechaVigencia")
                    .HasColumnType("TEXT");

                b.Property<long>("IdEmpleado")
                    .HasColumnType("INTEGER");

                // No relationship is declared for this column in the model, so any long value is
                // accepted.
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

            // Termination settlement per employee; the index on IdEmpleado is not unique, so the
            // schema allows several settlements for one employee.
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

                // Nullable int with no relationship declared in this model, like the other finance
                // movement columns in this file.
                b.Property<int?>("IdMovimientoFinanzas")
                    .HasColumnType("INTEGER");

                b.Property<int>("MotivoSalida")
                    .HasColumnType("INTEGER");

                b.Property<decimal>("NetoLiquidacion")
                    .HasPrecision(18, 4)
                    .HasColumnType("TEXT");

                // Optional text with no maximum length, whereas the same-named column on
                // NovedadNomina is capped at 300.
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

            // Payroll events such as hours or days; IdPeriodo is nullable, so an event can exist
            // before it is assigned to a period.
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

            // Payroll period with snapshot totals held as four decimal columns; it is the
            // principal for payslips and events.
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

                // This table declares no index besides the primary key, so CodigoPeriodo values
                // are not required to be unique.
                b.HasKey("IdPeriodo");

                b.ToTable("PeriodosNomina");
            });

            // Payslip per employee and period; both foreign keys are indexed separately, and no
            // composite unique index prevents two payslips for the same employee and period.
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

            // Relationship blocks start here; they reopen entities already declared above and add
            // only foreign keys and navigations.
            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.ContratoLaboral", b =>
            {
                // One-to-one and required, with the dependent key on ContratoLaboral; deleting an
                // employee also deletes the contract.
                b.HasOne("ZenvaRa.Nomina.Shared.Entities.Empleado", "Empleado")
                    .WithOne("Contrato")
                    .HasForeignKey("ZenvaRa.Nomina.Shared.Entities.ContratoLaboral", "IdEmpleado")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Empleado");
            });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.DetalleReciboNomina", b =>
            {
                // Required, cascading: deleting a payslip deletes its detail rows.
                b.HasOne("ZenvaRa.Nomina.Shared.Entities.ReciboNomina", "Recibo")
                    .WithMany("Detalles")
                    .HasForeignKey("IdRecibo")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Recibo");
            });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.HistorialSalario", b =>
            {
                // Deleting an employee cascades to that employee's salary history rows.
                b.HasOne("ZenvaRa.Nomina.Shared.Entities.Empleado", "Empleado")
                    .WithMany("HistorialSalarios")
                    .HasForeignKey("IdEmpleado")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Empleado");
            });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.LiquidacionFiniquito", b =>
            {
                // Restrict with no inverse collection on Empleado: an employee who has any
                // settlement cannot be deleted until the settlements are removed.
                b.HasOne("ZenvaRa.Nomina.Shared.Entities.Empleado", "Empleado")
                    .WithMany()
                    .HasForeignKey("IdEmpleado")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                b.Navigation("Empleado");
            });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.NovedadNomina", b =>
            {
                // Required, with cascade delete, so an employee's events are removed along with
                // the employee.
                b.HasOne("ZenvaRa.Nomina.Shared.Entities.Empleado", "Empleado")
                    .WithMany("Novedades")
                    .HasForeignKey("IdEmpleado")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Optional, with no IsRequired, matching the nullable IdPeriodo. Deleting a period
                // sets IdPeriodo to null on its events instead of deleting them.
                b.HasOne("ZenvaRa.Nomina.Shared.Entities.PeriodoNomina", "Periodo")
                    .WithMany("Novedades")
                    .HasForeignKey("IdPeriodo")
                    .OnDelete(DeleteBehavior.SetNull);

                b.Navigation("Empleado");

                b.Navigation("Periodo");
            });

            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.ReciboNomina", b =>
            {
                // Restrict: an employee with payslips cannot be deleted, and this check applies
                // even though the employee's events and contract would otherwise cascade.
                b.HasOne("ZenvaRa.Nomina.Shared.Entities.Empleado", "Empleado")
                    .WithMany()
                    .HasForeignKey("IdEmpleado")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                // Cascade from period to payslip, which in turn cascades to DetalleReciboNomina,
                // so deleting a period removes its payslips and all their lines.
                b.HasOne("ZenvaRa.Nomina.Shared.Entities.PeriodoNomina", "Periodo")
                    .WithMany("Recibos")
                    .HasForeignKey("IdPeriodo")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Empleado");

                b.Navigation("Periodo");
            });

            // Registers the collection and reference navigations on Empleado that the
            // relationships above name in WithOne and WithMany; settlements and payslips have no
            // navigation here because their relationships use an unnamed WithMany.
            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.Empleado", b =>
            {
                b.Navigation("Contrato");

                b.Navigation("HistorialSalarios");

                b.Navigation("Novedades");
            });

            // Collection navigations matching the two WithMany("Novedades") and
            // WithMany("Recibos") calls that target PeriodoNomina.
            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.PeriodoNomina", b =>
            {
                b.Navigation("Novedades");

                b.Navigation("Recibos");
            });

            // Inverse of the Recibo relationship declared on DetalleReciboNomina.
            modelBuilder.Entity("ZenvaRa.Nomina.Shared.Entities.ReciboNomina", b =>
            {
                b.Navigation("Detalles");
            });
        }
    }
}
