using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Entities;

/// <summary>
/// Cálculos finales de prestaciones sociales al desvincularse un empleado.
/// </summary>
public class LiquidacionFiniquito
{
    /// <summary>Identificador único de la liquidación.</summary>
    public long IdLiquidacion { get; set; }

    /// <summary>Empleado que se desvincula de la empresa.</summary>
    public long IdEmpleado { get; set; }

    /// <summary>Fecha y hora UTC en que finaliza la relación laboral.</summary>
    public DateTime FechaEgresoUtc { get; set; }

    /// <summary>Causa administrativa o forma de terminación de ley.</summary>
    public MotivoSalidaEmpleado MotivoSalida { get; set; }

    /// <summary>Total de prestaciones acumuladas.</summary>
    public decimal TotalPrestacionesAcumuladas { get; set; }

    /// <summary>Monto de vacaciones no gozadas liquidadas en dinero.</summary>
    public decimal TotalVacacionesNoGozadas { get; set; }

    /// <summary>Indemnización por despido o renuncia con justificación legal.</summary>
    public decimal TotalIndemnizacionDespido { get; set; }

    /// <summary>Monto adeudado por préstamos o anticipos no saldados.</summary>
    public decimal TotalDeduccionesPendientes { get; set; }

    /// <summary>
    /// Monto neto final a recibir por el ex-colaborador.
    /// (Prestaciones + Vacaciones + Indemnización) - Deducciones.
    /// </summary>
    public decimal NetoLiquidacion { get; set; }

    /// <summary>
    /// Cuenta bancaria vinculada en Tesorería para el desembolso final único.
    /// </summary>
    public int? IdCuentaBancariaPago { get; set; }

    /// <summary>
    /// Identificador lógico en Finanzas/Tesorería del movimiento bancario
    /// que liquidó el finiquito.
    /// </summary>
    public int? IdMovimientoFinanzas { get; set; }

    /// <summary>Estado operativo del cálculo e impresión del finiquito.</summary>
    public EstadoLiquidacion Estado { get; set; }

    /// <summary>Observaciones o detalles adicionales del proceso de cierre laboral.</summary>
    public string? Observaciones { get; set; }

    // ── Propiedades de Navegación ────────────────────────────────────────────

    /// <summary>Empleado asociado a esta liquidación.</summary>
    public Empleado? Empleado { get; set; }
}
