using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Representación de un contrato laboral en la capa de contratos compartidos.
/// </summary>
public record ContratoLaboralDto(long IdContrato, long IdEmpleado, TipoContrato TipoContrato, FrecuenciaPago FrecuenciaPago, decimal SalarioBaseActual, string MonedaCodigo, int? IdCuentaBancariaPago, DateTime FechaInicio, DateTime? FechaFin);
