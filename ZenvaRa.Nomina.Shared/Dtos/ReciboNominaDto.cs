using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Representa la ficha de pago de salario de un empleado para un periodo de ciclo de nómina.
/// </summary>
public record ReciboNominaDto(
    long IdRecibo,
    long IdPeriodo,
    long IdEmpleado,
    string DocumentoIdentidad,
    string NombreEmpleado,
    string Cargo,
    decimal TotalAsignaciones,
    decimal TotalDeducciones,
    decimal TotalAportesPatronales,
    decimal NetoCobrar,
    EstadoPagoRecibo EstadoPago,
    List<DetalleReciboNominaDto> Detalles,
    decimal MontoPagado = 0m
)
{
    /// <summary>
    /// Calcula el saldo pendiente por pagar en base al neto a cobrar y lo pagado.
    /// </summary>
    public decimal MontoPendiente => Math.Max(0, NetoCobrar - MontoPagado);
}
