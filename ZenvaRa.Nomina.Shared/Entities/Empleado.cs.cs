using System;
using System.Collections.Generic;

namespace ZenvaRa.Nomina.Shared.Entities;

/// <summary>
/// Expediente maestro de perfil laboral del empleado.
/// </summary>
public class Empleado
{
    /// <summary>Identificador único autogenerado.</summary>
    public long IdEmpleado { get; set; }

    /// <summary>Cédula, DNI o Identificación Fiscal Trituranjera.</summary>
    public string DocumentoIdentidad { get; set; } = string.Empty;

    /// <summary>Nombres y apellidos completos.</summary>
    public string NombreCompleto { get; set; } = string.Empty;

    /// <summary>Puesto o cargo laboral.</summary>
    public string Cargo { get; set; } = string.Empty;

    /// <summary>Departamento al que pertenece el empleado.</summary>
    public string Departamento { get; set; } = string.Empty;

    /// <summary>Fecha formal de inicio de labores.</summary>
    public DateTime FechaIngreso { get; set; }

    /// <summary>Número telefónico de contacto.</summary>
    public string? Telefono { get; set; }

    /// <summary>Correo electrónico institucional o personal.</summary>
    public string? Email { get; set; }

    /// <summary>Indica si el empleado está activo laborando en la empresa.</summary>
    public bool EstadoActivo { get; set; } = true;

    /// <summary>Fecha de creación del registro de auditoría.</summary>
    public DateTime FechaCreacionUtc { get; set; } = DateTime.UtcNow;

    // ── Propiedades de Navegación ────────────────────────────────────────────

    /// <summary>Contrato laboral vigente del empleado.</summary>
    public ContratoLaboral? Contrato { get; set; }

    /// <summary>Historial cronológico de cambios salariales de por vida.</summary>
    public List<HistorialSalario> HistorialSalarios { get; set; } = [];

    /// <summary>Historial de novedades o eventos de nómina.</summary>
    public List<NovedadNomina> Novedades { get; set; } = [];
}
