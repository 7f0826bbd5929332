namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Expediente maestro de perfil laboral del empleado.
/// </summary>
public record EmpleadoDto(
    long IdEmpleado,
    string DocumentoIdentidad,
    string NombreCompleto,
    string Cargo,
    string Departamento,
    DateTime FechaIngreso,
    string? Telefono,
    string? Email,
    bool EstadoActivo,
    DateTime FechaCreacionUtc,
    ContratoLaboralDto? Contrato
);
