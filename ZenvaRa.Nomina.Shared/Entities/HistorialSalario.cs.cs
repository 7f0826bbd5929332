namespace ZenvaRa.Nomina.Shared.Entities;

/// <summary>
/// Trazabilidad histórica de cambios y ajustes salariales por empleado.
/// </summary>
public class HistorialSalario
{
    /// <summary>Identificador único del cambio salarial.</summary>
    public long IdHistorial { get; set; }

    /// <summary>Identificador del empleado cuyo salario se modificó.</summary>
    public long IdEmpleado { get; set; }

    /// <summary>Fecha de entrada en vigencia del nuevo salario.</summary>
    public DateTime FechaVigencia { get; set; }

    /// <summary>Salario mensual anterior antes del ajuste.</summary>
    public decimal SalarioBaseAnterior { get; set; }

    /// <summary>Nuevo salario mensual asignado.</summary>
    public decimal SalarioBaseNuevo { get; set; }

    /// <summary>Justificación o motivo del ajuste salarial.</summary>
    public string MotivoAjuste { get; set; } = string.Empty;

    /// <summary>Identificador del usuario administrador que registró el cambio.</summary>
    public long IdUsuarioRegistro { get; set; }

    // ── Propiedades de Navegación ────────────────────────────────────────────

    /// <summary>Empleado al que pertenece este historial.</summary>
    public Empleado? Empleado { get; set; }
}
