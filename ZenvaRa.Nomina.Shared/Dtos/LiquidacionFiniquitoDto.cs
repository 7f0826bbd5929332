/*
 * Declares immutable positional records for an employee's termination settlement and the requests
 * to calculate it, pay it and post monthly provisions; records compare by value.
 */
using System;
using ZenvaRa.Nomina.Shared.Enums;
namespace ZenvaRa.Nomina.Shared.Dtos;
/// <summary>
/// The bank account and finance movement ids are nullable, so a settlement can exist without them.
/// The calculate request supplies only the vacation and deduction totals, not accrued benefits or
/// severance.
/// </summary>
public record LiquidacionFiniquitoDto(long IdLiquidacion, long IdEmpleado, string DocumentoIdentidad, string NombreEmpleado, DateTime FechaIngreso, DateTime FechaEgresoUtc, MotivoSalidaEmpleado MotivoSalida, decimal TotalPrestacionesAcumuladas, decimal TotalVacacionesNoGozadas, decimal TotalIndemnizacionDespido, decimal TotalDeduccionesPendientes, decimal NetoLiquidacion, int? IdCuentaBancariaPago, int? IdMovimientoFinanzas, EstadoLiquidacion Estado, string Observaciones);public record CalcularLiquidacionRequest(long IdEmpleado, DateTime FechaEgresoUtc, MotivoSalidaEmpleado MotivoSalida, decimal TotalVacacionesNoGozadas, decimal TotalDeduccionesPendientes, string Observaciones);public record PagarLiquidacionRequest(long IdLiquidacion, int IdCuentaBancariaTesoreria, int IdCuentaPasivoProvisiones);public record CausarProvisionesMensualesRequest(int Anio, int Mes, int IdCuentaGastoProvisiones, int IdCuentaPasivoProvisiones);
