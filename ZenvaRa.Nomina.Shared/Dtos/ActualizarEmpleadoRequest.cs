namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Solicitud para actualizar los datos de un empleado existente.
/// </summary>
public record ActualizarEmpleadoRequest(long IdEmpleado, string NombreCompleto, string? Cargo, string? Departamento, string? Telefono, string? Email, bool EstadoActivo);
