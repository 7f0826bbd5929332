using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Entities;

/// <summary>
/// Condiciones salariales y bancarias vigentes del empleado.
/// </summary>
public class ContratoLaboral
{
    /// <summary>Identificador único del contrato.</summary>
    public long IdContrato { get; set; }

    /// <summary>Identificador del empleado asociado.</summary>
    public long IdEmpleado { get; set; }

    /// <summary>Tipo de contrato laboral vigente.</summary>
    public TipoContrato TipoContrato { get; set; } = TipoContrato.Indefinido;

    /// <summary>Frecuencia estándar de pago del empleado.</summary>
    public FrecuenciaPago FrecuenciaPago { get; set; } = FrecuenciaPago.Quincenal;

    /// <summary>
    /// Salario base mensual actual del empleado.
    /// El cálculo de horas normales se prorratea sobre este valor.
    /// </summary>
    public decimal SalarioBaseActual { get; set; }

    /// <summary>Código de moneda del salario (e.g., USD, NIO, VES).</summary>
    public string MonedaCodigo { get; set; } = "USD";

    /// <summary>
    /// Cuenta bancaria de destino para depositar los recibos de pago.
    /// Coincide matemáticamente con la tabla CuentaBancaria del módulo Tesorería.
    /// </summary>
    public int? IdCuentaBancariaPago { get; set; }

    /// <summary>Fecha de entrada en vigor de este contrato.</summary>
    public DateTime FechaInicio { get; set; }

    /// <summary>Fecha de finalización del contrato, si aplica.</summary>
    public DateTime? FechaFin { get; set; }

    // ── Propiedades de Navegación ────────────────────────────────────────────

    /// <summary>Empleado titular de este contrato.</summary>
    public Empleado? Empleado { get; set; }
}
