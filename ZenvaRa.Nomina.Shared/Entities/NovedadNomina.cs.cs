using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Entities;

/// <summary>
/// Solicitudes, aprobaciones y eventos físicos que afectan el pago de un empleado.
/// </summary>
public class NovedadNomina
{
    /// <summary>Identificador único de la novedad.</summary>
    public long IdNovedad { get; set; }

    /// <summary>Identificador del empleado sobre el cual recae la novedad.</summary>
    public long IdEmpleado { get; set; }

    /// <summary>
    /// Periodo de nómina en el que se aplica o liquida esta novedad.
    /// Nulo si la novedad está pendiente de procesamiento en el próximo cierre.
    /// </summary>
    public long? IdPeriodo { get; set; }

    /// <summary>Categoría o clasificación de la novedad.</summary>
    public TipoNovedadNomina TipoNovedad { get; set; }

    /// <summary>Horas o días a liquidar (aplica a Extras, Vacaciones, Permisos).</summary>
    public decimal HorasODias { get; set; }

    /// <summary>Monto o sueldo diario base para el cálculo de la novedad.</summary>
    public decimal MontoCalculado { get; set; }

    /// <summary>Fecha física del evento de la novedad.</summary>
    public DateTime FechaRegistroUtc { get; set; } = DateTime.UtcNow;

    /// <summary>Indica si la novedad ha recibido aprobación de Nivel 1/2.</summary>
    public bool Aprobado { get; set; } = true;

    /// <summary>Detalle explicativo adicional o motivo.</summary>
    public string? Observaciones { get; set; }

    // ── Propiedades de Navegación ────────────────────────────────────────────

    /// <summary>Empleado vinculado a la novedad.</summary>
    public Empleado? Empleado { get; set; }

    /// <summary>Periodo de nómina asociado.</summary>
    public PeriodoNomina? Periodo { get; set; }
}
