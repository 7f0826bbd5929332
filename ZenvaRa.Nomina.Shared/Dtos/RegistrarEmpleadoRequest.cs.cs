using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Payload para registrar un empleado completo de una sola vez.
/// </summary>
public record RegistrarEmpleadoRequest(
    string DocumentoIdentidad,
    string NombreCompleto,
    string Cargo,
    string Departamento,
    DateTime FechaIngreso,
    string? Telefono,
    string? Email,
    TipoContrato TipoContrato,
    FrecuenciaPago FrecuenciaPago,
    decimal SalarioBaseActual,
    string MonedaCodigo,
    int? IdCuentaBancariaPago
);
