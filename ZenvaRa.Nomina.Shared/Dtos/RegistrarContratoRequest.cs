using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Solicitud para registrar un nuevo contrato laboral.
/// </summary>
public record RegistrarContratoRequest(long IdEmpleado, TipoContrato TipoContrato, FrecuenciaPago FrecuenciaPago, decimal SalarioBaseActual, string MonedaCodigo, int? IdCuentaBancariaPago, DateTime FechaInicio, DateTime? FechaFin);
