using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Resumen del salario y la situación de pago de un empleado durante un mes en específico.
/// </summary>
public record NominaEmpleadoMesDto(
    long IdRecibo,
    long IdPeriodo,
    long IdEmpleado,
    string DocumentoIdentidad,
    string NombreEmpleado,
    string Cargo,
    decimal SueldoBase,
    decimal TotalDescontado,
    decimal MontoPagado,
    decimal MontoPendiente,
    EstadoPagoRecibo EstadoPago
);
